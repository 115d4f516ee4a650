using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Linq;
using System.Windows;
using static System.Environment;

namespace DatScan
{
    /// <summary>
    /// This class defines a dat.
    /// </summary>
    class Dat
    {
        /// <summary>
        /// Contains the sets, the key is the name of the set that is matched with files in the set.
        /// </summary>
        private Dictionary<string, List<FileInfo>> SetFilesMap;

        /// <summary>
        /// Contains a file's checksum and the sets that contain it.
        /// </summary>
        private NameValueCollection ChecksumSetsMap;

        /// <summary>
        /// The list that contains the sets used in the main window.
        /// </summary>
        private List<DatViewMainGridData> DatViewMainGridDataList;

        /// <summary>
        /// Cache for file sizes, so they don't need to be looked up every time.
        /// </summary>
        private static Dictionary<Tuple<string, string>, int> fileSizeCache;

        /// <summary>
        /// Cache for file weights, so they don't need to be recalculated.
        /// </summary>
        private static Dictionary<Tuple<string, string, string>, int> fileWeightCache;

        /// <summary>
        /// Cache for set weights, so they don't need to be recalculated.
        /// </summary>
        private static Dictionary<string, int> setWeightCache;

        /// <summary>
        /// The header of the dat.
        /// </summary>
        public DatHeader Header { get; set; }

        /// <summary>
        /// Every constructed Dat resets the shared static caches, so creating a new Dat discards
        /// cached sizes and weights for all instances.
        /// </summary>
        public Dat()
        {
            Header = new DatHeader();
            SetFilesMap = new Dictionary<string, List<FileInfo>>();
            ChecksumSetsMap = new NameValueCollection();
            DatViewMainGridDataList = new List<DatViewMainGridData>();
            fileSizeCache = new Dictionary<Tuple<string, string>, int>();
            fileWeightCache = new Dictionary<Tuple<string, string, string>, int>();
            setWeightCache = new Dictionary<string, int>();
        }

        /// <summary>
        /// Clears the caches of the dat.
        /// </summary>
        public static void ClearCaches()
        {
            // The caches are created only in the constructor, so this throws
            // NullReferenceException if no Dat has been constructed yet.
            fileSizeCache.Clear();
            fileWeightCache.Clear();
            setWeightCache.Clear();
        }

        /// <summary>
        /// Gets the set files map.
        /// </summary>
        /// <returns>The set files map.</returns>
        public Dictionary<string, List<FileInfo>> GetSetFilesMap()
        {
            // Returns the live dictionary rather than a copy; DatWriter's merge mode reads it
            // directly, so changes by callers alter this dat.
            return SetFilesMap;
        }

        /// <summary>
        /// Gets the dat view main grid data list.
        /// </summary>
        /// <returns>The dat view main grid data list.</returns>
        public List<DatViewMainGridData> GetDatViewMainGridDataList()
        {
            return DatViewMainGridDataList;
        }

