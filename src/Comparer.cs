/*
 * Matches each scanned zip container against the sets of a dat by checksum and stores the chosen
 * set, or a fallback, in a CompareResult. Compare gets a zip map whose contents depend on the
 * selected algorithm. For each zip, CalculatePoints tallies hits per set, the score-mode helpers
 * turn those tallies into percentage rates and a points leader, and GetMaxScore finds the rate
 * leader. FindBestMatch then picks between the two leaders, IsMatch applies the configured
 * thresholds, and AddMatch builds and stores a detailed Match. Score mode, compare mode and
 * thresholds come from the shared Config and GlobalVars statics, which is why the constructors
 * reset that global state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace DatScan
{
    class Comparer
    {
        /// <summary>
        /// Selects how PrepareCompareAndGetZips builds the zip map: Initial uses the collection as
        /// it is, Update renames dirty zips and starts a fresh result, and CleanDirty recompares
        /// only the renamed dirty zips while keeping the other results.
        /// </summary>
        public enum CompareAlgorithm
        {
            Initial,
            Update,
            CleanDirty
        }

        /// <summary>
        /// Collects matches and unmatched zips across Compare calls. The Update preparation
        /// replaces it with a new instance, so a reference taken before an Update run does not see
        /// that run's results.
        /// </summary>
        public CompareResult result;
        CompareAlgorithm algorithm;
        Dat dat;
        ZipCollection zipCollection;
        BackgroundWorker bgWorker;
        /// <summary>
        /// Progress counters: the total is set from the prepared map's size and the compared count
        /// rises once per zip; UpdateProgressBar divides the second by the first.
        /// </summary>
        private int countTotalToCompare;
        private int countAlreadyCompared;

        public Comparer(Dat dat, ZipCollection zipCollection, BackgroundWorker bgWorker)
        {
            // Sets the global mode that Compare and IsMatch read, so the most recently constructed
            // Comparer decides the mode for every comparer; the global status filter is cleared
            // along with it.
            GlobalVars.CurrentCompareMode = GlobalVars.CompareMode.CompareModeDat;
            GlobalVars.FilteredStatuses.Clear();
            this.dat = dat;
            this.zipCollection = zipCollection;
            this.bgWorker = bgWorker;
            InitFields();
        }

        public Comparer(ZipCollection zipCollection, BackgroundWorker bgWorker)
        {
            // Virtual mode starts from an empty Dat. During Compare, each zip that fails IsMatch
            // is added to this dat and recorded as a match of its own name.
            GlobalVars.CurrentCompareMode = GlobalVars.CompareMode.CompareModeVirtual;
            GlobalVars.FilteredStatuses.Clear();
            dat = new Dat();
            this.zipCollection = zipCollection;
            this.bgWorker = bgWorker;
            InitFields();
        }

        // Functions needed by more than one constructor
        private void InitFields()
        {
            // Starts with an empty result and the Initial algorithm; SetAlgorithm has to be called
            // before Compare to use another preparation.
            result = new CompareResult();
            algorithm = CompareAlgorithm.Initial;
        }

        // Methods that execute the main comparer task
        public void SetAlgorithm(CompareAlgorithm newAlgorithm)
        {
            // Takes effect on the next Compare call, which reads it in PrepareCompareAndGetZips
            // and again at the end of each zip to decide whether to report progress.
            algorithm = newAlgorithm;
        }

        // Main comparer loop: for each zip, it gets the number of pointsForDatMode, the highest score
        // and tries to find the best match.
        public bool Compare()
        {
            // Create data structures to count the hits in the dat file for each game in the set
            Dictionary<string, int> hitCounts = new Dictionary<string, int>(); // The number of files counted for each game/set
            // Each tally is keyed by set name and only gets keys for sets that had at least one
            // hit; the size and weight tallies are filled only in score modes that use them.
            Dictionary<string, int> hitSizes = new Dictionary<string, int>(); // The total file size obtained for each game/set
            Dictionary<string, int> hitWeights = new Dictionary<string, int>(); // The total weight (extension based weight) obtained for each game/set
            Dictionary<string, int> hitTotalPoints = new Dictionary<string, int>(); // The total points (all of the above points summed) for each game/set
            Dictionary<string, double> scores = new Dictionary<string, double>(); // Predicted chance for the zip container to be a match for the certain game/set
            // maxPointsMatch holds the set with the most raw points, maxRateMatch the set with the
            // highest percentage rate, and chosenMatch the final pick; all three are reset and
            // refilled for each zip.
            MatchData maxPointsMatch = new MatchData();
            MatchData maxRateMatch = new MatchData();
            MatchData chosenMatch = new MatchData();
            maxPointsMatch.Name = "";
            maxRateMatch.Name = "";
            chosenMatch.Name = "";

            // alreadyMatchedCrcs makes each checksum count only once within a zip; a repeat sets
            // containsDuplicateCrcs, which later makes AdjustPointsForDuplicateChecksums add the
            // repeats back.
            bool containsDuplicateCrcs = false;
            List<String> alreadyMatchedCrcs = new List<String>();

            // The preparation must run before the counters are set, because it decides which zips
            // are compared and how many; in Update mode it also replaces result.
            Dictionary<string, List<FileInfo>> zipFilesMapToCompare = PrepareCompareAndGetZips();
            countAlreadyCompared = 0;
            countTotalToCompare = zipFilesMapToCompare.Count;
            foreach (KeyValuePair<string, List<FileInfo>> zip in zipFilesMapToCompare)
            {
                containsDuplicateCrcs = false;
                foreach (FileInfo file in zip.Value)
                {
                    CalculatePoints(file, ref containsDuplicateCrcs, hitCounts, hitSizes, hitWeights, alreadyMatchedCrcs);
                }
                // Cleared per zip so that a checksum seen in one zip is not flagged as a duplicate
                // in the next.
                alreadyMatchedCrcs.Clear();
                if (Config.scoreMode == GlobalVars.ScoreMode.ScoreModeAll)
                {
                    // Must run before scoring: in ScoreModeAll the scorer iterates hitTotalPoints,
                    // so without it no set would get a rate.
                    CalculateTotalPoints(hitCounts, hitSizes, hitWeights, hitTotalPoints);
                }

                CalculateScoresAndGetMaxPointsSet(ref maxPointsMatch, scores, hitCounts, hitSizes, hitWeights, hitTotalPoints);
                // Total points are no longer needed once the points leader is known; the other
                // tallies stay until FindBestMatch has read them.
                hitTotalPoints.Clear();
                GetMaxScore(ref maxRateMatch, scores);
                FindBestMatch(ref chosenMatch, maxPointsMatch, maxRateMatch, hitCounts, hitSizes, hitWeights, scores,
                                zip.Key);

                // Give a match
                if (IsMatch(chosenMatch))
                {
                    AddMatch(chosenMatch, zip, containsDuplicateCrcs, false,
                        GlobalVars.CurrentCompareMode == GlobalVars.CompareMode.CompareModeVirtual);
                }
                else if (GlobalVars.CurrentCompareMode == GlobalVars.CompareMode.CompareModeVirtual) // We should add the zip as duplicate
                {
                    // Fallback in virtual mode: the zip is added to the dat and matched against
                    // itself with a fixed score of 100, built from its own file count and,
                    // depending on the score mode, its summed sizes and extension weights.
                    dat.AddZip(zip);
                    ResetMatchData(ref chosenMatch);
                    // The name is the zip path with the scan root removed, e.g. scan path /scan
                    // and zip /scan/x/y.zip give /x/y.zip.
                    chosenMatch.Name = zip.Key.Replace(Config.scanPath, "");
                    chosenMatch.Score = 100;
                    chosenMatch.Count = zip.Value.Count;
                    if (Config.scoreMode == GlobalVars.ScoreMode.ScoreModeSize || Config.scoreMode == GlobalVars.ScoreMode.ScoreModeAll)
                    {
                        foreach (var file in zip.Value)
                        {
                            chosenMatch.Size += file.Size;
                        }
                    }
                    if (Config.scoreMode == GlobalVars.ScoreMode.ScoreModeWeight || Config.scoreMode == GlobalVars.ScoreMode.ScoreModeAll)
                    {
                        foreach (FileInfo file in zip.Value)
                        {
                            chosenMatch.Weight += Util.GetFileWeight(file.Name);
                        }
                    }
                    // isDatAddition is true, so FixWeirdCases is skipped for this self-match, and
                    // isDuplicate is false.
                    AddMatch(chosenMatch, zip, containsDuplicateCrcs, true, false);
                }
                else
                {
                    result.AddUnmatchedZip(zip);
                }
                // Clearing all per-zip tallies here keeps points and rates from one zip out of the
                // next zip's scoring.
                hitCounts.Clear();
                hitSizes.Clear();
                hitWeights.Clear();
                scores.Clear();

                countAlreadyCompared++;
                // CleanDirty runs report no progress to the background worker.
                if (algorithm != CompareAlgorithm.CleanDirty)
                {
                    UpdateProgressBar();
                }
            }
            return true;
        }

        // Total_Points_For_Set = Count_For_Set + Size_For_Set/1024 + Weight_For_Set
        // We count the number of files we find in each set, along with the total
        // size of hits and a weighted number calculated considering file extensions
        private static void CalculateTotalPoints(Dictionary<string, int> hitCounts, Dictionary<string, int> hitSizes,
            Dictionary<string, int> hitWeights, Dictionary<string, int> hitTotalPoints)
        {
            // CalculateTotalPoints reads hitSizes and hitWeights for every key in hitCounts; only
            // ScoreModeAll makes CalculatePoints fill all three for the same sets, so the method
            // does nothing in other modes.
            if (Config.scoreMode != GlobalVars.ScoreMode.ScoreModeAll) return;
            foreach (string set in hitCounts.Keys)
            {
                int value = hitCounts[set];
                // Size is counted in whole KiB with integer division, e.g. 3 hits, 5120 bytes and
                // weight 2 give 3 + 5 + 2 = 10 points, and 1023 bytes add nothing.
                value += (hitSizes[set] / 1024);
                value += hitWeights[set];
                hitTotalPoints[set] = value;
            }
        }

        private void CalculatePoints(FileInfo file, ref bool containsDuplicateCrcs, Dictionary<string, int> hitCounts, Dictionary<string, int> hitSizes,
            Dictionary<string, int> hitWeights, List<string> alreadyMatchedCrcs)
        {
            // Adds this file's hit to every set that contains its checksum, adding to the count,
            // size and weight tallies as the score mode requires.
            string crc32digest = file.Checksum;

            // Files with this checksum string are never scored here; FixWeirdCases later credits
            // them to the chosen set by file name instead.
            if (crc32digest.Equals("00000000")) return;

            // A checksum already seen in this zip is not counted again for any set; only the
            // duplicate flag is raised.
            if (alreadyMatchedCrcs.Contains(crc32digest))
            {
                containsDuplicateCrcs = true;
                return;
            }
            else
            {
                alreadyMatchedCrcs.Add(crc32digest);
            }

            string[] sets = dat.GetSets(crc32digest);
            // A checksum found in no set adds no points.
            if (sets == null) return;
            // Removing repeated set names makes one file add at most one hit per set, even if the
            // dat returns a set name more than once.
            HashSet<string> uniqueSets = new HashSet<string>(sets);
            foreach (string set in uniqueSets)
            {
                int curPoint;
                if (Config.scoreMode == GlobalVars.ScoreMode.ScoreModeSize || Config.scoreMode == GlobalVars.ScoreMode.ScoreModeAll)
                {
                    // Size and weight come from the dat's entry for that set, not from the file on
                    // disk, so a hit adds what the set expects.
                    int fileSize = dat.GetFileSize(set, crc32digest);
                    hitSizes[set] = hitSizes.TryGetValue(set, out curPoint)
                        ? curPoint + fileSize
                        : fileSize;
                }
                if (Config.scoreMode == GlobalVars.ScoreMode.ScoreModeWeight || Config.scoreMode == GlobalVars.ScoreMode.ScoreModeAll)
                {
                    int fileWeight = dat.GetFileWeight(set, crc32digest, file.Name);
                    hitWeights[set] = hitWeights.TryGetValue(set, out curPoint)
                        ? curPoint + fileWeight
                        : fileWeight;
                }
                hitCounts[set] = hitCounts.TryGetValue(set, out curPoint)
                    ? curPoint + 1
                    : 1;
            }
        }

        // Calculate "rates of guess" for each set, also obtain the maximum existing score and the set
        // that reaches it
        private void CalculateScoresAndGetMaxPointsSet(ref MatchData maxPointsMatch, Dictionary<string, double> hitRates,
                                                       Dictionary<string, int> hitCounts, Dictionary<string, int> hitSizes,
                                                       Dictionary<string, int> hitWeights, Dictionary<string, int> hitTotalPoints)
        {
            // Resetting first means a zip with no hits leaves the leader's name empty, which
            // FindBestMatch and IsMatch treat as "no match".
            ResetMatchData(ref maxPointsMatch);
            switch (Config.scoreMode)
            {
            case GlobalVars.ScoreMode.ScoreModeCount:
                CalculateScoreAndGetMaxPointsSetScoreModeCount(ref maxPointsMatch, hitRates, hitCounts);
                break;
            case GlobalVars.ScoreMode.ScoreModeSize:
                CalculateScoresAndGetMaxPointsSetScoreModeSize(ref maxPointsMatch, hitRates, hitSizes);
                break;
            case GlobalVars.ScoreMode.ScoreModeWeight:
                CalculateScoresAndGetMaxPointsSetScoreModeWeight(ref maxPointsMatch, hitRates, hitWeights);
                break;
            case GlobalVars.ScoreMode.ScoreModeAll:
                CalculateScoresScoreModeAll(ref maxPointsMatch, hitRates, hitCounts, hitSizes, hitWeights, hitTotalPoints);
                break;
            }
        }

        private void CalculateScoreAndGetMaxPointsSetScoreModeCount(ref MatchData maxPointsMatch, Dictionary<string, double> hitRates, Dictionary<string, int> hitCounts)
        {
            foreach (KeyValuePair<string, int> entry in hitCounts)
            {
                // Rate is the hit count as a percentage of the set's file count, e.g. 3 hits in a
                // set of 4 files give 75. The leader is picked by raw count with a strict
                // comparison, so on a tie the first set enumerated stays the leader.
                hitRates[entry.Key] = (double)entry.Value / dat.GetFileCount(entry.Key) * 100;
                if (entry.Value > maxPointsMatch.Count)
                {
                    maxPointsMatch.Count = entry.Value;
                    maxPointsMatch.Name = entry.Key;
                }
            }
        }

        private void CalculateScoresAndGetMaxPointsSetScoreModeSize(ref MatchData maxPointsMatch, Dictionary<string, double> hitRates, Dictionary<string, int> hitSizes)
        {
            foreach (KeyValuePair<string, int> entry in hitSizes)
            {
                // Rate is the matched bytes as a percentage of the set's total size; the leader is
                // the set with the most matched bytes.
                hitRates[entry.Key] = (double)entry.Value / dat.GetSetSize(entry.Key) * 100;
                if (entry.Value > maxPointsMatch.Size)
                {
                    maxPointsMatch.Size = entry.Value;
                    maxPointsMatch.Name = entry.Key;
                }
            }
        }

        private void CalculateScoresAndGetMaxPointsSetScoreModeWeight(ref MatchData maxPointsMatch, Dictionary<string, double> hitRates, Dictionary<string, int> hitWeights)
        {
            foreach (KeyValuePair<string, int> entry in hitWeights)
            {
                // Rate is the matched weight as a percentage of the set's total weight; the leader
                // is the set with the highest matched weight.
                hitRates[entry.Key] = (double)entry.Value / dat.GetSetWeight(entry.Key) * 100;
                if (entry.Value > maxPointsMatch.Weight)
                {
                    maxPointsMatch.Weight = entry.Value;
                    maxPointsMatch.Name = entry.Key;
                }
            }
        }

        private void CalculateScoresScoreModeAll(ref MatchData maxPointsMatch, Dictionary<string, double> hitRates, Dictionary<string, int> hitCounts,
                                  Dictionary<string, int> hitSizes, Dictionary<string, int> hitWeights, Dictionary<string, int> hitTotalPoints)
        {
            foreach (KeyValuePair<string, int> entry in hitTotalPoints)
            {
                string setName = entry.Key;
                // The combined rate averages the count, size and weight percentages by dividing
                // their sum by GlobalVars.SCORE_MODE_COUNT. The leader is chosen by the total
                // points from CalculateTotalPoints, not by this rate.
                double hitRateAsCount = (double)hitCounts[setName] / dat.GetFileCount(setName) * 100;
                double hitRateAsSize = (double)hitSizes[setName] / dat.GetSetSize(setName) * 100;
                double hitRateAsWeight = (double)hitWeights[setName] / dat.GetSetWeight(setName) * 100;
                hitRates[setName] = (hitRateAsCount + hitRateAsSize + hitRateAsWeight) / GlobalVars.SCORE_MODE_COUNT;
                if (entry.Value > maxPointsMatch.TotalPoints)
                {
                    maxPointsMatch.TotalPoints = entry.Value;
                    maxPointsMatch.Name = setName;
                }
            }
        }

        public static void GetMaxScore(ref MatchData maxRateMatch, Dictionary<string, double> hitRates)
        {
            // Picks the set with the highest rate; a strict comparison keeps the first set on
            // ties, and an empty rate table leaves the name empty with a score of 0.
            ResetMatchData(ref maxRateMatch);
            foreach (KeyValuePair<string, double> entry in hitRates)
            {
                if (entry.Value > maxRateMatch.Score)
                {
                    maxRateMatch.Score = entry.Value; 
                    maxRateMatch.Name = entry.Key;
                }
            }
            // Rates above 100 are capped only when onlyCompareExecutableFiles is set; otherwise
            // they are kept, and FindBestMatch tests for them.
            if (Config.onlyCompareExecutableFiles)
            {
                maxRateMatch.Score = Math.Min(100, maxRateMatch.Score);
            }
        }

        public void FindBestMatch(ref MatchData chosenMatch, MatchData maxPointsMatch, MatchData maxRateMatch,
                                         Dictionary<string, int> hitCounts, Dictionary<string, int> hitSizes,
                                         Dictionary<string, int> hitWeights, Dictionary<string, double> hitRates, string zipName)
        {
            // Produces chosenMatch from the points leader and the rate leader; if both names are
            // empty, chosenMatch stays reset and IsMatch rejects it.
            ResetMatchData(ref chosenMatch);
            if (maxPointsMatch.Name.Equals(maxRateMatch.Name)) // If they are the same, the dat for that set contains all the zip files
            {
                // Both leaders name the same set, so its tallies are copied, with size and weight
                // only in modes that collect them, and the score is taken from the rate leader.
                if (!string.IsNullOrEmpty(maxPointsMatch.Name)) // We have a score
                {
                    chosenMatch.Name = maxPointsMatch.Name;
                    chosenMatch.Count = hitCounts[chosenMatch.Name];
                    if (Config.scoreMode == GlobalVars.ScoreMode.ScoreModeSize || Config.scoreMode == GlobalVars.ScoreMode.ScoreModeAll)
                    {
                        chosenMatch.Size = hitSizes[chosenMatch.Name];
                    }
                    if (Config.scoreMode == GlobalVars.ScoreMode.ScoreModeWeight || Config.scoreMode == GlobalVars.ScoreMode.ScoreModeAll)
                    {
                        chosenMatch.Weight = hitWeights[chosenMatch.Name];
                    }
                    chosenMatch.Score = maxRateMatch.Score;
                }
            }
            else // We found hits from more than one set for the same zip
            {
                // The leaders differ. By default the rate leader wins; the checks below can switch
                // to the points leader.
                bool useSetWithMostHits = true;
                if (!string.IsNullOrWhiteSpace(maxPointsMatch.Name) && !string.IsNullOrWhiteSpace(maxPointsMatch.Name))
                {
                    // Misses are counted against the zip's real file count, e.g. 20 files with 17
                    // hits in the rate leader give 3 misses and (int)(3/20*100) = 15 percent,
                    // which is above 10, so the points leader is used.
                    int setHitCount = hitCounts[maxRateMatch.Name];
                    int totalFilesInZip = zipCollection.GetFiles(zipName).Count; // Total files in the zip container - can not use hits!
                    int missedHits = totalFilesInZip - setHitCount; // Files from the zip that were NOT found in this set
                    int missedHitsPercentage = (int)(((double)missedHits / totalFilesInZip) * 100);
                    // The points leader is also preferred when both leaders reach exactly 100, or
                    // when the rate leader is above 100 and the points leader is above 50.
                    if ((maxRateMatch.Score == 100 && hitRates[maxPointsMatch.Name] == 100) || // If both sets for maximum points/rates are 100% match
                        (maxRateMatch.Score > 100 && hitRates[maxPointsMatch.Name] > 50) ||
                        missedHits > 5 || missedHitsPercentage > 10)
                    {
                        useSetWithMostHits = false;
                    }
                }
                // In the single-value modes, the rate leader wins back if its tally equals the
                // leader's maximum, so among tied points the higher rate decides. ScoreModeAll has
                // no case here and keeps the result of the checks above.
                switch (Config.scoreMode)
                {
                    case GlobalVars.ScoreMode.ScoreModeCount:
                        useSetWithMostHits = useSetWithMostHits ||
                                             hitCounts[maxRateMatch.Name] == maxPointsMatch.Count;
                        break;
                    case GlobalVars.ScoreMode.ScoreModeSize:
                        useSetWithMostHits = useSetWithMostHits ||
                                             hitSizes[maxRateMatch.Name] == maxPointsMatch.Size;
                        break;
                    case GlobalVars.ScoreMode.ScoreModeWeight:
                        useSetWithMostHits = useSetWithMostHits ||
                                             hitWeights[maxRateMatch.Name] == maxPointsMatch.Weight;
                        break;
                }

                // With no points leader there is nothing else to choose, so the rate leader is
                // used.
                if (string.IsNullOrWhiteSpace(maxPointsMatch.Name))
                {
                    useSetWithMostHits = true;
                }

                if (useSetWithMostHits) // Finally, decide a maximum
                {
                    chosenMatch.Name = maxRateMatch.Name;
                    chosenMatch.Count = hitCounts[chosenMatch.Name];
                    if (Config.scoreMode == GlobalVars.ScoreMode.ScoreModeSize || Config.scoreMode == GlobalVars.ScoreMode.ScoreModeAll)
                    {
                        chosenMatch.Size = hitSizes[chosenMatch.Name];
                    }
                    if (Config.scoreMode == GlobalVars.ScoreMode.ScoreModeWeight || Config.scoreMode == GlobalVars.ScoreMode.ScoreModeAll)
                    {
                        chosenMatch.Weight = hitWeights[chosenMatch.Name];
                    }
                    chosenMatch.Score = maxRateMatch.Score;
                }
                else
                {
                    // Copies the points leader's tallies; in ScoreModeCount only the count is set,
                    // and the score becomes that set's own rate rather than the maximum rate.
                    chosenMatch.Name = maxPointsMatch.Name;
                    switch (Config.scoreMode)
                    {
                        case GlobalVars.ScoreMode.ScoreModeAll:
                            chosenMatch.TotalPoints = maxPointsMatch.TotalPoints;
                            chosenMatch.Count = hitCounts[chosenMatch.Name];
                            chosenMatch.Size = hitSizes[chosenMatch.Name];
                            chosenMatch.Weight = hitWeights[chosenMatch.Name];
                            break;
                        case GlobalVars.ScoreMode.ScoreModeCount:
                            chosenMatch.Count = maxPointsMatch.Count;
                            break;
                        case GlobalVars.ScoreMode.ScoreModeSize:
                            chosenMatch.Size = maxPointsMatch.Size;
                            chosenMatch.Count = hitCounts[chosenMatch.Name];
                            break;
                        case GlobalVars.ScoreMode.ScoreModeWeight:
                            chosenMatch.Weight = maxPointsMatch.Weight;
                            chosenMatch.Count = hitCounts[chosenMatch.Name];
                            break;
                    }
                    chosenMatch.Score = hitRates[chosenMatch.Name];
                }
            }
        }

        public static bool IsMatch(MatchData chosenMatch)
        {
            // A reset or empty choice is never a match.
            if (string.IsNullOrEmpty(chosenMatch.Name)) return false;
            // Unless alwaysMatchBestMatch is set, a score equal to a threshold is rejected because
            // every test uses <=. Dat mode in ScoreModeCount also rejects low-count matches, e.g.
            // 2 files at or below datModeLowCountLimit whose score is at or below
            // datModeLowCountRateThreshold.
            if (!Config.alwaysMatchBestMatch && 
                ((GlobalVars.CurrentCompareMode == GlobalVars.CompareMode.CompareModeVirtual &&
                chosenMatch.Score <= Config.duplicateModeRateThreshold) ||
                (GlobalVars.CurrentCompareMode == GlobalVars.CompareMode.CompareModeDat &&
                (chosenMatch.Score <= Config.datModeRateThreshold ||
                (Config.scoreMode == GlobalVars.ScoreMode.ScoreModeCount &&
                chosenMatch.Count <= Config.datModeLowCountLimit &&
                chosenMatch.Score <= Config.datModeLowCountRateThreshold)))))
            {// If it is not a duplicate and the score is too low for the normal/dat mode
             // or, if it is normal/dat mode and a duplicate of the duplicate finder and the score is too low
             // or, if it is normal/dat mode, score mode is count and the count of found files is too low and the score is too low, then we discard it
                return false;
            }
            return true;
        }

        public void AddMatch(MatchData chosenMatch, KeyValuePair<string, List<FileInfo>> zip,
            bool containsDuplicateCrcs, bool isDatAddition, bool isDuplicate)
        {
            // Only real dat matches get the name-based and duplicate-checksum corrections; the
            // virtual self-match in Compare passes true and skips them.
            if (!isDatAddition)
            {
                FixWeirdCases(ref chosenMatch, zip, containsDuplicateCrcs);
            }
            // The Match gets the raw zip file list plus the possibly adjusted tallies and does its
            // own detailed comparison before it is stored.
            var match = new Match(zip.Key, chosenMatch, dat, zipCollection, isDuplicate);
            match.CompareInDetail();
            result.AddMatch(match);
        }

        private void FixWeirdCases(ref MatchData chosenMatch, KeyValuePair<string, List<FileInfo>> zip, bool containsDuplicateCrcs)
        {
            // A dirty hack to honor missing files in a set - basically we assume
            // they are present in the zip file
            List<FileInfo> setFiles = dat.GetFiles(chosenMatch.Name, "");
            // Without files for the chosen set there is nothing to compare by name, and the
            // duplicate-checksum adjustment is skipped as well.
            if (setFiles == null || setFiles.Count <= 0) return;
            foreach (FileInfo zipFile in zip.Value)
            {
                // Zip files with this checksum, which CalculatePoints skipped, are credited if the
                // set has a file with the same name. The set's size and weight are added, the
                // count rises by one, and RecalculateScore is flagged.
                if (zipFile.Checksum.Equals("00000000"))
                {
                    foreach (FileInfo setFile in setFiles)
                    {
                        if (setFile.Name.Equals(zipFile.Name))
                        {
                            chosenMatch.RecalculateScore = true;
                            if (Config.scoreMode == GlobalVars.ScoreMode.ScoreModeSize || Config.scoreMode == GlobalVars.ScoreMode.ScoreModeAll)
                            {
                                chosenMatch.Size += setFile.Size;
                            }
                            if (Config.scoreMode == GlobalVars.ScoreMode.ScoreModeWeight || Config.scoreMode == GlobalVars.ScoreMode.ScoreModeAll)
                            {
                                chosenMatch.Weight += Util.GetFileWeight(setFile.Name);
                            }
                            chosenMatch.Count++;
                            // Only the first set file with a matching name is credited for each
                            // zip file.
                            break;
                        }
                    }
                }
            }

            // Runs only when CalculatePoints saw a checksum more than once in this zip.
            if (containsDuplicateCrcs)
            {
                AdjustPointsForDuplicateChecksums(ref chosenMatch, zip, setFiles);
            }
        }

        // If file checksum is present more than once in one container and in the matching dat set, and the
        // number of occurences in the dat set is lower than the number of occurences in the container this methods attempts
        // to count these files just once (since it is not possible to tell which actual file is missing).
        // Impact on dat files with repeating checksums (forget Tetris)...
        public void AdjustPointsForDuplicateChecksums(ref MatchData chosenMatch, KeyValuePair<string, List<FileInfo>> zip, List<FileInfo> setFiles)
        {
            // addedChecksums makes each distinct checksum adjust the tallies once, however often
            // it appears in the zip.
            List<string> addedChecksums = new List<string>();
            Dictionary<string, int> zipChecksumsCounter = new Dictionary<string, int>();
            Dictionary<string, int> setChecksumsCounter = new Dictionary<string, int>();
            int countZip = 0;
            int countSet = 0;

            foreach (FileInfo zipFile in zip.Value)
            {
                // TryGetValue sets the out value to 0 when the key is missing, so a first
                // occurrence stores 1.
                zipChecksumsCounter.TryGetValue(zipFile.Checksum, out countZip);
                zipChecksumsCounter[zipFile.Checksum] = countZip + 1;
            }

            foreach (FileInfo setFile in setFiles)
            {
                setChecksumsCounter.TryGetValue(setFile.Checksum, out countSet);
                setChecksumsCounter[setFile.Checksum] = countSet + 1;
            }

            foreach (FileInfo file in zip.Value)
            {
                // Skipped checksums are handled by name in FixWeirdCases, so they are left out
                // here.
                if (!file.Checksum.Equals("00000000") &&
                    !addedChecksums.Contains(file.Checksum))
                {
                    addedChecksums.Add(file.Checksum);
                    zipChecksumsCounter.TryGetValue(file.Checksum, out countZip);
                    setChecksumsCounter.TryGetValue(file.Checksum, out countSet);
                    // Only checksums repeated in the zip and present in the chosen set need an
                    // adjustment, because CalculatePoints counted them just once.
                    if (countZip > 1 && countSet != 0)
                    {
                        chosenMatch.RecalculateScore = true;

                        // Weight is fixed per file name before the count and size are raised, and
                        // only when the set holds more than one copy.
                        FixWeightForChecksum(ref chosenMatch, file.Checksum, zip, countSet);
                        int diff;
                        // The extra hits are the smaller of the two occurrence counts minus the
                        // one already counted, e.g. 3 in the zip and 2 in the set give 1, and 2 in
                        // the zip and 3 in the set also give 1.
                        if (countZip > countSet)
                            diff = countSet - 1;
                        else diff = countZip - 1;

                        if (Config.scoreMode == GlobalVars.ScoreMode.ScoreModeSize || Config.scoreMode == GlobalVars.ScoreMode.ScoreModeAll)
                        {
                            chosenMatch.Size += (diff * dat.GetFileSize(chosenMatch.Name, file.Checksum));
                        }
                        // The count rises in every score mode, while size rises only in the size
                        // and all modes, once per extra copy at the set's size for that checksum.
                        chosenMatch.Count += diff;
                    }
                }
            }
            addedChecksums.Clear();
        }

        private void FixWeightForChecksum(ref MatchData chosenMatch, string checksum, KeyValuePair<string, List<FileInfo>> zip, int countSet)
        {
            // Weight is only tracked in the weight and all modes.
            if (Config.scoreMode != GlobalVars.ScoreMode.ScoreModeWeight && Config.scoreMode != GlobalVars.ScoreMode.ScoreModeAll) return;
            if (countSet <= 1) return; // Finally, there is only one file in the zip and one in the dat for this checksum, no fix needed
            // Adds the weight of each extra zip file with this checksum, after the first, until
            // countSet files have been seen, e.g. countSet 2 with 3 zip copies adds exactly one
            // weight, taken from the second copy's name.
            int iteration = 0;
            foreach (FileInfo file in zip.Value)
            {
                if (file.Checksum != checksum) continue;
                iteration++;
                if (iteration == 1) continue; // One of the files found in the zip will be left alone to match each of the files in the dat (it is the same checksum)
                chosenMatch.Weight += dat.GetFileWeight(chosenMatch.Name, checksum, file.Name);
                if (iteration == countSet) break; // We finally found all the matching files in the zip, stop counting hits
            }
        }

        // Method to update the progress bar so we can see how far are we in this potentially long comparing process
        public void UpdateProgressBar()
        {
            // Reports whole percent, truncated, e.g. 3 of 8 zips give 37. The total is the
            // prepared map's size, so it cannot be zero while the loop is running.
            bgWorker.ReportProgress((int)((double)countAlreadyCompared / countTotalToCompare * 100));
        }

        private static void ResetMatchData(ref MatchData match)
        {
            // Every field is cleared, so callers can rely on an empty name meaning "no set found".
            match.Score = 0;
            match.Count = 0;
            match.Size = 0;
            match.Weight = 0;
            match.Name = "";
            match.TotalPoints = 0;
            match.RecalculateScore = false;
        }

        private Dictionary<string, List<FileInfo>> PrepareCompareAndGetZips()
        {
            // An unknown algorithm yields an empty map, and Compare then records nothing.
            switch (algorithm)
            {
                case CompareAlgorithm.Initial:
                    return PrepareCompareAndGetZipsInitial();
                case CompareAlgorithm.Update:
                    return PrepareCompareAndGetZipsUpdate();
                case CompareAlgorithm.CleanDirty:
                    return PrepareCompareAndGetZipsCleanDirty();
                default:
                    return new Dictionary<string, List<FileInfo>>();
            }
        }

        private Dictionary<string, List<FileInfo>> PrepareCompareAndGetZipsInitial() // Generate the full compare map based on the actual folder contents
        {
            // Compares every zip currently in the collection against the existing result.
            return zipCollection.GetZipFilesMap();
        }

        private Dictionary<string, List<FileInfo>> PrepareCompareAndGetZipsUpdate() // Regenerate the full compare map based on the actual folder contents, remove dirty zips from result object 
        {
            Dictionary<string, List<FileInfo>> zipFilesMap = new Dictionary<string, List<FileInfo>>();
            // The loop walks its own copy of the map, so the RemoveZip and AddZip calls below do
            // not change the dictionary being enumerated.
            foreach (KeyValuePair<string, List<FileInfo>> pair in zipCollection.GetZipFilesMap())
            {
                zipFilesMap.Add(pair.Key, pair.Value);
            }

            foreach (KeyValuePair<string, List<FileInfo>> pair in zipFilesMap)
            {
                // A dirty zip is removed and re-added under its clean name with the same file
                // list; one whose clean name equals its current name is removed and not re-added.
                if (result.IsZipDirty(pair.Key))
                {
                    string zipName = pair.Key;
                    string cleanName = result.GetCleanName(zipName);
                    bool isClean = zipName == cleanName;
                    zipCollection.RemoveZip(zipName);
                    if (!isClean)
                    {
                        zipCollection.AddZip(cleanName, pair.Value, false);
                    }
                }
            }
            // The result starts fresh, and the whole collection after renaming is returned, so
            // every zip is compared again.
            result = new CompareResult();
            return zipCollection.GetZipFilesMap();
        }

        private Dictionary<string, List<FileInfo>> PrepareCompareAndGetZipsCleanDirty() // Regenerate the highest possible score results for the dirty zips only and remove them from result object
        {
            // Holds only the renamed dirty zips, so Compare rescores just those and keeps the
            // other results.
            Dictionary<string, List<FileInfo>> returnValue = new Dictionary<string, List<FileInfo>>();
            Dictionary<string, List<FileInfo>> zipFilesMap = new Dictionary<string, List<FileInfo>>();
            foreach (KeyValuePair<string, List<FileInfo>> pair in zipCollection.GetZipFilesMap())
            {
                zipFilesMap.Add(pair.Key, pair.Value);
            }

            foreach (KeyValuePair<string, List<FileInfo>> pair in zipFilesMap)
            {
                if (result.IsZipDirty(pair.Key))
                {
                    string zipName = pair.Key;
                    string cleanName = result.GetCleanName(zipName);
                    bool isClean = zipName == cleanName;
                    zipCollection.RemoveZip(zipName);
                    if (!isClean)
                    {
                        zipCollection.AddZip(cleanName, pair.Value, false);
                    }
                    // The old entry is dropped from the result so the new comparison does not
                    // leave two entries for the same zip.
                    result.RemoveFromResult(zipName);
                    if (!isClean)
                    {
                        returnValue.Add(cleanName, pair.Value);
                    }
                }
            }
            return returnValue;
        }

        public List<DetailGridData> GetDetailGridDataList(GridData gridData)
        {
            // The grid row gets its full path through this comparer, and the detail rows are then
            // looked up in the current result, so they reflect the latest Compare run.
            string path = gridData.GetFullPathForComparer(this);
            return result.GetDetailGridDataList(path);
        }
    }
}
