using System;

namespace DatScan
{
    /// <summary>
    /// Defines a file that can contain additional type and set information.
    /// </summary>
    public class IdentifiedFileInfo : FileInfo
    {
        public MatchType Type { get; set; }
        public string Set { get; set; }

        public IdentifiedFileInfo(string name, string checksum, int size = 0) : base(name, checksum, size)
        {
        }

        /// <summary>
        /// Only name, checksum and size are copied; Date, Type and Set keep their defaults.
        /// </summary>
        public IdentifiedFileInfo(FileInfo fileInfo) : base(fileInfo.Name, fileInfo.Checksum, fileInfo.Size)
        {
        }

        /// <summary>
        /// Declaration order drives FindMatchingFiles' sort: checksum matches first, then name,
        /// then size.
        /// </summary>
        public enum MatchType
        {
            Unmatched,
            ByChecksum,
            ByName,
            BySize
        }
    }
}