        /// <summary>
        /// Adds a set with a list of files to the dat file.
        /// </summary>
        /// <param name="name">Name of the set.</param>
        /// <param name="files">Files in the set.</param>
        /// <returns>If successful.</returns>
        internal bool AddSet(string name, List<FileInfo> files)
        {
            // A repeated name returns false and keeps the existing set; the catch turns a null
            // name into false. The list is stored by reference.
            try
            {
                if (SetFilesMap.ContainsKey(name))
                {
                    return false;
                }

                SetFilesMap.Add(name, files);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Adds a checksum to the list of checksums in the dat.
        /// </summary>
        /// <param name="checksum">The checksum to add.</param>
        /// <param name="setName">The set that contains the checksum.</param>
        internal void AddChecksum(string checksum, string setName)
        {
            // NameValueCollection.Add appends, so one checksum maps to every set that contains it,
            // with repeats if the same pair is added twice.
            ChecksumSetsMap.Add(checksum, setName);
        }

        /// <summary>
        /// Failures are swallowed. A set name already present makes Add throw before the loop, so
        /// none of that zip's checksums are indexed.
        /// </summary>
        internal void AddZip(KeyValuePair<string, List<FileInfo>> zip)
        {
            try
            {
                // Replace removes every occurrence of the scan path, not only a leading one.
                string setName = zip.Key.Replace(Config.scanPath, "");
                SetFilesMap.Add(setName, zip.Value);
                foreach (FileInfo file in zip.Value)
                {
                    ChecksumSetsMap.Add(file.Checksum, setName);
                }
            }
            catch
            {
            }
        }

        public void AddGridData(DatViewMainGridData newGridData)
        {
            DatViewMainGridDataList.Add(newGridData);
        }

        /// <summary>
        /// Gets the sets that contain a file.
        /// </summary>
        /// <param name="checksum">The file checksum.</param>
        /// <returns>The sets that contain the file.</returns>
        public string[] GetSets(string checksum)
        {
            // NameValueCollection.GetValues returns null, not an empty array, when no set holds
            // the checksum.
            return ChecksumSetsMap.GetValues(checksum);
        }

        /// <summary>
        /// Gets the files in a set.
        /// </summary>
        /// <param name="setName">The name of the set.</param>
        /// <param name="checksum">Optional checksum the returned files must have.</param>
        /// <returns>List of files in the set.</returns>
        public List<FileInfo> GetFiles(string setName, string checksum = "")
        {
            // An unknown set yields an empty list. The result is always a copy, so callers may
            // remove items without touching SetFilesMap.
            SetFilesMap.TryGetValue(setName, out List<FileInfo> files);
            if (files == null)
            {
                files = new List<FileInfo>();
            }

            List<FileInfo> result = new List<FileInfo>(files);
            bool checksumMatch = !string.IsNullOrWhiteSpace(checksum);
            // Executable filtering here needs both flags, while GetFileCount and GetSetSize check
            // onlyCompareExecutableFiles alone.
            bool onlyExecutables = Config.onlyCompareExecutableFiles && Config.ignoreNonExecutableFiles;

            if (!checksumMatch && !onlyExecutables)
            {
                return result;
            }

            // Iterating backwards keeps RemoveAt from shifting entries that have not been checked
            // yet.
            for (int i = result.Count - 1; i >= 0; i--)
            {
                FileInfo file = result[i];
                // && binds tighter than ||: a file is dropped if it is non-executable under the
                // executable filter, or if it fails the checksum filter.
                if (onlyExecutables && !Util.IsExecutableFile(file.Name) ||
                    (checksumMatch && file.Checksum != checksum))
                {
                    result.RemoveAt(i);
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the file count for the specified set.
        /// </summary>
        /// <param name="setName">Name of the set.</param>
        /// <returns>File count.</returns>
        public int GetFileCount(string setName)
        {
            // The indexer throws KeyNotFoundException for an unknown set name; callers must pass
            // an existing set.
            if (Config.onlyCompareExecutableFiles)
            {
                int count = 0;
                foreach (FileInfo file in SetFilesMap[setName])
                {
                    if (Util.IsExecutableFile(file.Name))
                    {
                        count++;
                    }
                }

                return count;
            }

            return SetFilesMap[setName].Count;
        }

        /// <summary>
        ///     Sorts the grid data list.
        /// </summary>
        public void SortGridData()
        {
            // The comparison depends on the current culture, so row order can differ between
            // machines.
            DatViewMainGridDataList.Sort((a, b) => string.Compare(a.Set, b.Set, StringComparison.CurrentCulture));
        }

        /// <summary>
        ///  Gets the matching file information text.
        /// </summary>
        /// <param name="unknownFile">The file to get info for.</param>
        /// <returns>The matching file information text.</returns>
        public string GetMatchingFileInformationText(FileInfo unknownFile)
        {
            if (unknownFile == null)
            {
                return "";
            }

            string text = $"Matching files in dat file \"{Header.Name}\" ({Config.GetCurrentDatFilePath(false)}) for checked file {unknownFile.Name} with checksum {unknownFile.Checksum} and size {unknownFile.Size}";
            text += NewLine + NewLine;
            // Column widths: the name is padded to 20, the checksum header assumes 8 characters,
            // the size is padded to 15 and the match type to 11.
            text += "Filename            |";
            text += " Checksum |";
            text += " Size           |";
            text += " Matched By |";
            text += " Set" + NewLine;

            List<IdentifiedFileInfo> identifiedFiles = FindMatchingFiles(unknownFile);
            int lineCounter = 0;
            foreach (IdentifiedFileInfo identifiedFile in identifiedFiles)
            {
                // The counter is tested before a row is added, and the notice is written once
                // before the loop stops.
                if (lineCounter > 300)
                {
                    text += NewLine + "There were more than 300 hits, only showing first 300!";
                    break;
                }

                // Add file name.
                string fileName = "";
                // Path.GetFileName can throw on characters it rejects; the raw name is then used
                // as it is.
                try
                {
                    fileName = Path.GetFileName(identifiedFile.Name);
                }
                catch
                {
                    fileName = identifiedFile.Name;
                }

                // For example, a 25-character name becomes its first 17 characters plus "..." (20
                // in all), and a 6-character name gets 14 spaces, so the "|" lines up.
                fileName = fileName.Length > 20 ? fileName.Substring(0, 17) + "..." : fileName.PadRight(20);
                text += fileName + "|";

                // Add checksum.
                text += " " + identifiedFile.Checksum + " |";

                // Add size
                text += " " + identifiedFile.Size.ToString().PadRight(15) + "|";

                // Add matched by.
                string matchedBy = "";
                // FindMatchingFiles never returns Unmatched entries; any other value would leave
                // the column blank.
                switch (identifiedFile.Type)
                {
                    case IdentifiedFileInfo.MatchType.ByChecksum:
                        matchedBy = "Checksum";
                        break;
                    case IdentifiedFileInfo.MatchType.ByName:
                        matchedBy = "Name";
                        break;
                    case IdentifiedFileInfo.MatchType.BySize:
                        matchedBy = "Size";
                        break;
                }

                text += " " + matchedBy.PadRight(11) + "|";

                // Add set name.
                text += " " + identifiedFile.Set;
                text += NewLine;
                lineCounter++;
            }

            return text;
        }

        /// <summary>
        ///  Finds the matching files for a file in the current dat.
        /// </summary>
        /// <param name="unknownFile">The file to find matches for.</param>
        /// <returns>The matching files.</returns>
        private List<IdentifiedFileInfo> FindMatchingFiles(FileInfo unknownFile)
        {
            // Every file of every set is examined, so the cost grows with the total file count of
            // the dat.
            List<IdentifiedFileInfo> identifiedFiles = new List<IdentifiedFileInfo>();
            IdentifiedFileInfo.MatchType matchType = IdentifiedFileInfo.MatchType.Unmatched;

            string currentFileName;
            try
            {
                currentFileName = Path.GetFileName(unknownFile.Name);
            }
            catch
            {
                currentFileName = unknownFile.Name;
            }

            foreach (KeyValuePair<string, List<FileInfo>> set in SetFilesMap)
            {
                foreach (FileInfo file in set.Value)
                {
                    // The checks run from weakest to strongest and each overwrites the last, so a
                    // checksum match outranks a name match, which outranks a size match.
                    matchType = IdentifiedFileInfo.MatchType.Unmatched;

                    if (file.Size == unknownFile.Size)
                    {
                        matchType = IdentifiedFileInfo.MatchType.BySize;
                    }

                    string filename;
                    try
                    {
                        filename = Path.GetFileName(file.Name);
                    }
                    catch
                    {
                        filename = file.Name;
                    }

                    // Names are compared without regard to case or directory; checksums below are
                    // compared ordinally and case-sensitively.
                    if (string.Equals(filename, currentFileName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        matchType = IdentifiedFileInfo.MatchType.ByName;
                    }

                    if (file.Checksum == unknownFile.Checksum)
                    {
                        matchType = IdentifiedFileInfo.MatchType.ByChecksum;
                    }

                    if (matchType != IdentifiedFileInfo.MatchType.Unmatched)
                    {
                        IdentifiedFileInfo identifiedFile = new IdentifiedFileInfo(file);
                        identifiedFile.Type = matchType;
                        identifiedFile.Set = set.Key;
                        identifiedFiles.Add(identifiedFile);
                    }
                }
            }

            // Enum order puts checksum matches first, then name, then size; ties are ordered by
            // set name, ignoring case.
            identifiedFiles.Sort((a, b) =>
            {
                if (a.Type != b.Type)
                {
                    return a.Type.CompareTo(b.Type);
                }

                return string.Compare(a.Set, b.Set, true, CultureInfo.InvariantCulture);
            });
            return identifiedFiles;
        }

        /// <summary>
        /// Gets the specified matched set's pattern name.
        /// </summary>
        /// <param name="matchedSetName">The name of the matched set.</param>
        /// <returns>The matched set's pattern name.</returns>
        public string GetPatternName(string matchedSetName)
        {
            // The first grid entry with exactly this set name is used; an unknown name gives "".
            DatViewMainGridData dvmgd = null;
            foreach (DatViewMainGridData entry in DatViewMainGridDataList)
            {
                if (entry.Set == matchedSetName)
                {
                    dvmgd = entry;
                    break;
                }
            }

            if (dvmgd == null)
            {
                return "";
            }

            // Adds a space before "- " when none precedes it: "Foo- Bar" becomes "Foo - Bar".
            string nameFixSubtitle = Regex.Replace(dvmgd.Name, "([^ ])- ", "$1 - ");
            // Tags ["a", "b"] give "[a][b]" here and "[a] [b]" on the next line; with no tags both
            // are empty.
            string tagsWithoutSpaces = dvmgd.Tags.Count > 0 ? "[" + string.Join("][", dvmgd.Tags) + "]" : "";
            string tagsWithSpaces = dvmgd.Tags.Count > 0 ? "[" + string.Join("] [", dvmgd.Tags) + "]" : "";
            string softTagsWithoutSpaces = dvmgd.SoftTags.Count > 0 ? "[" + string.Join("][", dvmgd.SoftTags) + "]" : "";
            string softTagsWithSpaces = dvmgd.SoftTags.Count > 0 ? "[" + string.Join("] [", dvmgd.SoftTags) + "]" : "";

            // The replacements run in this order on the running result. A placeholder whose text
            // contains another placeholder, or a substituted value that contains placeholder text,
            // is affected by the later calls.
            return Config.renamePattern
                .Replace(GlobalVars.PATTERN_VARIABLE_NAME, dvmgd.Name)
                .Replace(GlobalVars.PATTERN_VARIABLE_NAME_SUBTITLE_FIX, nameFixSubtitle)
                .Replace(GlobalVars.PATTERN_VARIABLE_YEAR, dvmgd.YearText)
                .Replace(GlobalVars.PATTERN_VARIABLE_TAG_SPACE, dvmgd.Tags.Count > 0 ? " " : "")
                .Replace(GlobalVars.PATTERN_VARIABLE_TAGS, tagsWithoutSpaces)
                .Replace(GlobalVars.PATTERN_VARIABLE_TAGS_WITH_SPACES, tagsWithSpaces)
                .Replace(GlobalVars.PATTERN_VARIABLE_SOFT_TAG_SPACE, dvmgd.SoftTags.Count > 0 ? " " : "")
                .Replace(GlobalVars.PATTERN_VARIABLE_SOFT_TAGS, softTagsWithoutSpaces)
                .Replace(GlobalVars.PATTERN_VARIABLE_SOFT_TAGS_WITH_SPACES, softTagsWithSpaces)
                .Replace(GlobalVars.PATTERN_VARIABLE_COMPANIES, dvmgd.Companies)
                .Replace(GlobalVars.PATTERN_VARIABLE_GENRES, dvmgd.Genres)
                .Replace(GlobalVars.PATTERN_VARIABLE_VERIFIED, dvmgd.Verified ? "[!]" : "")
                .Replace(GlobalVars.PATTERN_VARIABLE_VERIFIED_WITH_SPACE, dvmgd.Verified ? " [!]" : "");
        }

        /// <summary>
        /// Fills the per year string.
        /// </summary>
        /// <param name="yearCount">The year count.</param>
        public void FillPerYearString(SortedDictionary<int, int> yearCount)
        {
            // Keys come in ascending year order. For example, {1901: 3, 1995: 2} gives "Unknown:
            // 3\n1995: 2".
            Header.SetsPerYear = "";
            foreach (KeyValuePair<int, int> count in yearCount)
            {
                int year = count.Key;

                if (year == 1901)
                {
                    Header.SetsPerYear += "Unknown: " + count.Value.ToString(CultureInfo.InvariantCulture) + "\n";
                }
                else
                {
                    Header.SetsPerYear += year.ToString(CultureInfo.InvariantCulture) + ": " + count.Value.ToString(CultureInfo.InvariantCulture) + "\n";
                }
            }

            if (!string.IsNullOrEmpty(Header.SetsPerYear))
            {
                // Drops the trailing "\n"; an empty yearCount leaves the string empty.
                Header.SetsPerYear = Header.SetsPerYear.Substring(0, Header.SetsPerYear.Length - 1);
            }
        }

        internal List<DatViewDetailGridData> GetDatViewDetailGridDataList(string setName)
        {
            List<FileInfo> files = new List<FileInfo>();
            List<DatViewDetailGridData> gridData = new List<DatViewDetailGridData>();

            // TryGetValue replaces the initial list. An unknown set gives an empty grid, and files
            // are listed unfiltered, whatever the executable settings are.
            if (SetFilesMap.TryGetValue(setName, out files))
            {
                foreach (FileInfo file in files)
                {
                    gridData.Add(new DatViewDetailGridData()
                    {
                        Filename = file.Name,
                        Filetype = Util.GetFileExtension(file.Name, true),
                        CRC = file.Checksum,
                        Date = file.Date,
                        Size = file.Size,
                        Color = Config.colorResults ? GlobalVars.COLOR_DAT_VIEW_DETAIL : GlobalVars.COLOR_DEFAULT
                    });
                }
            }

            return gridData;
        }

        /// <summary>
        /// Sets the header sets count.
        /// </summary>
        internal void SetHeaderSetsCount()
        {
            Header.SetCount = SetFilesMap.Count;
        }

        /// <summary>
        /// Gets a free name for a set.
        /// </summary>
        /// <param name="setName">The set name to find a new name for.</param>
        internal void GetFreeName(ref string setName)
        {
            if (!SetFilesMap.ContainsKey(setName))
            {
                return;
            }

            // For example, if "A" and "A (Dupe #1)" both exist, the name becomes "A (Dupe #2)".
            setName = setName + " (Dupe #1)";
            int i = 2;
            while (SetFilesMap.ContainsKey(setName))
            {
                setName = setName.Replace("Dupe #" + (i - 1), "Dupe #" + i);
                i++;
            }
        }

        /// <summary>
        /// Gets the size of a set.
        /// </summary>
        /// <param name="setName">The set name.</param>
        /// <returns>The size of a set.</returns>
        internal int GetSetSize(string setName)
        {
            // Unknown sets have size 0.
            if (!SetFilesMap.ContainsKey(setName))
            {
                return 0;
            }

            List<FileInfo> files = GetFiles(setName);
            int size = 0;

            foreach (FileInfo file in files)
            {
                // With onlyCompareExecutableFiles set, a non-executable file is added and then
                // subtracted, so it contributes nothing.
                size += file.Size;

                if (Config.onlyCompareExecutableFiles)
                {
                    if (!Util.IsExecutableFile(file.Name))
                    {
                        size -= file.Size;
                    }
                }
            }

            return size;
        }

        /// <summary>
        /// Gets the weight of a set.
        /// </summary>
        /// <param name="setName">The set name.</param>
        /// <returns>The weight of a set.</returns>
        internal int GetSetWeight(string setName)
        {
            int result = 0;
            // Results are cached per set name, including 0 for unknown sets. They reflect the
            // settings at the time of the first call until ClearCaches runs.
            if (setWeightCache.TryGetValue(setName, out result))
            {
                return result;
            }

            if (SetFilesMap.ContainsKey(setName))
            {
                List<FileInfo> files = GetFiles(setName);
                foreach (FileInfo file in files)
                {
                    result += GetFileWeight(file);
                }
            }

            setWeightCache.Add(setName, result);
            return result;
        }

        /// <summary>
        /// Gets the size of a file based on set and checksum.
        /// </summary>
        /// <param name="setName">The set name.</param>
        /// <param name="checksum">The checksum of the file.</param>
        /// <returns> The size of the file.</returns>
        internal int GetFileSize(string setName, string checksum)
        {
            Tuple<string, string> key = Tuple.Create(setName, checksum);
            int result = 0;
            if (fileSizeCache.TryGetValue(key, out result))
            {
                return result;
            }

            if (SetFilesMap.ContainsKey(setName))
            {
                List<FileInfo> files = GetFiles(setName, checksum);
                // Uses the size of the first file with this checksum. It is 0 when the set or
                // checksum is missing, and that 0 is cached too.
                result = files.Count > 0 ? files[0].Size : 0;
            }

            fileSizeCache.Add(key, result);
            return result;
        }

        /// <summary>
        /// Gets the weight of a file based on set, checksum and filename.
        /// </summary>
        /// <param name="setName">The set name.</param>
        /// <param name="checksum">The checksum of the file.</param>
        /// <param name="filename">The filename of the file.</param>
        /// <returns>The weight of the file.</returns>
        internal int GetFileWeight(string setName, string checksum, string filename)
        {
            // The key includes the filename because sets may hold several files with the same
            // checksum but different weights.
            Tuple<string, string, string> key = Tuple.Create(setName, checksum, filename);
            int result = 0;
            if (fileWeightCache.TryGetValue(key, out result))
            {
                return result;
            }

            result = GetFileWeightNoCache(setName, checksum, filename);

            fileWeightCache.Add(key, result);
            return result;
        }

        /// <summary>
        /// Gets the weight of a file based on set, checksum and filename.
        /// </summary>
        /// <param name="setName">The set name.</param>
        /// <param name="checksum">The checksum of the file.</param>
        /// <param name="filename">The filename of the file.</param>
        /// <returns>The weight of the file.</returns>
        private int GetFileWeightNoCache(string setName, string checksum, string filename)
        {
            if (!SetFilesMap.ContainsKey(setName))
            {
                return 0;
            }

            List<FileInfo> files = GetFiles(setName, checksum);
            if (files == null || files.Count == 0)
            {
                return 0;
            }

            // A single file with the checksum decides the weight, whatever its name.
            if (files.Count == 1)
            {
                return GetFileWeight(files.ElementAt(0));
            }

            foreach (FileInfo file in files)
            {
                // An exact, case-sensitive name match picks that file among several with the same
                // checksum.
                if (file.Name == filename)
                {
                    return GetFileWeight(file);
                }
            }

            // No files with the same filename. Find a weight we can use.
            bool variance = false;
            int firstWeight = GetFileWeight(files.ElementAt(0));
            foreach (FileInfo file in files)
            {
                if (firstWeight != GetFileWeight(file))
                {
                    variance = true;
                }
            }

            // If the candidates agree, their shared weight is used; otherwise the weight Util
            // gives an empty name.
            return variance ? Util.GetFileWeight("") : firstWeight;
        }

        /// <summary>
        /// Gets the weight of a file.
        /// </summary>
        /// <param name="file">The file to get a weight for.</param>
        /// <returns>The weight for the file.</returns>
        private static int GetFileWeight(FileInfo file)
        {
            // The weight depends only on the file name.
            return Util.GetFileWeight(file.Name);
        }

        /// <summary>
        /// Finds duplicate checksums in sets.
        /// </summary>
        internal void FindProblematicDuplicates()
        {
            Dictionary<string, bool> checksums = new Dictionary<string, bool>();
            List<string> duplicates = new List<string>();
            bool isExecutable;
            string textResult = "";

            try
            {
                // This relative path resolves against the current directory, and the file is
                // overwritten on each run.
                using (StreamWriter writer = new StreamWriter("DatProblems.txt", false, GlobalVars.UTF_8_WITH_BOM))
                {
                    foreach (KeyValuePair<string, List<FileInfo>> set in SetFilesMap)
                    {
                        checksums.Clear();
                        duplicates.Clear();

                        // A set with one file cannot hold a duplicate.
                        if (set.Value.Count <= 1)
                        {
                            continue;
                        }

                        foreach (FileInfo file in set.Value)
                        {
                            if (file.Checksum.Equals("00000000"))
                            {
                                continue;
                            }

                            // A repeated checksum is reported when either its first file or a
                            // later one is executable; two non-executable files sharing a checksum
                            // are not reported.
                            if (!checksums.TryGetValue(file.Checksum, out isExecutable))
                            {
                                checksums.Add(file.Checksum, Util.IsExecutableFile(file.Name));
                            }
                            else if (isExecutable)
                            {
                                duplicates.Add(file.Checksum);
                            }
                            else if (Util.IsExecutableFile(file.Name))
                            {
                                duplicates.Add(file.Checksum);
                            }
                        }

                        if (duplicates.Count < 1)
                        {
                            continue;
                        }

                        writer.WriteLine("Duplicate executables in set \"" + set.Key + "\"");
                        textResult += "Duplicate executables in set \"" + set.Key + "\"" + NewLine;

                        // Lists every file of the set whose checksum was flagged, including its
                        // non-executable copies, in set order.
                        foreach (FileInfo file in set.Value)
                        {
                            if (!duplicates.Contains(file.Checksum))
                            {
                                continue;
                            }

                            writer.WriteLine("File: " + file.Name + " (Checksum: " + file.Checksum + ")");
                            textResult += "File: " + file.Name + " (Checksum: " + file.Checksum + ")" + NewLine;
                        }

                        writer.WriteLine();
                        textResult += NewLine;
                    }
                }

                // The dialogs run after the writer is disposed, so the file is complete first;
                // exceptions they raise also reach the catch below.
                MessageBox.Show(Properties.Resources.DatProblemsCreated, Properties.Resources.FileWritten, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TextDialog td = new TextDialog();
                td.Title = "Problems with currently loaded DAT";
                td.Maintext.Text = textResult;
                td.ShowDialog();
            }
            catch
            {
                MessageBox.Show("There was a problem writing the file DatProblems.txt in the DatScan directory.", Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }
    }
}
