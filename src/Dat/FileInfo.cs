/*
 * File record of name, checksum, size and date, shared by sets, zips and matches.
 */
using System;

namespace DatScan
{
    /// <summary>
    /// Defines a file.
    /// </summary>
    public class FileInfo
    {
        public string Name { get; set; }

        public string Checksum { get; set; }

        public int Size { get; set; }

        public DateTime Date { get; set; }

        public FileInfo(string name, string checksum, int size = 0)
        {
            Name = name;
            Checksum = checksum;
            // Only a positive size is stored, so zero or a negative value leaves Size at 0.
            if (size > 0)
            {
                Size = size;
            }
        }
    }
}
