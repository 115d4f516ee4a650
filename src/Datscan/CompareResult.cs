/*
 * Collects the outcome of one comparison run: zips that matched a set are kept as Match objects,
 * zips that matched nothing go into a ZipCollection, and a separate map pairs a zip name with a
 * new name. GetGridDataList merges both lists into one alphabetically sorted set of GridData rows.
 * Each matched row's status text and brush come from its Match.status, and the wording switches
 * when the current compare mode is the virtual (duplicate) mode. Detail queries and file deletion
 * look up a Match by full path first and fall back to the unmatched collection. RemoveFromResult
 * takes a path out of all three stores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace DatScan
{
	class CompareResult
	{
		/// <summary>
		/// Unmatched zips, keyed by the path handed to AddUnmatchedZip; GetGridDataList treats each
		/// key as a full path.
		/// </summary>
		private ZipCollection UnmatchedZips { get; set; }
		private List<Match> Matches { get; set; }
		/// <summary>
		/// Maps a zip name to the name it should get; a later AddDirtyZip for the same name
		/// replaces the earlier target.
		/// </summary>
		private Dictionary<string, string> dirtyZips;

		/// <summary>
		/// Row texts used outside the virtual compare mode, and for the PerfectExesOnly and
		/// unmatched cases in both modes.
		/// </summary>
		private const string MatchStatusDefault = "Unknown Status";
		private const string MatchStatusPerfect = "Perfect match";
		private const string MatchStatusPerfectExecutables = "Only the executables match, other files might differ!";
		private const string MatchStatusDuplicate = "Duplicate";
		private const string MatchStatusWrongName = "Complete match but wrong name";
		private const string MatchStatusIrrelevantDiff = "All surplus files on ignore list, file_id.diz may be missing";
		private const string MatchStatusNoSurplus = "Is missing files, but no additional/new content";
		private const string MatchStatusPartial = "Partial match";
		private const string MatchStatusUnmatched = "No match";

		/// <summary>
		/// Row texts for the virtual (duplicate) compare mode; each pairs with the dat-mode text of
		/// the same status and uses the same brush.
		/// </summary>
		private const string MatchDuplicateStatusDefault = "Unknown Status";
		private const string MatchDuplicateStatusPerfect = "Original";
		private const string MatchDuplicateStatusDuplicate = "Perfect duplicate";
		private const string MatchDuplicateStatusWrongName = "Duplicate, but some filenames do not match";
		private const string MatchDuplicateStatusIrrelevantDiff = "Duplicate except for file_id.diz and ignored files";
		private const string MatchDuplicateStatusNoSurplus = "Partial duplicate, has less files than the matched original";
		private const string MatchDuplicateStatusPartial = "Overlaps with the matched original";
		private const string MatchDuplicateStatusUnmatched = "Unknown";

		/// <summary>
		/// Brushes are read once, when the type is initialized, so later changes to the GlobalVars
		/// colors are not picked up here.
		/// </summary>
		private static Brush StatusColorDefault = GlobalVars.COLOR_DEFAULT;
		private static Brush StatusColorPerfect = GlobalVars.COLOR_PERFECT;
		private static Brush StatusColorPerfectExecutables = GlobalVars.COLOR_PERFECT_EXECUTABLES;
		private static Brush StatusColorDuplicate = GlobalVars.COLOR_DUPLICATE;
		private static Brush StatusColorWrongName = GlobalVars.COLOR_WRONGNAME;
		private static Brush StatusColorIrrelevantDiff = GlobalVars.COLOR_IRRELEVANT_DIFF;
		private static Brush StatusColorNoSurplus = GlobalVars.COLOR_NOSURPLUS;
		private static Brush StatusColorPartial = GlobalVars.COLOR_PARTIAL;
		private static Brush StatusColorUnmatched = GlobalVars.COLOR_UNMATCHED;

		/// <summary>
		/// All three stores start empty, so adds and lookups can run before any result exists.
		/// </summary>
		public CompareResult()
		{
			UnmatchedZips = new ZipCollection();
			Matches = new List<Match>();
			dirtyZips = new Dictionary<string, string>();
		}

		public void AddMatch(Match match)
		{
			Matches.Add(match);
		}

		/// <summary>
		/// The key is the zip path and the value is its file list.
		/// </summary>
		public void AddUnmatchedZip(KeyValuePair<string, List<FileInfo>> zip)
		{
			UnmatchedZips.AddZip(zip.Key, zip.Value, true);
		}

		/// <summary>
		/// Counts every stored entry, including Perfect matches that GetGridDataList hides in
		/// duplicate mode; 3 matches plus 2 unmatched zips gives 5.
		/// </summary>
		public int GetTotalResultCount()
		{
			return UnmatchedZips == null || Matches == null ? 0 : UnmatchedZips.GetZipCount() + Matches.Count;
		}

		public void AddDirtyZip(string zipName, string newZipName)
		{
			// Indexer assignment, so a duplicate name overwrites instead of throwing.
			dirtyZips[zipName] = newZipName;
		}

		public bool IsZipDirty(string zipName)
		{
			return dirtyZips.Keys.Contains(zipName);
		}

		/// <summary>
		/// TryGetValue writes the out variable even on a miss, so an unknown name returns null
		/// rather than the empty string it was initialized with.
		/// </summary>
		public string GetCleanName(string dirtyZipName)
		{
			string correctName = "";
			dirtyZips.TryGetValue(dirtyZipName, out correctName);
			return correctName;
		}

		/// <summary>
		/// Removes every trace of one zip path: all matches with that full path, the unmatched
		/// entry and the name mapping. Dictionary.Remove on a missing key does nothing.
		/// </summary>
		public void RemoveFromResult(string zipName)
		{
			// remove from match list
			for (int i = Matches.Count - 1; i >= 0; i--)
			{
				// Walking from the end keeps the remaining indexes valid after a removal.
				Match match = Matches.ElementAt(i);
				if (match.zipFullPath == zipName)
				{
					Matches.Remove(match);
				}
			}

			// remove from unmatched list
			foreach(string zip in UnmatchedZips.GetZips())
			{
				if (zip == zipName)
				{
					UnmatchedZips.RemoveZip(zip);
				}
			}

			// remove from dirty list
			dirtyZips.Remove(zipName);
		}

		/// <summary>
		/// Builds one display row per Match and per unmatched zip. DisplayColor drops to the
		/// default brush when result coloring is off, while StatusColor keeps the status brush.
		/// </summary>
		public List<GridData> GetGridDataList()
		{
			List<GridData> theList = new List<GridData>();
			Brush displayColor = StatusColorDefault;
			// In virtual mode the duplicate-mode texts apply.
			bool isDuplicateMode = GlobalVars.CurrentCompareMode == GlobalVars.CompareMode.CompareModeVirtual;

			foreach (Match match in Matches)
			{
				string statusDescription = "";
				switch (match.status)
				{
					case Match.MatchStatus.Perfect:
						// Skipping the row here leaves displayColor unused for this iteration;
						// every other branch sets both values.
						if (isDuplicateMode && Config.hideOriginalsInDuplicateMode)
						{
							continue;
						}
						displayColor = StatusColorPerfect;
						statusDescription = isDuplicateMode ? MatchDuplicateStatusPerfect : MatchStatusPerfect;
						break;
					// Uses the same text in both modes, as there is no duplicate-mode variant.
					case Match.MatchStatus.PerfectExesOnly:
						displayColor = StatusColorPerfectExecutables;
						statusDescription = MatchStatusPerfectExecutables;
						break;
					case Match.MatchStatus.Duplicate:
						displayColor = StatusColorDuplicate;
						statusDescription = isDuplicateMode ? MatchDuplicateStatusDuplicate : MatchStatusDuplicate;
						break;
					case Match.MatchStatus.WrongName:
						displayColor = StatusColorWrongName;
						statusDescription = isDuplicateMode ? MatchDuplicateStatusWrongName : MatchStatusWrongName;
						break;
					case Match.MatchStatus.IrrelevantDiff:
						displayColor = StatusColorIrrelevantDiff;
						statusDescription = isDuplicateMode ? MatchDuplicateStatusIrrelevantDiff : MatchStatusIrrelevantDiff;
						break;
					case Match.MatchStatus.NoSurplus:
						displayColor = StatusColorNoSurplus;
						statusDescription = isDuplicateMode ? MatchDuplicateStatusNoSurplus : MatchStatusNoSurplus;
						break;
					case Match.MatchStatus.Partial:
						displayColor = StatusColorPartial;
						statusDescription = isDuplicateMode ? MatchDuplicateStatusPartial : MatchStatusPartial;
						break;
					default:
						displayColor = StatusColorDefault;
						statusDescription = isDuplicateMode ? MatchDuplicateStatusDefault : MatchStatusDefault;
						break;
				}

				theList.Add(new GridData(match.zipName, match.zipFullPath)
				{
					MatchedSet = match.setName,
					IsCorrectName = match.namesMatch,
					Hitrate = match.hitPercentage,
					Expected = match.ExpectedFiles.Count,
					Matched = match.countMatches,
					DupeMatched = match.DuplicateMatchedFiles.Count,
					Missing = match.MissingFiles.Count,
					Recognized = match.KnownFiles.Count,
					Surplus = match.SurplusFiles.Count,
					IdenticalSurplus = match.SurplusDuplicateFiles.Count,
					DisplayColor = (Config.colorResults ? displayColor : StatusColorDefault),
					StatusColor = displayColor,
					StatusDescription = statusDescription
				});
			}

			foreach (string path in UnmatchedZips.GetZips())
			{
				// Takes the part after the last backslash: "C:\zips\game.zip" gives "game.zip";
				// with no backslash LastIndexOf returns -1, so +1 starts at 0 and the whole path
				// is kept.
				string justZipFileName = path.Substring(path.LastIndexOf("\\", StringComparison.OrdinalIgnoreCase) + 1);

				theList.Add(new GridData(justZipFileName, path)
				{
					MatchedSet = "No Match Found",
					IsCorrectName = false,
					Hitrate = 0,
					Expected = 0,
					Matched = 0,
					DupeMatched = 0,
					Missing = 0,
					Recognized = 0,
					Surplus = 0,
					IdenticalSurplus = 0,
					DisplayColor = (Config.colorResults ? StatusColorUnmatched : StatusColorDefault),
					StatusColor = StatusColorUnmatched,
					StatusDescription = MatchStatusUnmatched
				});
			}


			// sort the final data list alphabetically
			theList.Sort(delegate(GridData x, GridData y)
			{
				// String.Compare with two strings uses the current culture, so the order depends
				// on the user's locale.
				return String.Compare(x.CurrentZipName, y.CurrentZipName);
			});
			return theList;
		}

		/// <summary>
		/// A path with a Match gets that match's detail rows; any other path is treated as an
		/// unmatched zip.
		/// </summary>
		public List<DetailGridData> GetDetailGridDataList(string zipFullPath)
		{
			Match match = GetMatch(zipFullPath);

			if (match != null)
			{
				return match.GetDetailGridDataList();
			}

			return GetUnmatchedDetailGridDataList(zipFullPath);
		}

		/// <summary>
		/// Does nothing for rows whose file is not in the zip. Otherwise it drops the file from
		/// whichever store holds the zip: a Match's surplus files or the unmatched collection.
		/// </summary>
		public void DeleteFileFromZip(string zipFullPath, DetailGridData detailGridData)
		{
			if (!detailGridData.FileExistsInZip())
			{
				return;
			}

			Match match = GetMatch(zipFullPath);

			if (match != null)
			{
				match.RemoveSurplusFile(detailGridData.GetAsSimpleFile());
			}
			else
			{
				UnmatchedZips.RemoveFile(zipFullPath, detailGridData.GetAsSimpleFile());
			}
		}

		/// <summary>
		/// Legend entries for the current compare mode, in display order. Any mode other than
		/// virtual gets the dat-mode list, and only the virtual list has a Duplicate entry.
		/// </summary>
		public static List<StatusItem> GetStatusItemList()
		{
			List<StatusItem> statusItemList = new List<StatusItem>();

			switch (GlobalVars.CurrentCompareMode)
			{
				case GlobalVars.CompareMode.CompareModeDat:
				default:
					statusItemList.Add(new StatusItem(MatchStatusPerfect, StatusColorPerfect));
					statusItemList.Add(new StatusItem(MatchStatusWrongName, StatusColorWrongName));
					statusItemList.Add(new StatusItem(MatchStatusIrrelevantDiff, StatusColorIrrelevantDiff));
					statusItemList.Add(new StatusItem(MatchStatusNoSurplus, StatusColorNoSurplus));
					statusItemList.Add(new StatusItem(MatchStatusPerfectExecutables, StatusColorPerfectExecutables));
					statusItemList.Add(new StatusItem(MatchStatusPartial, StatusColorPartial));
					statusItemList.Add(new StatusItem(MatchStatusUnmatched, StatusColorUnmatched));
					break;
				case GlobalVars.CompareMode.CompareModeVirtual:
					statusItemList.Add(new StatusItem(MatchDuplicateStatusPerfect, StatusColorPerfect));
					statusItemList.Add(new StatusItem(MatchDuplicateStatusDuplicate, StatusColorDuplicate));
					statusItemList.Add(new StatusItem(MatchDuplicateStatusWrongName, StatusColorWrongName));
					statusItemList.Add(new StatusItem(MatchDuplicateStatusIrrelevantDiff, StatusColorIrrelevantDiff));
					statusItemList.Add(new StatusItem(MatchDuplicateStatusNoSurplus, StatusColorNoSurplus));
					// The executables-only entry uses the dat-mode text, as GetGridDataList does.
					statusItemList.Add(new StatusItem(MatchStatusPerfectExecutables, StatusColorPerfectExecutables));
					statusItemList.Add(new StatusItem(MatchDuplicateStatusPartial, StatusColorPartial));
					statusItemList.Add(new StatusItem(MatchDuplicateStatusUnmatched, StatusColorUnmatched));
					break;
			}

			return statusItemList;
		}

		/// <summary>
		/// Returns the first Match whose full path equals the argument, or null when none does.
		/// </summary>
		private Match GetMatch(string zipFullPath)
		{
			int index = Matches.FindIndex(ByZipFullPath(zipFullPath));

			return index >= 0 ? Matches[index] : null;
		}

		private static Predicate<Match> ByZipFullPath(string zipFullPath)
		{
			return delegate (Match match) { return match.zipFullPath == zipFullPath; };
		}

		/// <summary>
		/// Builds detail rows for an unmatched zip with no dat data. The file's own date fills both
		/// date columns, and an empty file list yields an empty list.
		/// </summary>
		private List<DetailGridData> GetUnmatchedDetailGridDataList(string zipFullPath)
		{
			List<DetailGridData> detailGridDataList = new List<DetailGridData>();

			List<FileInfo> unmatchedFiles = UnmatchedZips.GetFiles(zipFullPath);
			if (unmatchedFiles.Count == 0)
			{
				return detailGridDataList;
			}

			// Coloring off replaces only the display brush; the status brush below stays the
			// unmatched file color.
			Brush displayColor = (Config.colorResults ? GlobalVars.COLOR_FILE_UNMATCHED : StatusColorDefault);
			foreach (FileInfo file in unmatchedFiles)
			{
				detailGridDataList.Add(new DetailGridData()
				{
					DatFilename = "Zip could not be matched",
					IsCorrectName = false,
					Checksum = file.Checksum,
					DatDate = file.Date,
					Date = file.Date,
					Size = file.Size,
					Status = "Unmatched",
					Filename = file.Name,
					Filetype = Util.GetFileExtension(file.Name, true),
					DetailColorDisplay = displayColor,
					DetailColorStatus = GlobalVars.COLOR_FILE_UNMATCHED
				});
			}

			return detailGridDataList;
		}
	}
}
