using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using static System.Console;
using static System.DateTime;

namespace DatScan
{
    /// <summary>
    /// This class is used for writing dats. It is used by "Create DAT" and "Save new dat" modes.
    /// </summary>
    class DatWriter
    {
        /// <summary>
        /// Each constructor fixes one mode; public and private entry points return false when
        /// called in another mode.
        /// </summary>
        private enum WriterMode { WriterModeScan, WriterModeFileList, WriterModeMerge };

        private WriterMode mode;
        private DatHeader header;
        private bool setsAreFullPaths;

        // Used in WriterModeScan
        private DirectoryScanner directoryScanner;
        private BackgroundWorker backgroundWorker;

        // Used in WriterModeFileList
        private List<string> files;
        private Dictionary<string, List<FileInfo>> fullZipFilesMap;

        // Used in WriterModeMerge
        Dictionary<string, List<FileInfo>> fullSetFilesMap;

        /// <summary>
        /// A map of sorted sets.
        /// </summary>
        private SortedDictionary<string, List<FileInfo>> sortedSetMap = new SortedDictionary<string, List<FileInfo>>();

        /// <summary>
        /// Initializes a new instance of the <see cref="DatWriter"/> class.
        /// </summary>
        /// <param name="directoryScanner">The directory scanner.</param>
        /// <param name="backgroundWorker">The background worker.</param>
        /// <param name="header">The header.</param>
        /// <exception cref="System.ArgumentException">Directory scanner null or invalid state</exception>
        public DatWriter(DirectoryScanner directoryScanner, BackgroundWorker backgroundWorker, DatHeader header)
        {
            // The scanner must have finished, because its zip map is read when the dat is written.
            if ((directoryScanner == null) || (!directoryScanner.done))
            {
                throw new ArgumentException("Directory scanner null or invalid state");
            }

            this.backgroundWorker = backgroundWorker;
            this.directoryScanner = directoryScanner;
            this.header = (header == null) ? new DatHeader() : header;
            // Scanned keys are full paths, so set names are cut after the last backslash when
            // sorted or written.
            setsAreFullPaths = true;
            mode = WriterMode.WriterModeScan;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DatWriter"/> class.
        /// </summary>
        /// <param name="files">The files.</param>
        /// <param name="zipCollection">The zip collection.</param>
        public DatWriter(List<string> files, ZipCollection zipCollection)
        {
            this.files = files;
            // zipCollection must not be null; its live map is kept, not copied.
            fullZipFilesMap = zipCollection.GetZipFilesMap();
            header = new DatHeader();
            header.Author = "DatScan";
            // The date uses the current culture's short date format.
            header.Date = DateTime.Now.ToShortDateString();
            header.Name = "Additions";
            setsAreFullPaths = true;
            mode = WriterMode.WriterModeFileList;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DatWriter"/> class.
        /// </summary>
        /// <param name="dat">The dat.</param>
        public DatWriter(Dat dat)
        {
            fullSetFilesMap = dat.GetSetFilesMap();
            header = new DatHeader();
            header.Author = "DatScan";
            header.Date = DateTime.Now.ToShortDateString();
            header.Name = "Merged";
            // Merged set names are written as they are, without path trimming.
            setsAreFullPaths = false;
            mode = WriterMode.WriterModeMerge;
        }

        /// <summary>
        /// Adds to a dat file.
        /// </summary>
        /// <param name="datPath">The path of the dat.</param>
        /// <returns>True on success, false if something went wrong</returns>
        public bool AddToDat(string datPath)
        {
            if (mode != WriterMode.WriterModeFileList)
            {
                return false;
            }

            // If the file exists, sets are appended without a second header; otherwise a new file
            // gets a header.
            return CreateDatModeFiles(datPath, File.Exists(datPath));
        }

        /// <summary>
        /// Creates the dat.
        /// </summary>
        /// <param name="datPath">The path of the dat.</param>
        /// <returns>True on success, false if something went wrong</returns>
        public bool CreateDat(string datPath)
        {
            switch (mode)
            {
                case WriterMode.WriterModeScan:
                    return CreateDatModeScan(datPath);
                case WriterMode.WriterModeFileList:
                    return CreateDatModeFiles(datPath, false);
                case WriterMode.WriterModeMerge:
                    return CreateDatModeMerge(datPath);
            }

            return false;
        }

        /// <summary>
        /// Creates a dat by merging dats.
        /// </summary>
        /// <param name="datPath">The path of the dat file.</param>
        /// <returns>True on success, false if something went wrong</returns>
        private bool CreateDatModeMerge(string datPath)
        {
            if (mode != WriterMode.WriterModeMerge)
            {
                return false;
            }

            // Create and write the dat file.
            using (StreamWriter writer = new StreamWriter(datPath, false, GlobalVars.UTF_8_WITH_BOM))
            {
                // Create the sorted set map.
                FillSortedSetMap(writer, fullSetFilesMap);

                // Write the dat header.
                WriteDatHeader(writer);

                // Write the sets.
                foreach (KeyValuePair<string, List<FileInfo>> set in sortedSetMap)
                {
                    AddSetToDat(writer, set);
                }
            }

            return true;
        }

        /// <summary>
        /// Creates a dat by updating the dat.
        /// </summary>
        /// <param name="datPath">The path of the dat.</param>
        /// <param name="append">If we should append to the dat, or create a new one.</param>
        /// <returns>True on success, false if something went wrong</returns>
        private bool CreateDatModeFiles(string datPath, bool append)
        {
            if (mode != WriterMode.WriterModeFileList)
            {
                return false;
            }

            try
            {
                // Create and write the dat file.
                using (StreamWriter writer = new StreamWriter(datPath, append, GlobalVars.UTF_8_WITH_BOM))
                {
                    // Create the sorted set map.
                    FillSortedSetMap(writer, fullZipFilesMap);

                    // Write the dat header.
                    if (!append)
                    {
                        WriteDatHeader(writer);
                    }

                    // Write the sets.
                    foreach (KeyValuePair<string, List<FileInfo>> set in sortedSetMap)
                    {
                        AddSetToDat(writer, set);
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates a dat by scanning directories.
        /// </summary>
        /// <param name="datPath">The path of the dat.</param>
        /// <returns>True on success, false if something went wrong</returns>
        private bool CreateDatModeScan(string datPath)
        {
            // Scan mode deletes any existing file first and fails if that deletion fails.
            if ((mode != WriterMode.WriterModeScan) || !Util.DeleteFile(datPath))
            {
                return false;
            }

            using (StreamWriter writer = new StreamWriter(datPath, false, GlobalVars.UTF_8_WITH_BOM))
            {
                // Create the sorted set map.
                FillSortedSetMap(writer, directoryScanner.zipCollection.GetZipFilesMap());

                // Write the dat header.
                WriteDatHeader(writer);

                // Write the sets.
                double totalCount = sortedSetMap.Count;
                int currentCount = 0;
                foreach (KeyValuePair<string, List<FileInfo>> set in sortedSetMap)
                {
                    AddSetToDat(writer, set);

                    currentCount++;
                    if (backgroundWorker != null)
                    {
                        // totalCount is a double to avoid integer division; 3 of 8 sets reports 37
                        // (37.5 truncated). With no sets the loop never runs.
                        backgroundWorker.ReportProgress((int)((currentCount / totalCount) * 100));
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Creates the sorted set map.
        /// </summary>
        /// <param name="writer">The stream writer.</param>
        /// <param name="setFilesMap">The set files map to use.</param>
        private void FillSortedSetMap(StreamWriter writer, Dictionary<string, List<FileInfo>> setFilesMap)
        {
            foreach (KeyValuePair<string, List<FileInfo>> zip in setFilesMap)
            {
                // For adding to lists, we should only add selected files.
                if (mode == WriterMode.WriterModeFileList && !files.Contains(zip.Key))
                {
                    continue;
                }

                try
                {
                    if (!setsAreFullPaths || Config.includePathNamesInSortForDatCreation)
                    {
                        // SortedDictionary.Add throws on a repeated key; the catch keeps the first
                        // set and warns, so a later set with the same trimmed name is dropped.
                        sortedSetMap.Add(zip.Key, zip.Value);
                    }
                    else
                    {
                        // LastIndexOf gives -1 when there is no backslash, so +1 keeps the whole
                        // key. For example, "C:\\dir\\Foo.zip" becomes "Foo.zip".
                        sortedSetMap.Add(zip.Key.Substring(zip.Key.LastIndexOf('\\') + 1), zip.Value);
                    }
                }
                catch (Exception)
                {
                    Console.WriteLine("WARNING: Set {0} not added to DAT. Please check if the filename is duplicated.", zip.Key);
                }
            }
        }

        /// <summary>
        /// Adds the set to the dat.
        /// </summary>
        /// <param name="writer">The stream writer.</param>
        /// <param name="set">The set to add.</param>
        private void AddSetToDat(StreamWriter writer, KeyValuePair<string, List<FileInfo>> set)
        {
            writer.WriteLine("game (");
            // When full paths were kept as sort keys, they are trimmed here, so the written name
            // matches the other branch.
            if (setsAreFullPaths && Config.includePathNamesInSortForDatCreation)
            {
                writer.WriteLine("\tname \"{0}\"", set.Key.Substring(set.Key.LastIndexOf('\\') + 1));
            }
            else
            {
                writer.WriteLine("\tname \"{0}\"", set.Key);
            }

            AddSetFilesToDat(writer, set.Value);
            writer.WriteLine(")");
            writer.WriteLine();

            if (Config.CommandLineMode)
            {
                Console.WriteLine("Added set " + set.Key);
            }
        }

        /// <summary>
        /// Adds the set files to the dat.
        /// </summary>
        /// <param name="writer">The stream writer.</param>
        /// <param name="files">The files to add.</param>
        private static void AddSetFilesToDat(StreamWriter writer, List<FileInfo> files)
        {
            foreach (FileInfo file in files)
            {
                AddSetFileToDat(writer, file);
            }
        }

        /// <summary>
        /// Adds the set file to the dat
        /// </summary>
        /// <param name="writer">The stream writer.</param>
        /// <param name="file">The file to add.</param>
        private static void AddSetFileToDat(StreamWriter writer, FileInfo file)
        {
            // The invariant culture keeps "/" and ":" literal on every locale.
            string date = file.Date.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
            writer.WriteLine("\tfile ( name {0} size {1} date {2} crc {3} )", file.Name, file.Size, date, file.Checksum);
        }

        /// <summary>
        /// Writes the dat header.
        /// </summary>
        /// <param name="writer">The stream writer.</param>
        private void WriteDatHeader(StreamWriter writer)
        {
            if (header == null)
            {
                header = new DatHeader();
            }

            writer.WriteLine("DOSCenter (");
            writer.WriteLine("\tName: {0}", header.Name);
            writer.WriteLine("\tDescription: {0}", header.Description);
            writer.WriteLine("\tVersion: {0}", header.Version);
            writer.WriteLine("\tDate: {0}", header.Date);
            writer.WriteLine("\tAuthor: {0}", header.Author);
            writer.WriteLine("\tHomepage: {0}", header.Homepage);
            writer.WriteLine("\tComment: {0}", header.Comment);
            writer.WriteLine(")");
        }
    }
}
