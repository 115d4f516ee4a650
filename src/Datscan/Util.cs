/*
 * Static helpers for file, directory and zip operations. Plain file operations report success as a
 * bool and swallow exceptions. Zip operations also show an error MessageBox on failure. Three
 * process-wide collections are kept. Executable flags and file weights are cached per filename
 * string, and GetFileWeight builds on IsExecutableFile. Temp files that OpenZipContent extracts
 * are recorded so that CleanUpTempFiles can delete them later. MoveFile, CopyFile and automatic
 * renames avoid overwriting an existing file through FindUnusedFilename, which appends " (Copy
 * #n)".
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace DatScan
{
    internal static class Util
    {
        /// <summary>
        /// Matches four digits in parentheses anywhere in a name; only the first match is used.
        /// </summary>
        static Regex yearRegExp = new Regex("\\(\\d{4}\\)");
        /// <summary>
        /// Keyed by the exact filename string and never cleared, so "a.exe" and "A.EXE" are
        /// separate entries.
        /// </summary>
        private static Dictionary<string, bool> isExecutableCache = new Dictionary<string, bool>();
        private static Dictionary<string, int> fileWeightCache = new Dictionary<string, int>();
        /// <summary>
        /// Paths extracted for viewing; removed only when CleanUpTempFiles is called.
        /// </summary>
        private static HashSet<string> createdTempFiles = new HashSet<string>();

        public static void OpenFile(string filePath) {
            if (File.Exists(filePath)) {
                try {
                    System.Diagnostics.Process.Start(filePath);
                }
                catch (Exception) { } // Ignore errors, trying to start the app is a best-effort thing anyway
            }
        }

        /// <summary>
        /// Finds the first entry whose FullName matches exactly, which is case-sensitive and
        /// includes any folder path inside the archive. It extracts that entry to a fresh temp
        /// path, records the path for cleanup and opens it with the shell. If no entry matches,
        /// nothing happens.
        /// </summary>
        public static void OpenZipContent(string zipPath, string filename) {
            try {
                using (ZipArchive archive = ZipFile.OpenRead(zipPath)) {
                    foreach (ZipArchiveEntry entry in archive.Entries) {
                        if (entry.FullName == filename) {
                            // The temp name is a new GUID with the entry's file name appended, so
                            // the original extension is kept for the shell to choose a handler.
                            string tempFilePath = GetUniqueTempFilePath(entry.Name);
                            entry.ExtractToFile(tempFilePath, overwrite: true);
                            createdTempFiles.Add(tempFilePath);
                            OpenFile(tempFilePath);
                            break;
                        }
                    }
                }
            }
            catch (InvalidDataException) {
                MessageBox.Show("Unsupported zip compression!",
                    DatScan.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception) {
                MessageBox.Show("File could not be read from zip!",
                    DatScan.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Opens the archive in Update mode and deletes the first entry with a matching FullName.
        /// Returns false when nothing matches or an error occurs, and shows a message in the error
        /// case.
        /// </summary>
        public static bool DeleteZipContent(string zipPath, string filename) {
            try {
                using (ZipArchive archive = ZipFile.Open(zipPath, ZipArchiveMode.Update)) {
                    foreach (ZipArchiveEntry entry in archive.Entries) {
                        if (entry.FullName == filename) {
                            entry.Delete();
                            // Returning inside the using block still disposes the archive, which
                            // is when the deletion is written back to the zip.
                            return true;
                        }
                    }
                }
            }
            catch (InvalidDataException) {
                MessageBox.Show("Unsupported zip compression!",
                    DatScan.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception) {
                MessageBox.Show("Error deleting surplus file from zip!",
                    DatScan.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return false;
        }

        public static void OpenDirectory(string directory) {
            if (Directory.Exists(directory)) {
                try {
                    System.Diagnostics.Process.Start(directory);
                }
                catch (Exception) { } // Ignore errors, trying to start the app is a best-effort thing anyway
            }
        }

        /// <summary>
        /// A file that is already absent counts as successfully deleted.
        /// </summary>
        public static bool DeleteFile(string filePath) {
            if (File.Exists(filePath) == false)
                return true;

            try {
                File.Delete(filePath);
                return true;
            }
            catch (Exception) { }

            return false;
        }

        /// <summary>
        /// Returns false if the source is missing; an occupied target path is replaced by a "(Copy
        /// #n)" variant first.
        /// </summary>
        public static bool MoveFile(string filePath, string targetPath) {
            if (File.Exists(filePath) == false)
                return false;

            try {
                FindUnusedFilename(ref targetPath);
                File.Move(filePath, targetPath);
                return true;
            }
            catch (Exception) { }

            return false;
        }

        public static bool CopyFile(string filePath, string targetPath) {
            if (File.Exists(filePath) == false)
                return false;

            try {
                FindUnusedFilename(ref targetPath);
                File.Copy(filePath, targetPath);
                return true;
            }
            catch (Exception) { }

            return false;
        }

        /// <summary>
        /// Creates the target directory if needed. ExtractToDirectory throws if an extracted file
        /// already exists there, which ends in the generic error message.
        /// </summary>
        public static bool ExtractFile(string filePath, string targetDirectory) {
            if (File.Exists(filePath) == false)
                return false;

            try {
                if (Directory.Exists(targetDirectory) == false)
                    Directory.CreateDirectory(targetDirectory);

                ZipFile.ExtractToDirectory(filePath, targetDirectory);
                return true;
            }
            catch (InvalidDataException) {
                MessageBox.Show("Unsupported zip compression, extraction may not be complete!",
                          DatScan.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception) {
                MessageBox.Show("Unknown problem extracting zip!",
                          DatScan.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }

            return false;
        }

        /// <summary>
        /// Example: "Game (1995) (Disk 1).zip" matches "(1995)", which becomes "1995" and then
        /// "1995\". With no match, Value is "" and Substring(1, -2) throws; the catch then yields
        /// "". "(1900)" also yields "".
        /// </summary>
        public static string ExtractYearDirectoryFromFilename(string fileName) {
            string yearDirectory = "";

            try {
                yearDirectory = yearRegExp.Match(fileName).Value;           // extract '(yyyy)' if present 
                yearDirectory = yearDirectory.Substring(1, yearDirectory.Length - 2);  // strip parentheses
                // Four digits always fit Int16, since 9999 is below 32767.
                if (yearDirectory.Length == 4 && Convert.ToInt16(yearDirectory, CultureInfo.InvariantCulture) > 1901)  // avoid the oldest computer game from 1900
                    yearDirectory = yearDirectory + Path.DirectorySeparatorChar;
                else
                    yearDirectory = "";
            }
            catch {
                yearDirectory = "";
            }

            return yearDirectory;
        }

        /// <param name="manual"> Set to true if a manual rename (i.e. rename request from the user) 
        /// should be performed not using automatic filename suffix on rename collision.
        /// Instead use the GUI to ask for user feedback on collision.
        /// </param>
        public static bool RenameFile(string currentFullPath, string currentName, ref string newName, bool manual = false) {
            // An unchanged or empty new name is treated as success without touching the disk.
            if (newName.Equals(currentName) || string.IsNullOrEmpty(newName))
                return true; // renaming using save name, everything is ok

            // Find out what the new full path will be
            string folderPath = currentFullPath.Substring(0, currentFullPath.Length - currentName.Length);
            string newFullPath = folderPath + newName;

            // On a case-insensitive file system a case-only rename finds the file itself at the
            // new path, so the collision checks below skip this case.
            bool wasFilenameOnlyCaseChange = newName.ToUpper(CultureInfo.InvariantCulture).Equals(currentName.ToUpper(CultureInfo.InvariantCulture)); // if just setting case is changed this is a special case 

            // In case the new zip does already exist (a case change finds the zip itself on a case-insensitive file system)
            if (File.Exists(newFullPath) && wasFilenameOnlyCaseChange == false) {
                // Manual renames return false so the caller can ask the user. Automatic renames
                // pick a "(Copy #n)" name and update both newFullPath and the ref newName, so the
                // caller learns the name actually used.
                if (manual == true)
                    return false;

                FindUnusedFilename(ref newFullPath, ref newName);

            }

            // Re-checks that the source still exists and that the target is still free.
            if (File.Exists(currentFullPath) == false || (File.Exists(newFullPath) && wasFilenameOnlyCaseChange == false))
                return false;

            // Make the correction
            bool success;
            // A case-only change goes through a temporary .bak file: move to the backup, copy to
            // the new casing, then delete the backup. For example, "game.zip" becomes "game.bak"
            // and then "Game.zip".
            if (wasFilenameOnlyCaseChange) {
                string backupName = Path.ChangeExtension(currentName, ".bak");
                string backupFullPath = folderPath + backupName;

                // An existing .bak file aborts the rename without touching anything.
                if (File.Exists(backupFullPath))
                {
                    // This extreme corner-case should not happen, means
                    // the file already exist even though we thought it didn't.
                    // Some other device might have created the .bak file
                    // at the same time right before us, so just ignore rename
                    return false;
                }

                try {
                    File.Move(currentFullPath, backupFullPath);
                    File.Copy(backupFullPath, newFullPath);
                    File.Delete(backupFullPath);
                    success = true;
                }
                catch (Exception) {
                    success = false;
                }
            }
            else {
                try {
                    File.Move(currentFullPath, newFullPath);
                    success = true;
                }
                catch (Exception) {
                    success = false;
                }
            }
            return success;
        }

        /// <summary>
        /// Overload for callers that only need the adjusted path.
        /// </summary>
        private static void FindUnusedFilename(ref string targetPath) {
            string notUsed = "";
            FindUnusedFilename(ref targetPath, ref notUsed);
        }

        /// <summary>
        /// Does nothing if the target is free. Otherwise it inserts " (Copy #1)" before the
        /// extension and counts upward until a free path is found, renaming newName in step.
        /// Example: if "C:\x\a.zip" exists, it tries "C:\x\a (Copy #1).zip"; if that is taken,
        /// "C:\x\a (Copy #2).zip".
        /// </summary>
        private static void FindUnusedFilename(ref string targetPath, ref string newName) {
            if (File.Exists(targetPath) == false)
                return;

            newName = Path.ChangeExtension(newName, null) + " (Copy #1)" + Path.GetExtension(newName);
            targetPath = Path.ChangeExtension(targetPath, null) + " (Copy #1)" + Path.GetExtension(targetPath);
            int count = 2;
            while (File.Exists(targetPath)) {
                // count is always one ahead of the number currently in the name, so each pass
                // swaps "(Copy #n-1" for "(Copy #n".
                newName = newName.Replace("(Copy #" + (count - 1), "(Copy #" + (count));
                targetPath = targetPath.Replace("(Copy #" + (count - 1), "(Copy #" + (count));
                count++;
            }
        }

        /// <summary>
        /// Writes one line per selected row using that row type's ToCsvString, and the grid's Name
        /// selects the row type. The file is opened with append set to false, so any other grid
        /// leaves an empty file.
        /// </summary>
        public static void ExportGridToCSV(DataGrid grid, string csvPath) {
            using (var csv = new StreamWriter(csvPath, false, GlobalVars.UTF_8_WITH_BOM)) {  // Force UTF-8 BOM encoding, since this is inherint to the .NET framework
                switch (grid.Name) {
                    case "DatViewGrid":
                        foreach (DatViewMainGridData item in grid.SelectedItems)  // selected items will preserve row order in datview
                        {
                            csv.WriteLine(item.ToCsvString());
                        }
                        break;
                    case "MainGrid":
                        foreach (GridData item in grid.SelectedItems)  // selected items will preserve row order in datview
                        {
                            csv.WriteLine(item.ToCsvString());
                        }
                        break;
                    default:        // exporting multiple tabs are not supported
                        break;
                }
            }
        }

        /// <summary>
        /// Returns the text after the last dot, without the dot. "archive.tar.gz" gives "gz"; null
        /// or a name with no dot gives "".
        /// </summary>
        public static string GetFileExtension(string filename, bool adjustCase = false) {
            string extension = "";
            if (filename == null)
                return extension;

            try {
                int idx = filename.LastIndexOf('.');
                extension = (idx < 0) ? "" : filename.Substring(idx + 1);
                if (adjustCase)
                    extension = extension.ToLowerInvariant();
            }
            catch (Exception) { }

            return extension;
        }

        /// <summary>
        /// Only "exe" and "com" count, each accepted all lowercase, all uppercase or capitalized;
        /// "eXe" is not executable.
        /// </summary>
        public static bool IsExecutableFile(string filename) {
            bool result = false;
            if (isExecutableCache.TryGetValue(filename, out result))
                return result;

            string extension = GetFileExtension(filename, false);

            if ((extension == "exe") || (extension == "EXE") || (extension == "Exe") ||
                (extension == "com") || (extension == "COM") || (extension == "Com"))
                result = true;
            else
                result = false;

            isExecutableCache.Add(filename, result);
            return result;
        }

        /// <summary>
        /// Extracts each listed zip from Config.scanPath into a temp folder named after the first
        /// zip, then zips that folder as "_merged_" plus the first name in scanPath. The source
        /// zips are left in place. An empty list returns true. It returns false if the temp folder
        /// already exists, a listed zip is missing, or any step throws, for example when two zips
        /// contain the same file.
        /// </summary>
        public static bool MergeZips(List<string> zipFiles) {
            if (zipFiles.Count == 0)
                return true;

            string srcDir = System.IO.Path.GetTempPath() + zipFiles[0] + Path.DirectorySeparatorChar;
            string destDir = Config.scanPath + Path.DirectorySeparatorChar;

            if (Directory.Exists(srcDir) == true)
                return false;

            try {
                Directory.CreateDirectory(srcDir);
                foreach (var zip in zipFiles) {
                    if (File.Exists(destDir + zip) == false)
                        return false;

                    ZipFile.ExtractToDirectory(destDir + zip, srcDir);
                }

                ZipFile.CreateFromDirectory(srcDir, destDir + "_merged_" + zipFiles[0]);
                Directory.Delete(srcDir, true);
                return true;
            }
            catch (Exception) {
                return false;
            }
            finally {
                // Runs on every exit from the try block, including the early return for a missing
                // zip, so the temp folder does not persist.
                if (Directory.Exists(srcDir))
                    Directory.Delete(srcDir, true);
            }
        }

        /// <summary>
        /// The weight is one of two GlobalVars constants, chosen by IsExecutableFile and cached per
        /// filename.
        /// </summary>
        public static int GetFileWeight(string filename) {
            int fileWeight = 0;
            if (fileWeightCache.TryGetValue(filename, out fileWeight))
                return fileWeight;

            if (IsExecutableFile(filename))
                fileWeight = GlobalVars.WEIGHTED_SCORE_EXECUTABLES;
            else
                fileWeight = GlobalVars.WEIGHTED_SCORE_DEFAULT;

            fileWeightCache.Add(filename, fileWeight);
            return fileWeight;
        }

        /// <summary>
        /// The set is not cleared, but DeleteFile treats already-missing files as deleted, so
        /// repeated calls are harmless.
        /// </summary>
        public static void CleanUpTempFiles() {
            foreach (string path in createdTempFiles)
            {
                DeleteFile(path);
            }
        }

        private static string GetUniqueTempFilePath(string extension)
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()) + extension;
        }
    }
}
