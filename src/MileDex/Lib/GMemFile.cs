/*
 * Wraps a named memory-mapped file and one view accessor over all of it. Callers first call
 * CreateNew or OpenExisting, and each returns false on failure. Strings are stored as a 2-byte
 * length followed by that many ASCII bytes.
 */
using System.IO.MemoryMappedFiles;
using System.Text;

namespace MileDex.Lib
{
    public class GMemFile
    {
        public string MapName { get; set; }
        public long Capacity { get; set; }
        public MemoryMappedFile MemFile { get; set; }
        public MemoryMappedViewAccessor Accessor { get; set; }
        public GMemFile(string map_name)
        {
            MapName = map_name;
        }
        /// <summary>
        /// Disposes the view before the map and nulls each one. Repeated calls, including the one
        /// from the finalizer, then do nothing further.
        /// </summary>
        public void Release()
        {
            if (Accessor != null)
            {
                Accessor.Dispose();
                Accessor = null;
            }
            if (MemFile != null)
            {
                MemFile.Dispose();
                MemFile = null;
            }
        }
        ~GMemFile()
        {
            Release();
        }
        public bool CreateNew(long capacity = 1024)
        {
            // Capacity is recorded even when creation then fails.
            Capacity = capacity;
            try
            {
                MemFile = MemoryMappedFile.CreateNew(MapName, Capacity);
                Accessor = MemFile.CreateViewAccessor();
                return true;
            }
            catch
            {
                return false;
            }
        }
        public bool OpenExisting()
        {
            try
            {
                MemFile = MemoryMappedFile.OpenExisting(MapName);
                Accessor = MemFile.CreateViewAccessor();
                return true;
            }
            catch
            {
                // Return false if open failed
                return false;
            }
        }
        /// <summary>
        /// Returns the number of bytes written, 0 when no view is open, or -1 on any error. For
        /// example, "abc" puts 3 at position and the bytes at position+2 through position+4.
        /// Characters outside ASCII are encoded as '?'.
        /// </summary>
        public int WriteString(long position, string value)
        {
            var ret = 0;
            if (Accessor == null) return ret;

            try
            {
                var bytes = Encoding.ASCII.GetBytes(value);
                Accessor.Write(position, (ushort)bytes.Length);
                Accessor.WriteArray(position + 2, bytes, 0, bytes.Length);
                ret = bytes.Length;
            }
            catch
            {
                ret = -1;
            }
            return ret;
        }
        /// <summary>
        /// Returns null when no view is open or a read fails, and an empty string when the stored
        /// length is 0.
        /// </summary>
        public string ReadString(long position, int max_len = 64)
        {
            if (Accessor == null) return null;

            try
            {
                var len = Accessor.ReadUInt16(position);
                if (len <= 0) return string.Empty;
                var bytes = new byte[len];
                Accessor.ReadArray(position + 2, bytes, 0, bytes.Length);
                return Encoding.ASCII.GetString(bytes);
            }
            catch
            {
                return null;
            }
        }
    }
}
