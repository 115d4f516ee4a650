using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;

namespace DatScan
{
    /// <summary>
    /// This class reads DOSCenter dats, as DatWriter writes them, into a dat.
    /// </summary>
    static class DatReader
    {
        private static readonly Regex fileRegExp = new Regex("^file \\( name (.+) size (\\d+) date (\\d{4}/\\d{2}/\\d{2} \\d{2}:\\d{2}:\\d{2}) crc ([0-9A-Fa-f]+) \\)$");
        private static readonly Regex groupRegExp = new Regex("\\(([^)]*)\\)|\\[([^\\]]*)\\]");

        /// <summary>
        /// Reads the dat files that the configuration names.
        /// </summary>
        /// <returns>The filled dat, empty when the dat is missing.</returns>
        public static Dat Read()
        {
            Dat dat = new Dat();
            List<string> datFiles = new List<string>();
            if (Config.useDatset)
            {
                if (Directory.Exists(Config.datsetPath))
                {
                    datFiles.AddRange(Directory.GetFiles(Config.datsetPath, "*.dat"));
                }
                else
                {
                    ShowMessage("The dat set folder " + Config.datsetPath + " does not exist.");
                }
            }
            else
            {
                string datFile = Config.GetCurrentDatFilePath(true);
                if (File.Exists(datFile))
                {
                    datFiles.Add(datFile);
                }
                else
                {
                    ShowMessage("The dat file " + datFile + " does not exist.");
                }

                if (File.Exists(Config.GetAdditionalDatFilePath()))
                {
                    datFiles.Add(Config.GetAdditionalDatFilePath());
                }
            }

            SortedDictionary<int, int> yearCount = new SortedDictionary<int, int>();
            for (int i = 0; i < datFiles.Count; i++)
            {
                ReadDatFile(dat, datFiles[i], i == 0, yearCount);
            }

            dat.FillPerYearString(yearCount);
            dat.SetHeaderSetsCount();
            dat.SortGridData();
            return dat;
        }

