/*
 * Creates the named memory-mapped file that ShareMemSink reads, and writes one value into each
 * 8-byte slot at a fixed offset. Its single instance creates a 512-byte map on first use. Each
 * setter writes its value straight into the view, and Release disposes the view and the map.
 */
using MileDex.Lib;

namespace GameTurbo.Helpers
{
    public class ShareMemSource : GHelper<ShareMemSource>
    {
        public const string MEM_FILE_NAME = "GameTurbo.mmf";
        /// <summary>
        /// The slots run from 0 to 72 in steps of 8, so the last one ends at byte 80, well inside
        /// the 512 bytes created below.
        /// </summary>
        public const long ADDR_PID = 0;
        public const long ADDR_PROFILE = 8;
        public const long ADDR_DOWNLOAD_BYTES = 16;
        public const long ADDR_UPLOAD_BYTES = 24;
        public const long ADDR_CPU_USAGE = 32;
        public const long ADDR_NETWORK_SMOOTHNESS = 40;
        public const long ADDR_FOREGROUND = 48;
        public const long ADDR_POWER = 56;
        public const long ADDR_RWIN = 64;
        public const long ADDR_NO_DELAY = 72;
        private static GMemFile MemMap { get; set; }
        private ShareMemSource()
        {
            MemMap = new GMemFile(MEM_FILE_NAME);
            // If creation fails, CreateNew returns false and Accessor stays null, so every setter
            // below does nothing.
            MemMap.CreateNew(512);
        }
        /// <summary>
        /// After this call Accessor is null, so any later setter call does nothing.
        /// </summary>
        public void Release()
        {
            MemMap?.Release();
        }
        public void SetPID(int pid)
        {
            MemMap?.Accessor?.Write(ADDR_PID, (ulong)pid);
        }
        /// <summary>
        /// Stores the enum's numeric value, so GAME_FIRST is written as 1 at offset 8.
        /// </summary>
        public void SetProfile(ProfileType profile_type)
        {
            MemMap?.Accessor?.Write(ADDR_PROFILE, (ulong)profile_type);
        }
        public void SetNetBytes(ulong download, ulong upload)
        {
            MemMap?.Accessor?.Write(ADDR_DOWNLOAD_BYTES, download);
            MemMap?.Accessor?.Write(ADDR_UPLOAD_BYTES, upload);
        }
        public void SetCpuUsage(double cpu_usage)
        {
            MemMap?.Accessor?.Write(ADDR_CPU_USAGE, cpu_usage);
        }
        public void SetNetworkSmoothness(double network_smoothness)
        {
            MemMap?.Accessor?.Write(ADDR_NETWORK_SMOOTHNESS, network_smoothness);
        }
        public void SetForegroundEnabled(bool is_enabled)
        {
            MemMap?.Accessor?.Write(ADDR_FOREGROUND, is_enabled);
        }
        public void SetPowerEnabled(bool is_enabled)
        {
            MemMap?.Accessor?.Write(ADDR_POWER, is_enabled);
        }
        public void SetRWinEnabled(bool is_enabled)
        {
            MemMap?.Accessor?.Write(ADDR_RWIN, is_enabled);
        }
        public void SetNoDelayEnabled(bool is_enabled)
        {
            MemMap?.Accessor?.Write(ADDR_NO_DELAY, is_enabled);
        }
    }
}
