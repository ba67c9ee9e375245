/*
 * Reads the status values another process publishes in a named memory-mapped file, using the map
 * name and offsets defined by ShareMemSource. Its single instance comes from GHelper's Instance
 * and tries to open the map once, on first use. If the map cannot be opened then, MemMap stays
 * null and every getter returns its default of 0, 0.0 or false instead of throwing.
 */
using MileDex.Lib;

namespace GameTurbo.Helpers
{
    public class ShareMemSink : GHelper<ShareMemSink>
    {
        /// <summary>
        /// Static, but set only in the private constructor, which GHelper's Lazy runs once. Opening
        /// is not retried if the map appears later.
        /// </summary>
        private static GMemFile MemMap { get; set; }
        private ShareMemSink()
        {
            MemMap = new GMemFile(ShareMemSource.MEM_FILE_NAME);
            if (!MemMap.OpenExisting())
            {
                MemMap = null;
            }
        }
        public ulong GetPID()
        {
            ulong retVal = 0;
            MemMap?.Accessor?.Read<ulong>(ShareMemSource.ADDR_PID, out retVal);
            return retVal;
        }
        public ulong GetProfile()
        {
            ulong retVal = 0;
            MemMap?.Accessor?.Read<ulong>(ShareMemSource.ADDR_PROFILE, out retVal);
            return retVal;
        }
        /// <summary>
        /// Index 0 holds the download count from offset 16, and index 1 holds the upload count from
        /// offset 24.
        /// </summary>
        public ulong[] GetNetBytes()
        {
            var retVal = new ulong[2];
            MemMap?.Accessor?.Read<ulong>(ShareMemSource.ADDR_DOWNLOAD_BYTES, out retVal[0]);
            MemMap?.Accessor?.Read<ulong>(ShareMemSource.ADDR_UPLOAD_BYTES, out retVal[1]);
            return retVal;
        }
        public double GetCpuUsage()
        {
            double retVal = 0.0;
            MemMap?.Accessor?.Read<double>(ShareMemSource.ADDR_CPU_USAGE, out retVal);
            return retVal;
        }
        public double GetNetworkSmoothness()
        {
            double retVal = 0.0;
            MemMap?.Accessor?.Read<double>(ShareMemSource.ADDR_NETWORK_SMOOTHNESS, out retVal);
            return retVal;
        }
        /// <summary>
        /// The four flag getters read offsets 48, 56, 64 and 72. Each flag has its own 8-byte slot,
        /// as laid out by ShareMemSource.
        /// </summary>
        public bool GetForegroundEnabled()
        {
            bool retVal = false;
            MemMap?.Accessor?.Read<bool>(ShareMemSource.ADDR_FOREGROUND, out retVal);
            return retVal;
        }
        public bool GetPowerEnabled()
        {
            bool retVal = false;
            MemMap?.Accessor?.Read<bool>(ShareMemSource.ADDR_POWER, out retVal);
            return retVal;
        }
        public bool GetRWinEnabled()
        {
            bool retVal = false;
            MemMap?.Accessor?.Read<bool>(ShareMemSource.ADDR_RWIN, out retVal);
            return retVal;
        }
        public bool GetNoDelayEnabled()
        {
            bool retVal = false;
            MemMap?.Accessor?.Read<bool>(ShareMemSource.ADDR_NO_DELAY, out retVal);
            return retVal;
        }
    }
}