        /// <summary>
        /// Reads the header and the sets of one dat file into the dat.
        /// </summary>
        /// <param name="dat">The dat to fill.</param>
        /// <param name="datPath">The path of the dat file.</param>
        /// <param name="readHeader">If the header of this file is the dat's header.</param>
        /// <param name="yearCount">The count of sets per year.</param>
        private static void ReadDatFile(Dat dat, string datPath, bool readHeader, SortedDictionary<int, int> yearCount)
        {
            bool inHeader = false;
            string setName = null;
            List<FileInfo> files = null;

            foreach (string rawLine in File.ReadLines(datPath))
            {
                string line = rawLine.Trim();
                System.Text.RegularExpressions.Match fileMatch = fileRegExp.Match(line);
                if (line == "DOSCenter (")
                {
                    inHeader = true;
                }
                else if (line == "game (")
                {
                    setName = "";
                    files = new List<FileInfo>();
                }
                else if (line == ")")
                {
                    if (files != null)
                    {
                        AddSet(dat, setName, files, Path.GetFileName(datPath), yearCount);
                    }

                    inHeader = false;
                    files = null;
                }
                else if (inHeader && readHeader)
                {
                    ReadHeaderLine(dat.Header, line);
                }
                else if (files != null && line.StartsWith("name \"") && line.EndsWith("\""))
                {
                    setName = line.Substring(6, line.Length - 7);
                }
                else if (files != null && fileMatch.Success)
                {
                    GroupCollection groups = fileMatch.Groups;
                    files.Add(new FileInfo(groups[1].Value, groups[4].Value.ToLowerInvariant(), int.Parse(groups[2].Value, CultureInfo.InvariantCulture))
                    {
                        Date = DateTime.ParseExact(groups[3].Value, "yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture)
                    });
                }
            }
        }

        /// <summary>
        /// Reads a line of the header block, such as "Name: Total DOS Collection".
        /// </summary>
        /// <param name="header">The header to fill.</param>
        /// <param name="line">The header line.</param>
        private static void ReadHeaderLine(DatHeader header, string line)
        {
            int colon = line.IndexOf(':');
            if (colon < 0)
            {
                return;
            }

            string value = line.Substring(colon + 1).Trim();
            switch (line.Substring(0, colon))
            {
                case "Name":
                    header.Name = value;
                    break;
                case "Description":
                    header.Description = value;
                    break;
                case "Version":
                    header.Version = value;
                    break;
                case "Date":
                    header.Date = value;
                    break;
                case "Author":
                    header.Author = value;
                    break;
                case "Homepage":
                    header.Homepage = value;
                    break;
                case "Comment":
                    header.Comment = value;
                    break;
            }
        }

        /// <summary>
        /// Adds a set to the dat, with its checksums and its line in the dat view.
        /// </summary>
        /// <param name="dat">The dat to fill.</param>
        /// <param name="setName">The name of the set.</param>
        /// <param name="files">The files of the set.</param>
        /// <param name="datFile">The name of the dat file the set is in.</param>
        /// <param name="yearCount">The count of sets per year.</param>
        private static void AddSet(Dat dat, string setName, List<FileInfo> files, string datFile, SortedDictionary<int, int> yearCount)
        {
            string originalName = setName;
            dat.GetFreeName(ref setName);
            if (setName != originalName)
            {
                ShowMessage("The set " + originalName + " is in the dat more than once, it was renamed to " + setName + ".");
            }

            dat.AddSet(setName, files);
            foreach (FileInfo file in files)
            {
                dat.AddChecksum(file.Checksum, setName);
            }

            // A TDC name reads Title (Year)(Company)(more)[tag][!].zip
            string name = setName.EndsWith(".zip", StringComparison.OrdinalIgnoreCase) ? setName.Substring(0, setName.Length - 4) : setName;
            int firstGroup = name.IndexOfAny(new[] { '(', '[' });
            DatViewMainGridData gridData = new DatViewMainGridData()
            {
                Name = (firstGroup < 0 ? name : name.Substring(0, firstGroup)).Trim(),
                YearText = "",
                Companies = "",
                SoftTags = new List<string>(),
                Tags = new List<string>(),
                Genres = "",
                Count = files.Count,
                DatFile = datFile,
                Set = setName,
                Color = Config.colorResults ? GlobalVars.COLOR_DAT_VIEW_MAIN : GlobalVars.COLOR_DEFAULT
            };

            int roundGroups = 0;
            foreach (System.Text.RegularExpressions.Match group in groupRegExp.Matches(name))
            {
                if (group.Groups[1].Success)
                {
                    roundGroups++;
                    if (roundGroups == 1)
                    {
                        gridData.YearText = group.Groups[1].Value;
                    }
                    else if (roundGroups == 2)
                    {
                        gridData.Companies = group.Groups[1].Value;
                    }
                    else
                    {
                        gridData.SoftTags.Add(group.Groups[1].Value);
                    }
                }
                else if (group.Groups[2].Value == "!")
                {
                    gridData.Verified = true;
                }
                else
                {
                    gridData.Tags.Add(group.Groups[2].Value);
                }
            }

            gridData.Year = Regex.IsMatch(gridData.YearText, "^\\d{4}$") ? int.Parse(gridData.YearText, CultureInfo.InvariantCulture) : 1901;
            yearCount.TryGetValue(gridData.Year, out int count);
            yearCount[gridData.Year] = count + 1;
            dat.AddGridData(gridData);
        }

        /// <summary>
        /// Tells the user about a problem with the dat, unless dat messages are suppressed.
        /// </summary>
        /// <param name="message">The message.</param>
        private static void ShowMessage(string message)
        {
            if (!Config.suppressDatMessages)
            {
                MessageBox.Show(message, Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
    }
}
