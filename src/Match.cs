/*
 * Compares one zip's contents with one set from a dat and turns the result into a score, a status
 * and rows for a detail grid. The constructor takes the precomputed figures from a MatchData.
 * CompareInDetail then fills the file lists and flags in a fixed order and derives the status from
 * them. GetDetailGridDataList reads those lists. On its first call it also builds the zip-to-dat
 * file map and keeps it for every later call. RemoveSurplusFile edits the zip collection and
 * reruns the whole comparison on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace DatScan {
	class Match {

		/// <summary>
		/// SetStatus picks Perfect, WrongName, Duplicate or PerfectExesOnly when the hit is 100
		/// with no surplus or known files, and IrrelevantDiff, NoSurplus or Partial otherwise;
		/// SetStatus never assigns Default.
		/// </summary>
		public enum MatchStatus {
			Default = 1,
			Perfect = 2,
			Duplicate = 3,
			WrongName = 4,
			IrrelevantDiff = 5,
			NoSurplus = 6,
			Partial = 7,
			PerfectExesOnly = 8
		}

		/// <summary>
		/// Texts for the Status column of detail grid rows; NotCompared replaces Missing when only
		/// executables are compared.
		/// </summary>
		private const string FileMatchStatusUnknown = "Unknown";
		private const string FileMatchStatusSurplus = "Surplus";
		private const string FileMatchStatusSurplusDupe = "Surplus (matched duplicate)";
		private const string FileMatchStatusRecognized = "Recognized";
		private const string FileMatchStatusMissing = "Missing";
		private const string FileMatchStatusNotCompared = "Not compared";
		private const string FileMatchStatusHaveByName = "Matched (by name only)";
		private const string FileMatchStatusDupeMatch = "Matched (as dupe)";
		private const string FileMatchStatusIgnored = "Ignored";
		private const string FileMatchStatusOlder = "Have (older date!)";
		private const string FileMatchStatusNameDiff = "Have (name differs)";
		private const string FileMatchStatusHave = "Have";

		/// <summary>
		/// Set by SplitFullPath during CompareInDetail and null before it, so CompareSetName must
		/// run after it.
		/// </summary>
		public string zipName;
		public string setName;
		public string zipFullPath;
		public int countMatches;
		/// <summary>
		/// Starts as the truncated MatchData score and is overwritten by CalculateHitrate only when
		/// recalculateScore is set.
		/// </summary>
		public int hitPercentage;
		public bool namesMatch;
		public MatchStatus status;

		/// <summary>
		/// Raw size and weight totals that CalculateHitrate turns into percentages of the set's
		/// totals.
		/// </summary>
		private int sizeOfMatches;
		private int weightedPoints;
		/// <summary>
		/// Flags written by the CheckIf methods and read only by SetStatus; allNamesMatch is only
		/// evaluated when the hit is exactly 100.
		/// </summary>
		private bool allNamesMatch;
		private bool onlyMissingFileIdDiz;
		private bool allSurplusAndKnownAreOnIgnore;
		private bool isDuplicate;
		private bool recalculateScore;

		private Dat dat;
		private ZipCollection zipCollection;
		/// <summary>
		/// Loaded once in the constructor from the dat and not reloaded by ClearFileLists or
		/// RemoveSurplusFile.
		/// </summary>
		public List<FileInfo> ExpectedFiles;
		public List<FileInfo> MissingFiles;
		public List<FileInfo> SurplusFiles;
		public List<FileInfo> SurplusDuplicateFiles;
		public List<FileInfo> KnownFiles;
		public List<FileInfo> DuplicateMatchedFiles;
		public List<FileInfo> MatchingNameSurplusFiles;
		public List<FileInfo> MatchingNameMissingFiles;
		/// <summary>
		/// Null until the first GetDetailGridDataList call; each key is a file from the zip and its
		/// value is the expected dat file it was paired with.
		/// </summary>
		private Dictionary<FileInfo, FileInfo> MatchedFiles;
		/// <summary>
		/// Zip files that are paired with an expected file of a different name;
		/// AddSurplusFilesToDetailGrid skips entries with the same checksum and name.
		/// </summary>
		private List<FileInfo> SurplusFilesToIgnoreOnDetailGrid;

		/// <summary>
		/// The per-file lists start empty and stay empty until CompareInDetail runs; the score is
		/// cast to int, so a score of 99.9 becomes 99.
		/// </summary>
		public Match(string zipFullPath, MatchData chosenMatch, Dat dat, ZipCollection zipCollection, bool isDuplicate = false) {
			this.zipFullPath = zipFullPath;
			this.setName = chosenMatch.Name;
			this.countMatches = chosenMatch.Count;
			this.hitPercentage = (int)chosenMatch.Score;
			this.sizeOfMatches = chosenMatch.Size;
			this.weightedPoints = chosenMatch.Weight;
			this.recalculateScore = chosenMatch.RecalculateScore;
			this.dat = dat;
			this.zipCollection = zipCollection;
			this.isDuplicate = isDuplicate;
			this.MissingFiles = new List<FileInfo>();
			this.SurplusFiles = new List<FileInfo>();
			this.SurplusDuplicateFiles = new List<FileInfo>();
			this.KnownFiles = new List<FileInfo>();
			this.DuplicateMatchedFiles = new List<FileInfo>();
			this.MatchingNameSurplusFiles = new List<FileInfo>();
			this.MatchingNameMissingFiles = new List<FileInfo>();
			this.ExpectedFiles = dat.GetFiles(setName);
			this.allNamesMatch = false;
			this.onlyMissingFileIdDiz = false;
			this.allSurplusAndKnownAreOnIgnore = false;
		}

		/// <summary>
		/// Empties the seven lists that the comparison appends to, so a rerun of CompareInDetail
		/// does not add to the previous results.
		/// </summary>
		private void ClearFileLists() {
			this.MissingFiles.Clear();
			this.SurplusFiles.Clear();
			this.SurplusDuplicateFiles.Clear();
			this.KnownFiles.Clear();
			this.DuplicateMatchedFiles.Clear();
			this.MatchingNameSurplusFiles.Clear();
			this.MatchingNameMissingFiles.Clear();
		}

		/// <summary>
		/// Order matters: zipName must exist before names are compared, the hit rate decides
		/// whether missing files are searched, the CheckIf steps read the lists FindFiles fills,
		/// and SetStatus reads everything.
		/// </summary>
		public void CompareInDetail() {
			SplitFullPath();
			CompareSetName();
			CalculateHitrate();
			FindFiles();
			CheckIfAllNamesMatch();
			CheckIfOnlyMissingFileIdDiz();
			CheckIfAllSurplusAndKnownAreOnIgnore();
			SetStatus();
		}

		private void FindFiles() {
			// At 100 percent MissingFiles stays empty, so onlyMissingFileIdDiz cannot become true
			// on that path.
			if (this.hitPercentage < 100) {
				FindMissingFiles();
			}
			FindSurplusAndKnownFiles();
			FindSurplusDuplicateFiles();
			FindDuplicateMatchedFiles();
		}

		/// <summary>
		/// Percentages are truncated to int, so 2 matches out of 3 files gives 66; ScoreModeAll
		/// adds the count, size and weight percentages and divides the sum by
		/// GlobalVars.SCORE_MODE_COUNT, e.g. 75 + 50 + 100 = 225 divided by that constant.
		/// </summary>
		private void CalculateHitrate() {
			if (!recalculateScore)
				return;

			switch (Config.scoreMode) {
				case GlobalVars.ScoreMode.ScoreModeAll:
					// Each part is clamped at 0 with Math.Max before summing, so a negative ratio
					// cannot pull the average down.
					this.hitPercentage = (Math.Max(0, (int)((double)this.countMatches / dat.GetFileCount(setName) * 100)) +
						Math.Max(0, (int)((double)sizeOfMatches / dat.GetSetSize(setName) * 100)) + 
						Math.Max(0, (int)((double)weightedPoints / dat.GetSetWeight(setName) * 100))) / GlobalVars.SCORE_MODE_COUNT;
					break;
				case GlobalVars.ScoreMode.ScoreModeSize:
					this.hitPercentage = Math.Max(0, (int)((double)sizeOfMatches / dat.GetSetSize(setName) * 100));
					break;
				case GlobalVars.ScoreMode.ScoreModeWeight:
					this.hitPercentage = Math.Max(0, (int)((double)weightedPoints / dat.GetSetWeight(setName) * 100));
					break;
				case GlobalVars.ScoreMode.ScoreModeCount:
				// Any mode not listed falls back to the file count ratio.
				default:
					this.hitPercentage = Math.Max(0, (int)((double)this.countMatches / dat.GetFileCount(setName) * 100));
					break;
			}

			// Only in this mode is the result capped at 100; otherwise a ratio above 1 passes
			// through unchanged.
			if (Config.onlyCompareExecutableFiles) {
				this.hitPercentage = Math.Min(100, this.hitPercentage);
			}
		}

		/// <summary>
		/// In virtual mode only the last path segment of the set name is compared, e.g. a set
		/// "dir\\game.zip" matches a zip named "game.zip"; both branches compare case-sensitively.
		/// </summary>
		private void CompareSetName() {
			if (GlobalVars.CurrentCompareMode == GlobalVars.CompareMode.CompareModeVirtual) {
				this.namesMatch = zipName.Equals(System.IO.Path.GetFileName(setName));
			} else {
				this.namesMatch = zipName.Equals(setName);
			}
		}

		/// <summary>
		/// Takes everything after the last backslash; with no backslash LastIndexOf returns -1, so
		/// the index is 0 and the whole path becomes the name.
		/// </summary>
		private void SplitFullPath() {
			int index = zipFullPath.LastIndexOf("\\", StringComparison.OrdinalIgnoreCase) + 1;
			this.zipName = zipFullPath.Substring(index);
		}

		/// <summary>
		/// Each zip file whose checksum no dat set lists goes to SurplusFiles, and one whose sets
		/// exclude this set goes to KnownFiles; a file whose checksum belongs to this set is added
		/// to neither list.
		/// </summary>
		private void FindSurplusAndKnownFiles() {
			string[] allSets;
			foreach (FileInfo checkFile in zipCollection.GetFiles(zipFullPath)) {
				allSets = dat.GetSets(checkFile.Checksum);
				if (allSets == null || allSets.GetLength(0) == 0) {
					SurplusFiles.Add(checkFile);
				} else if (checkFile.Checksum.Equals("00000000")) { // this is a temporary fix to avoid false matches with Romvault extra file
					// For this checksum the file counts as surplus unless this set expects a file
					// with the same checksum and the same name, and it never lands in KnownFiles.
					bool foundExpectedEmptyFileWithSameName = false;
					foreach (FileInfo expectedFile in ExpectedFiles) {
						if (expectedFile.Checksum == checkFile.Checksum && expectedFile.Name == checkFile.Name) {
							foundExpectedEmptyFileWithSameName = true;
						}
					}
					if (!foundExpectedEmptyFileWithSameName) {
						SurplusFiles.Add(checkFile);
					}
				} else {
					// Array.IndexOf returns lower bound minus one when the set is absent, so this
					// test means the checksum is known only from other sets.
					if(Array.IndexOf(allSets, this.setName) < allSets.GetLowerBound(0)) {
						KnownFiles.Add(checkFile);
					}
				}
			}
		}

		/// <summary>
		/// Finds extra copies of a checksum beyond what the set expects. Example: the set expects
		/// checksum X once as a.exe and the zip holds a.exe, b.exe and c.exe with X; then
		/// actualMatches[X] = 1, the first pass counts a.exe, and the second pass lists b.exe and
		/// c.exe.
		/// </summary>
		private void FindSurplusDuplicateFiles() {
			var checksumExpectedCount = new Dictionary<string, int>();
			var checksumCheckCount = new Dictionary<string, int>();
			int currentCount = 0;
			foreach (FileInfo expectedFile in ExpectedFiles) {
				currentCount = 0;
				if (checksumExpectedCount.TryGetValue(expectedFile.Checksum, out currentCount)) {
					checksumExpectedCount[expectedFile.Checksum] = currentCount + 1;
				} else {
					checksumExpectedCount.Add(expectedFile.Checksum, 1);
				}
			}

			foreach (FileInfo checkFile in zipCollection.GetFiles(zipFullPath)) {
				currentCount = 0;
				if (checksumCheckCount.TryGetValue(checkFile.Checksum, out currentCount)) {
					checksumCheckCount[checkFile.Checksum] = currentCount + 1;
				} else {
					checksumCheckCount.Add(checkFile.Checksum, 1);
				}
			}

			// Only checksums present more than once in the zip can produce surplus duplicates.
			List<string> possibleMatches = checksumCheckCount.Where(kvp => kvp.Value > 1).Select(kvp => kvp.Key).ToList();
			Dictionary<string, int> actualMatches = new Dictionary<string, int>();
			foreach (string checksum in possibleMatches) {
				int expectedCount = 0;
				int checkCount = 0;

				// A checksum the set does not expect at all is skipped here, because it is already
				// handled as surplus or known.
				if (checksumExpectedCount.TryGetValue(checksum, out expectedCount)) {
					if (checksumCheckCount.TryGetValue(checksum, out checkCount)) {
						if (checkCount > expectedCount) {
							actualMatches.Add(checksum, expectedCount);
						}
					}
				}
			}

			// checksumCheckCount is reused as a counter of copies already accepted per checksum;
			// once it equals the expected count, later copies are listed.
			if (actualMatches.Count > 0) {
				checksumCheckCount.Clear();
				currentCount = 0;
				List<string> foundNames = new List<string>();
				// The first pass counts copies whose name matches an expected file, so correctly
				// named copies are accepted before wrongly named ones.
				foreach (FileInfo checkFile in zipCollection.GetFiles(zipFullPath)) {
					currentCount = 0;
					int checkCount = 0;
					if (actualMatches.TryGetValue(checkFile.Checksum, out currentCount)) {
						if (currentCount > 0) { // Is dupe
							var expectedFiles = dat.GetFiles(setName, checkFile.Checksum);
							foreach (FileInfo expectedFile in expectedFiles) {
								if (expectedFile.Name == checkFile.Name) { // If there is an expected file with this CRC32 and with this filename
									if (checksumCheckCount.TryGetValue(checkFile.Checksum, out checkCount)) {
										if (checkCount == currentCount) {
											// foundNames keeps one file per name from being listed
											// twice when several expected files share the
											// checksum.
											if (!foundNames.Contains(checkFile.Name)) {
												SurplusDuplicateFiles.Add(checkFile);
												foundNames.Add(checkFile.Name);
											}
										} else {
											checksumCheckCount[checkFile.Checksum] = checkCount + 1;
										}
									} else {
										checksumCheckCount.Add(checkFile.Checksum, 1);
									}
								}
							}
						}
					}
				}

				// The second pass handles copies whose names differ from the expected file; they
				// are counted the same way, and any copy beyond the expected count is listed.
				foreach (FileInfo checkFile in zipCollection.GetFiles(zipFullPath)) {
					currentCount = 0;
					int checkCount = 0;
					if (actualMatches.TryGetValue(checkFile.Checksum, out currentCount)) {
						if (currentCount > 0) { // Is dupe
							var expectedFiles = dat.GetFiles(setName, checkFile.Checksum);
							foreach (FileInfo expectedFile in expectedFiles) {
								if (expectedFile.Name != checkFile.Name) { // Find a dupe file which is apparently missing and ignore it
									if (checksumCheckCount.TryGetValue(checkFile.Checksum, out checkCount)) {
										if (checkCount == currentCount) {
											if (!foundNames.Contains(checkFile.Name)) {
												SurplusDuplicateFiles.Add(checkFile);
												foundNames.Add(checkFile.Name);
											}
										} else {
											checksumCheckCount[checkFile.Checksum] = checkCount + 1;
										}
									} else {
										checksumCheckCount.Add(checkFile.Checksum, 1);
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Matching is by checksum only: an expected file is missing when no zip holds its checksum
		/// or none of the zips that do is this zip, regardless of file names.
		/// </summary>
		private void FindMissingFiles() {
			string[] allZips;
			foreach (FileInfo expectedFile in ExpectedFiles) {
				allZips = zipCollection.GetZips(expectedFile.Checksum);
				if (allZips == null || allZips.GetLength(0) == 0) {
					MissingFiles.Add(expectedFile);
				} else {
					if (Array.IndexOf(allZips, zipFullPath) < allZips.GetLowerBound(0)) {
						MissingFiles.Add(expectedFile);
					}
				}
			}
		}

		/// <summary>
		/// Reports expected files whose checksum this set needs more times than this zip holds it.
		/// Example: the set lists X for a.dat and b.dat (needed 2) and the zip holds X once as
		/// a.dat (weCanMake 1), so b.dat is added.
		/// </summary>
		private void FindDuplicateMatchedFiles() {
			var checksumCheck = new HashSet<string>();
			string[] allSetsWithThisFile;
			var handled = new HashSet<string>();

			foreach (FileInfo expectedFile in ExpectedFiles) {
				if (expectedFile.Checksum.Equals("00000000"))
					continue;

				if (handled.Contains(expectedFile.Checksum))
					continue;

				allSetsWithThisFile = dat.GetSets(expectedFile.Checksum);

				if (allSetsWithThisFile == null || allSetsWithThisFile.Length == 0)
					continue;

				// IndexOf equal to LastIndexOf means the set appears at most once for this
				// checksum (both are -1 when it is absent), so no duplicate can be needed.
				if (Array.IndexOf(allSetsWithThisFile, setName) == Array.LastIndexOf(allSetsWithThisFile, setName))
					continue;

				checksumCheck.Add(expectedFile.Checksum);
			}

			int weCanMake = 0;
			int needed = 0;
			List<FileInfo> zipFiles = new List<FileInfo>();
			bool found = false;
			var potentialDuplicates = new List<FileInfo>();
			string[] allZipsWithThisFile;

			foreach (string checkThis in checksumCheck) {
				potentialDuplicates.Clear();
				weCanMake = 0;
				needed = 0;
				allZipsWithThisFile = zipCollection.GetZips(checkThis);
				allSetsWithThisFile = dat.GetSets(checkThis);

				if (allZipsWithThisFile == null || allZipsWithThisFile.Length == 0)
					continue;

				// GetZips may list this zip once per occurrence, so counting equal paths gives the
				// number of copies available.
				foreach (string s in allZipsWithThisFile) {
					if (s.Equals(zipFullPath))
						weCanMake++;
				}

				foreach (string s in allSetsWithThisFile) {
					if (s.Equals(setName))
						needed++;
				}

				// When the zip holds at least as many copies as the set lists, nothing is reported
				// for this checksum.
				if (needed <= weCanMake)
					continue;

				zipFiles = zipCollection.GetFiles(zipFullPath);
				foreach (FileInfo expectedFile in ExpectedFiles) {
					if (expectedFile.Checksum.Equals(checkThis)) {
						found = false;
						foreach (FileInfo zipFile in zipFiles) {
							// An expected file counts as present only when a zip file has both its
							// checksum and its name; the others become potential duplicates.
							if (zipFile.Checksum.Equals(checkThis) && zipFile.Name.Equals(expectedFile.Name)) {
								found = true;
								break;
							}
						}
						if (!found) {
							potentialDuplicates.Add(expectedFile);
						}
					}
				}

				if (potentialDuplicates.Count > 0) {
					DuplicateMatchedFiles.AddRange(potentialDuplicates);
				}
			}
		}

		/// <summary>
		/// Compares the name sets of the zip and the dat; SortedSet drops repeated names, so two
		/// entries with one name count once, and equal counts plus equal elements in sorted order
		/// mean the names are identical.
		/// </summary>
		private void CheckIfAllNamesMatch() {
			// Below 100 the flag keeps its earlier value, which is false after construction.
			if (hitPercentage != 100) {
				return;
			}

			bool any = false;
			SortedSet<string> ZipFileNames = new SortedSet<string>();
			SortedSet<string> DatFileNames = new SortedSet<string>();

			foreach(FileInfo file in zipCollection.GetFiles(zipFullPath)) {
				ZipFileNames.Add(file.Name);
			}

			foreach(FileInfo file in ExpectedFiles) {
				DatFileNames.Add(file.Name);
			}

			if(ZipFileNames.Count != DatFileNames.Count) {
				any = true;
			}

			if(!any) {
				for(int i = 0; i < ZipFileNames.Count; i++) {
					if(ZipFileNames.ElementAt(i) != DatFileNames.ElementAt(i)) {
						any = true;
						break;
					}
				}
			}

			if(any) {
				this.allNamesMatch = false;
			}else {
				this.allNamesMatch = true;
			}
		}

		/// <summary>
		/// True only when exactly one file is missing and its name equals GlobalVars.FILE_ID_DIZ
		/// ignoring case.
		/// </summary>
		private void CheckIfOnlyMissingFileIdDiz() {
			if (MissingFiles.Count != 1) {
				return;
			}

			if(MissingFiles.ElementAt(0).Name.Equals(GlobalVars.FILE_ID_DIZ, StringComparison.OrdinalIgnoreCase)) {
				this.onlyMissingFileIdDiz = true;
			}
		}

		/// <summary>
		/// True at once when there are no surplus or known files; otherwise only when the ignore
		/// list is enabled and not empty and every such file other than FILE_ID_DIZ is accepted by
		/// IgnoreList.IgnoreFile.
		/// </summary>
		private void CheckIfAllSurplusAndKnownAreOnIgnore() {
			if (SurplusFiles.Count == 0 && KnownFiles.Count == 0) {
				this.allSurplusAndKnownAreOnIgnore = true;
				return;
			} else if (!Config.useIgnoreList || IgnoreList.IsEmpty()) {
				return;
			}
			
			List<FileInfo> AllToCheck = new List<FileInfo>();
			AllToCheck.AddRange(SurplusFiles);
			AllToCheck.AddRange(KnownFiles);

			foreach (FileInfo file in AllToCheck) {
				if (file.Name.Equals(GlobalVars.FILE_ID_DIZ, StringComparison.OrdinalIgnoreCase))
					continue;
				// The first file the ignore list does not cover leaves the flag false.
				if (!IgnoreList.IgnoreFile(file))
					return;
			}

			this.allSurplusAndKnownAreOnIgnore = true;
		}

		/// <summary>
		/// Example: hit 100, no surplus or known files, zip name equal to the set name and all file
		/// names equal gives Perfect; the same with one known file falls to the else branch and,
		/// with nothing missing, ends as Partial.
		/// </summary>
		private void SetStatus() {
			if (hitPercentage == 100 && SurplusFiles.Count == 0 && KnownFiles.Count == 0) { // Might be OK
				this.status = (namesMatch && allNamesMatch) ? MatchStatus.Perfect : MatchStatus.WrongName;
				if (GlobalVars.CurrentCompareMode == GlobalVars.CompareMode.CompareModeVirtual) {
					// In virtual mode a duplicate whose file names all match becomes Duplicate
					// even when the zip name differs from the set name.
					if (isDuplicate && allNamesMatch) {
						this.status = MatchStatus.Duplicate;
					}
				} else { // Real mode
					// With only executables compared in real mode, PerfectExesOnly is always set
					// when non-executables are ignored, and otherwise only when the match count
					// differs from the number of expected files.
					if (Config.onlyCompareExecutableFiles) {
						if (Config.ignoreNonExecutableFiles) {
							this.status = MatchStatus.PerfectExesOnly;
						} else {
							if (countMatches != ExpectedFiles.Count) // Simple fix for the "same" dat with "duplicate" games which were removed
								this.status = MatchStatus.PerfectExesOnly;
						}
					}
				}
			} else {
				// Reached when the hit is below 100 or surplus or known files exist; a lone
				// missing FILE_ID_DIZ together with fully ignored extras still counts as a match.
				if (onlyMissingFileIdDiz && allSurplusAndKnownAreOnIgnore) {
					this.status = MatchStatus.IrrelevantDiff; // Missing only FILE_ID.DIZ and only surplus on ignore list on make this "matching" also
				} else {
					if (SurplusFiles.Count == 0 && KnownFiles.Count == 0) {
						this.status = MatchStatus.NoSurplus; // Near MATCH -> Done
					} else {
						this.status = MatchStatus.Partial;
					}
				}
			}
		}

		/// <summary>
		/// Row order follows the calls. The merge step must run before the surplus and missing
		/// steps, because they skip files it records in the MatchingName lists.
		/// </summary>
		public List<DetailGridData> GetDetailGridDataList() {
			// The map and the surplus-ignore list are built only on the first call and reused
			// afterwards.
			if (MatchedFiles == null) {
				this.SurplusFilesToIgnoreOnDetailGrid = new List<FileInfo>();
				FindMatchedFiles();
			}
			var DetailGridDataList = new List<DetailGridData>();
			AddMatchedFilesToDetailGrid(DetailGridDataList);
			AddKnownFilesToDetailGrid(DetailGridDataList);
			AddMergedMatchingNameFilesToDetailGrid(DetailGridDataList);
			AddSurplusFilesToDetailGrid(DetailGridDataList);
			AddMissingFilesToDetailGrid(DetailGridDataList);
			AddDupeMatchedFilesToDetailGrid(DetailGridDataList);
			AddSurplusDuplicateFilesToDetailGrid(DetailGridDataList);
			// Ignored files are shown only when executables alone are compared but non-executables
			// are not ignored.
			if (Config.onlyCompareExecutableFiles && !Config.ignoreNonExecutableFiles) {
				AddIgnoredFilesToDetailGrid(DetailGridDataList);
			}
			return DetailGridDataList;
		}

		/// <summary>
		/// Because each key is the zip's file and each value the dat's file, DatFilename and
		/// DatDate come from the dat entry and Filename and Date from the zip; olderDate is true
		/// when the zip file's calendar day is earlier than the dat's.
		/// </summary>
		private void AddMatchedFilesToDetailGrid(List<DetailGridData> DetailGridDataList) {
			FileInfo expected;
			FileInfo have;

			string statusText = FileMatchStatusUnknown;
			Brush statusColor;
			foreach (KeyValuePair<FileInfo, FileInfo> matchedFile in MatchedFiles) {
				expected = matchedFile.Key;
				have = matchedFile.Value;

				bool namesMatch = expected.Name.Equals(have.Name);
				bool olderDate = have.Date.Date > expected.Date.Date;


				statusColor = GlobalVars.COLOR_FILE_PERFECT;
				if (!namesMatch) {
					statusColor = GlobalVars.COLOR_FILE_WRONGNAME;
				}
				// The older-date colour and text override the name-difference ones when both
				// apply.
				if (olderDate) {
					statusColor = GlobalVars.COLOR_FILE_OLDERDATE;
				}

				statusText = namesMatch ? FileMatchStatusHave : FileMatchStatusNameDiff;
				statusText = olderDate ? FileMatchStatusOlder : statusText;
				DetailGridDataList.Add(new DetailGridData() {
					DatFilename = have.Name,
					Checksum = have.Checksum,
					DatDate = have.Date,
					Date = expected.Date,
					Size = have.Size,
					Status = statusText,
					IsCorrectName = namesMatch,
					Filename = expected.Name,
					Filetype = Util.GetFileExtension(expected.Name),
					DetailColorDisplay = (Config.colorResults) ? statusColor : GlobalVars.COLOR_DEFAULT,
					DetailColorStatus = statusColor
				});
			}
		}

		/// <summary>
		/// Each row lists the other sets holding the checksum, one per line, with "..." appended
		/// once ten have been added; the current set is left out and Trim drops the trailing line
		/// break.
		/// </summary>
		private void AddKnownFilesToDetailGrid(List<DetailGridData> DetailGridDataList) {
			Brush statusColor = (Config.colorResults) ? GlobalVars.COLOR_FILE_KNOWN : GlobalVars.COLOR_DEFAULT;
			foreach (FileInfo item in KnownFiles) {
				string[] allSets = dat.GetSets(item.Checksum);
				string otherSets = "";
				int cnt = 0;
				foreach (string key in allSets) {
					if (!key.Equals(setName)) {
						otherSets += key + "\r\n";
						cnt++;
					}
					if (cnt == 10) {
						otherSets += "...";
						break;
					}
				}
				otherSets = otherSets.Trim();

				DetailGridDataList.Add(new DetailGridData() {
					DatFilename = "Matched in other sets",
					Checksum = item.Checksum,
					DatDate = item.Date,
					Date = item.Date,
					Size = item.Size,
					Status = FileMatchStatusRecognized,
					IsCorrectName = false,
					Filename = item.Name,
					OtherSets = otherSets,
					Filetype = Util.GetFileExtension(item.Name),
					DetailColorDisplay = statusColor,
					DetailColorStatus = GlobalVars.COLOR_FILE_KNOWN
				});
			}
		}

		/// <summary>
		/// Pairs surplus and missing files that have exactly the same name into one row showing
		/// both checksums; each pair is recorded so later steps skip those files, and one name
		/// matching several entries yields a row per pair.
		/// </summary>
		private void AddMergedMatchingNameFilesToDetailGrid(List<DetailGridData> DetailGridDataList) {
			if (!Config.mergeMatchingFileNames)
				return;

			if (SurplusFiles.Count == 0 || MissingFiles.Count == 0)
				return;

			Brush statusColor = (Config.colorResults) ? GlobalVars.COLOR_FILE_MATCHBYNAME : GlobalVars.COLOR_DEFAULT;
			foreach (FileInfo surplusFile in SurplusFiles) {
				foreach (FileInfo missingFile in MissingFiles) {
					if (string.Equals(surplusFile.Name, missingFile.Name)) {
						MatchingNameSurplusFiles.Add(surplusFile);
						MatchingNameMissingFiles.Add(missingFile);
						DetailGridDataList.Add(new DetailGridData() {
							DatFilename = missingFile.Name,
							Checksum = surplusFile.Checksum + " (Expected: " + missingFile.Checksum + ")",
							DatDate = missingFile.Date,
							Date = surplusFile.Date,
							Size = surplusFile.Size,
							Status = FileMatchStatusHaveByName,
							IsCorrectName = true,
							Filename = surplusFile.Name,
							Filetype = Util.GetFileExtension(surplusFile.Name),
							DetailColorDisplay = statusColor,
							DetailColorStatus = GlobalVars.COLOR_FILE_MATCHBYNAME
						});
					}
				}
			}
		}

		/// <summary>
		/// Skips files already shown as merged pairs and files whose checksum and name equal an
		/// entry hidden by FindMatchedFiles.
		/// </summary>
		private void AddSurplusFilesToDetailGrid(List<DetailGridData> DetailGridDataList) {
			Brush statusColor = (Config.colorResults) ? GlobalVars.COLOR_FILE_SURPLUS : GlobalVars.COLOR_DEFAULT;
			foreach (FileInfo surplusFile in SurplusFiles) {
				if (Config.mergeMatchingFileNames && MatchingNameSurplusFiles.Contains(surplusFile)) // Avoid duplicate display
					continue;
				bool skip = false;
				foreach (FileInfo ignoreFile in SurplusFilesToIgnoreOnDetailGrid) {
					if (ignoreFile.Checksum == surplusFile.Checksum && ignoreFile.Name == surplusFile.Name) {
						skip = true;
					}
				}
				if (skip)
					continue;
				DetailGridDataList.Add(new DetailGridData() {
					DatFilename = "Unknown File",
					Checksum = surplusFile.Checksum,
					DatDate = surplusFile.Date,
					Date = surplusFile.Date,
					Size = surplusFile.Size,
					Status = FileMatchStatusSurplus,
					IsCorrectName = false,
					Filename = surplusFile.Name,
					Filetype = Util.GetFileExtension(surplusFile.Name),
					DetailColorDisplay = statusColor,
					DetailColorStatus = GlobalVars.COLOR_FILE_SURPLUS
				});
			}
		}

		/// <summary>
		/// Shows the extra copies found by FindSurplusDuplicateFiles, again skipping files that
		/// were merged by name.
		/// </summary>
		private void AddSurplusDuplicateFilesToDetailGrid(List<DetailGridData> DetailGridDataList) {
			Brush statusColor = (Config.colorResults) ? GlobalVars.COLOR_FILE_SURPLUSDUPE : GlobalVars.COLOR_DEFAULT;
			foreach (FileInfo surplusFile in SurplusDuplicateFiles) {
				if (Config.mergeMatchingFileNames && MatchingNameSurplusFiles.Contains(surplusFile)) // Avoid duplicate display
					continue;
				DetailGridDataList.Add(new DetailGridData() {
					DatFilename = "Surplus file (duplicate of another matched file within this zip)",
					Checksum = surplusFile.Checksum,
					DatDate = surplusFile.Date,
					Date = surplusFile.Date,
					Size = surplusFile.Size,
					Status = FileMatchStatusSurplusDupe,
					IsCorrectName = false,
					Filename = surplusFile.Name,
					Filetype = Util.GetFileExtension(surplusFile.Name),
					DetailColorDisplay = statusColor,
					DetailColorStatus = GlobalVars.COLOR_FILE_SURPLUSDUPE
				});
			}
		}

		/// <summary>
		/// When only executables are compared, a missing file is labelled as not compared instead
		/// of missing.
		/// </summary>
		private void AddMissingFilesToDetailGrid(List<DetailGridData> DetailGridDataList) {
			Brush statusColor = (Config.colorResults) ? GlobalVars.COLOR_FILE_MISSING : GlobalVars.COLOR_DEFAULT;
			foreach (FileInfo missingFile in MissingFiles) {
				if (Config.mergeMatchingFileNames && MatchingNameMissingFiles.Contains(missingFile)) // Avoid duplicate display
					continue;
				DetailGridDataList.Add(new DetailGridData() {
					DatFilename = missingFile.Name,
					Checksum = missingFile.Checksum,
					DatDate = missingFile.Date,
					Date = missingFile.Date,
					Size = missingFile.Size,
					Status = Config.onlyCompareExecutableFiles ? FileMatchStatusNotCompared : FileMatchStatusMissing,
					IsCorrectName = false,
					Filename = Config.onlyCompareExecutableFiles ? "Expected file (ignored, not an executable)" : "Missing File",
					Filetype = Util.GetFileExtension(missingFile.Name),
					DetailColorDisplay = statusColor,
					DetailColorStatus = GlobalVars.COLOR_FILE_MISSING
				});
			}
		}

		/// <summary>
		/// Shows expected files that FindDuplicateMatchedFiles found short of copies in this zip.
		/// </summary>
		private void AddDupeMatchedFilesToDetailGrid(List<DetailGridData> DetailGridDataList) {
			Brush statusColor = (Config.colorResults) ? GlobalVars.COLOR_FILE_DUPEMATCHED : GlobalVars.COLOR_DEFAULT;
			foreach (FileInfo dupeFile in DuplicateMatchedFiles) {
				DetailGridDataList.Add(new DetailGridData() {
					DatFilename = dupeFile.Name,
					Checksum = dupeFile.Checksum,
					DatDate = dupeFile.Date,
					Date = dupeFile.Date,
					Size = dupeFile.Size,
					Status = FileMatchStatusDupeMatch,
					IsCorrectName = false,
					Filename = "Missing File (Matching Dupe Found)",
					Filetype = Util.GetFileExtension(dupeFile.Name),
					DetailColorDisplay = statusColor,
					DetailColorStatus = GlobalVars.COLOR_FILE_DUPEMATCHED
				});
			}
		}

		/// <summary>
		/// Rows come from the zip collection's ignored files, not from any list this class fills.
		/// </summary>
		private void AddIgnoredFilesToDetailGrid(List<DetailGridData> DetailGridDataList) {
			Brush statusColor = (Config.colorResults) ? GlobalVars.COLOR_FILE_IGNORED : GlobalVars.COLOR_DEFAULT;
			foreach (FileInfo ignoredFile in zipCollection.GetIgnoredFiles(zipFullPath)) {
				DetailGridDataList.Add(new DetailGridData() {
					DatFilename = ignoredFile.Name,
					Checksum = ignoredFile.Checksum,
					DatDate = ignoredFile.Date,
					Date = ignoredFile.Date,
					Size = ignoredFile.Size,
					Status = FileMatchStatusIgnored,
					IsCorrectName = false,
					Filename = "Ignored file (not an executable)",
					Filetype = Util.GetFileExtension(ignoredFile.Name),
					DetailColorDisplay = statusColor,
					DetailColorStatus = GlobalVars.COLOR_FILE_IGNORED
				});
			}
		}

		/**
		 * <summary>Finds the matching files for this match.</summary>
		 */
		private bool FindMatchedFiles() {
			// For each zip file not listed as a surplus duplicate, collects expected files with
			// its checksum and stops at one with the same name. Example: expected a.bin and b.bin
			// share checksum X and the zip holds c.bin with X, so c.bin maps to a.bin and is
			// hidden from the surplus rows. Zip files with no checksum in the set get no entry.
			this.MatchedFiles = new Dictionary<FileInfo, FileInfo>();
			// The return value is false only here, and GetDetailGridDataList does not read it.
			if (ExpectedFiles.Count == 0) {
				return false; // No files expected, can't compare
			}
			var sameNames = new List<FileInfo>();
			bool hasExpectedFile = false;
			foreach (FileInfo zipFile in zipCollection.GetFiles(zipFullPath)) {
				if (SurplusDuplicateFiles.Contains(zipFile)) {
					// skip
				} else {
					sameNames.Clear();
					foreach (FileInfo datFile in ExpectedFiles) {
						if (datFile.Checksum.Equals(zipFile.Checksum)) {
							sameNames.Add(datFile);
							if (datFile.Name.Equals(zipFile.Name)) { // For files with the same checksum, prefer an exact name match
								break;
							}
						}
					}
					if (sameNames.Count == 1) {
						// Just 1 match, add it and we're done
						MatchedFiles.Add(zipFile, sameNames[0]);
						if (!sameNames[0].Name.Equals(zipFile.Name)) {
							SurplusFilesToIgnoreOnDetailGrid.Add(zipFile); // But if the name doesn't match, it's not supposed to be here anyway so ignore it
						}
					}
					// Several candidates remain only when the same-name file was not first in
					// ExpectedFiles or no file of that name exists, so the name is searched again
					// before falling back to the first candidate.
					if (sameNames.Count > 1) {
						// we found multiple with the same CRC, find the one with the same name
						hasExpectedFile = false;
						foreach (FileInfo datFile in sameNames) {
							if (datFile.Name.Equals(zipFile.Name)) {
								MatchedFiles.Add(zipFile, datFile);
								hasExpectedFile = true;
								break;
							}
						}
						if (!hasExpectedFile) { // If there's no expected file with this name
							MatchedFiles.Add(zipFile, sameNames[0]);
							SurplusFilesToIgnoreOnDetailGrid.Add(zipFile); // But if the name doesn't match, it's not supposed to be here anyway so ignore it
						}
					}
				}
			}
			return true;
		}


		/// <summary>
		/// A file whose checksum any expected file uses is left in place. Otherwise it is removed
		/// from the zip collection and the comparison is rebuilt from cleared lists, while the
		/// cached MatchedFiles map is kept as it is.
		/// </summary>
		internal void RemoveSurplusFile(FileInfo file) {
			foreach (FileInfo expectedFile in ExpectedFiles) {
				if (expectedFile.Checksum == file.Checksum) {
					return;
				}
			}
			this.zipCollection.RemoveFile(zipFullPath, file);
			this.ClearFileLists();
			this.CompareInDetail();
		}
	}
}
