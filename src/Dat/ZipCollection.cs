using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;

namespace DatScan
{
    /// <summary>
    /// This class defines a collection of zips.
    /// </summary>
    public class ZipCollection
    {
        /// <summary>
        /// Contains the zips, the key is the name of the zip that is matched with files in the zip.
        /// </summary>
        private Dictionary<string, List<FileInfo>> ZipFilesMap;

        /// <summary>
        /// Contains the zips, the key is the name of the zip that is matched with files in the zip.
        /// These files will not be added to the set.
        /// </summary>
        private Dictionary<string, List<FileInfo>> ZipIgnoredFilesMap;

        /// <summary>
        /// Contains a file's checksum and the zips that contain it.
        /// </summary>
        private NameValueCollection CRCZipMap;

        public ZipCollection()
        {
            ZipFilesMap = new Dictionary<string, List<FileInfo>>();
            ZipIgnoredFilesMap = new Dictionary<string, List<FileInfo>>();
            CRCZipMap = new NameValueCollection();
        }

        /// <summary>
        /// Gets the zip files map.
        /// </summary>
        /// <returns>The zip files map.</returns>
        public Dictionary<string, List<FileInfo>> GetZipFilesMap()
        {
            return ZipFilesMap;
        }

        /// <summary>
        /// Adds a zip with a list of files to the dat file.
        /// </summary>
        /// <param name="zipName">Name of the zip.</param>
        /// <param name="fileList">Files in the zip.</param>
        /// <param name="unmatched">If the zip is unmatched.</param>
        public void AddZip(string zipName, List<FileInfo> fileList, bool unmatched = false)
        {
            // Under the executable filter, non-executables go to the ignored map and their
            // checksums are not indexed. Unmatched zips are always stored whole.
            if (!unmatched && Config.onlyCompareExecutableFiles)
            {
                List<FileInfo> allowedFiles = new List<FileInfo>();
                List<FileInfo> ignoredFiles = new List<FileInfo>();
                foreach (FileInfo file in fileList)
                {
                    if (Config.onlyCompareExecutableFiles && !Util.IsExecutableFile(file.Name))
                    {
                        ignoredFiles.Add(file);
                    }
                    else
                    {
                        allowedFiles.Add(file);
                        AddChecksum(file.Checksum, zipName);
                    }
                }

                // zipName must be new; Dictionary.Add throws on a repeat.
                ZipFilesMap.Add(zipName, allowedFiles);
                ZipIgnoredFilesMap.Add(zipName, ignoredFiles);
            }
            else
            {
                ZipFilesMap.Add(zipName, fileList);

                foreach (FileInfo file in fileList)
                {
                    AddChecksum(file.Checksum, zipName);
                }
            }
        }

        /// <summary>
        /// Adds a checksum to the zip.
        /// </summary>
        /// <param name="checksum">The checksum to add.</param>
        /// <param name="zip">The zip that updated the checksum.</param>
        private void AddChecksum(string checksum, string zip)
        {
            CRCZipMap.Add(checksum, zip);
        }

        /// <summary>
        ///     Gets the files in a zip.
        /// </summary>
        /// <param name="zip">The name of the zip.</param>
        /// <returns>List of files in the zip.</returns>
        public List<FileInfo> GetFiles(string zip)
        {
            // Returns the stored list itself, not a copy, so a caller's changes alter this
            // collection.
            ZipFilesMap.TryGetValue(zip, out List<FileInfo> files);
            if (files == null)
            {
                files = new List<FileInfo>();
            }

            return files;
        }

        /// <summary>
        /// Gets the ignored files in a zip.
        /// </summary>
        /// <param name="zip">The name of the zip.</param>
        /// <returns>List of files in the zip.</returns>
        public List<FileInfo> GetIgnoredFiles(string zip)
        {
            ZipIgnoredFilesMap.TryGetValue(zip, out List<FileInfo> files);
            if (files == null)
            {
                files = new List<FileInfo>();
            }

            return files;
        }

        /// <summary>
        /// Gets a list of zips.
        /// </summary>
        /// <returns> A list of zips.</returns>
        public List<string> GetZips()
        {
            // A snapshot of the names, so the caller may remove zips while iterating it.
            return ZipFilesMap.Keys.ToList();
        }

        /// <summary>
        /// Gets the zips that contain a file.
        /// </summary>
        /// <param name="checksum">The file checksum.</param>
        /// <returns>The zips that contain the file.</returns>
        public string[] GetZips(string checksum)
        {
            // Returns null when no zip holds the checksum.
            return CRCZipMap.GetValues(checksum);
        }

        /// <summary>
        /// Gets the zip count.
        /// </summary>
        /// <returns>The zip count.</returns>
        public int GetZipCount()
        {
            return ZipFilesMap.Count;
        }

        /// <summary>
        /// Removes the specified zip.
        /// </summary>
        /// <param name="zip">The zip.</param>
        public void RemoveZip(string zip)
        {
            ZipFilesMap.Remove(zip);
            ZipIgnoredFilesMap.Remove(zip);

            // The index is copied before clearing because it cannot be rebuilt while the same
            // collection is being enumerated.
            NameValueCollection tempCRCZipMap = new NameValueCollection(CRCZipMap);
            CRCZipMap.Clear();
            foreach (string key in tempCRCZipMap.Keys)
            {
                string[] values = tempCRCZipMap.GetValues(key);
                foreach (string tempZip in values)
                {
                    if (tempZip != zip)
                    {
                        AddChecksum(key, tempZip);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the specified file in the specified zip.
        /// </summary>
        /// <param name="zip">The zip.</param>
        /// <param name="file">The file.</param>
        public void RemoveFile(string zip, FileInfo file)
        {
            ZipFilesMap.TryGetValue(zip, out List<FileInfo> files);
            if (files == null)
            {
                return;
            }

            bool hadFile = false;
            foreach (FileInfo tempFile in files)
            {
                // Only the first file matching both checksum and name is removed.
                if (tempFile.Checksum == file.Checksum && tempFile.Name == file.Name)
                {
                    hadFile = files.Remove(tempFile);
                    // Leaving at once avoids continuing a foreach over a list that was just
                    // modified, which would throw InvalidOperationException.
                    break;
                }
            }

            if (!hadFile)
            {
                return;
            }

            // Remove the key from the multi value.
            string[] zipsWithChecksum = GetZips(file.Checksum);
            if (zipsWithChecksum == null)
            {
                return;
            }

            // The index holds one entry per file, so only one occurrence of this zip is dropped:
            // [Z, Y, Z] becomes [Y, Z].
            CRCZipMap.Remove(file.Checksum);
            bool removedOnce = false;
            foreach (string tempZip in zipsWithChecksum)
            {
                if (tempZip != zip || removedOnce)
                {
                    AddChecksum(file.Checksum, tempZip);
                }
                else
                {
                    removedOnce = true; // other files of the zip may have the same checksum
                }
            }
        }
    }
}
