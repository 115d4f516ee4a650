/*
 * Checks Util's file helpers against real files: renaming (including case-only changes and
 * copy-numbered names), copying and moving onto taken names, reading a year folder from a set
 * name, merging zips, and filling rename-pattern variables from dat view data. xUnit builds a new
 * instance for each test, so the constructor gives every test its own empty temp folder and
 * Dispose deletes it with its contents. Tests that set Config.scanPath or Config.renamePattern
 * change state shared with other tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace DatScan.Tests
{
    public class UtilTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so repeated or parallel runs never
        /// share a folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "datscan-" + Guid.NewGuid().ToString("N"));

        public UtilTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Writes text to a file in the test folder and returns its full path.
        /// </summary>
        private string WriteFile(string name, string content)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, content);
            return path;
        }

        [Fact]
        public void RenameFileRenamesAndAsksBeforeTakingACopyName()
        {
            string game = WriteFile("game.zip", "game");
            string newName = "Game (1990).zip";
            // RenameFile takes the full path, the old file name and the new name by ref, so it can
            // hand back the name it actually used.
            Assert.True(Util.RenameFile(game, "game.zip", ref newName));
            Assert.Equal("game", File.ReadAllText(Path.Combine(folder, "Game (1990).zip")));
            Assert.False(File.Exists(game));

            // The target exists: a manual rename fails and leaves both, an automatic one takes a copy name.
            string other = WriteFile("other.zip", "other");
            newName = "Game (1990).zip";
            // With true as the fourth argument, a taken target makes the rename fail and leaves
            // the source in place. With false, the copy number goes before the extension, giving
            // "Game (1990) (Copy #1).zip", which is written back to newName.
            Assert.False(Util.RenameFile(other, "other.zip", ref newName, true));
            Assert.True(File.Exists(other));
            Assert.True(Util.RenameFile(other, "other.zip", ref newName, false));
            Assert.Equal("Game (1990) (Copy #1).zip", newName);
            Assert.Equal("other", File.ReadAllText(Path.Combine(folder, newName)));
            Assert.Equal("game", File.ReadAllText(Path.Combine(folder, "Game (1990).zip")));
        }

        [Fact]
        public void RenameFileChangesOnlyTheCase()
        {
            string game = WriteFile("game.zip", "game");
            string newName = "GAME.zip";
            // Only the case differs, so the target may already look present to the file system,
            // yet the listing must show exactly one file under the new name.
            Assert.True(Util.RenameFile(game, "game.zip", ref newName, true));
            Assert.Equal(new[] { "GAME.zip" }, Directory.GetFiles(folder).Select(Path.GetFileName));
            Assert.Equal("game", File.ReadAllText(Path.Combine(folder, "GAME.zip")));
        }

        [Fact]
        public void MoveAndCopyOntoAnExistingNameNumberTheCopies()
        {
            string target = Directory.CreateDirectory(Path.Combine(folder, "target")).FullName;
            File.WriteAllText(Path.Combine(target, "a.zip"), "old");

            // The copy onto the taken a.zip takes "a (Copy #1).zip". The move onto the same name
            // then gets #2 because #1 is taken, and the old a.zip stays untouched.
            Assert.True(Util.CopyFile(WriteFile("a.zip", "new"), Path.Combine(target, "a.zip")));
            Assert.Equal("new", File.ReadAllText(Path.Combine(target, "a (Copy #1).zip")));
            Assert.True(Util.MoveFile(Path.Combine(folder, "a.zip"), Path.Combine(target, "a.zip")));
            Assert.Equal("new", File.ReadAllText(Path.Combine(target, "a (Copy #2).zip")));
            Assert.False(File.Exists(Path.Combine(folder, "a.zip")));
            Assert.Equal("old", File.ReadAllText(Path.Combine(target, "a.zip")));

            // Moving a missing source returns false instead of throwing.
            Assert.False(Util.MoveFile(Path.Combine(folder, "missing.zip"), Path.Combine(target, "b.zip")));

            // Not only .zip names get a copy number.
            File.WriteAllText(Path.Combine(target, "b.ZIP"), "old");
            // The copy number also keeps the extension's upper case.
            Assert.True(Util.CopyFile(WriteFile("b.ZIP", "new"), Path.Combine(target, "b.ZIP")));
            Assert.Equal("new", File.ReadAllText(Path.Combine(target, "b (Copy #1).ZIP")));
        }

        [Fact]
        public void ExtractYearDirectoryFromFilenameTakesFourDigitYearsAfter1901()
        {
            // The year folder is the year plus the directory separator. A year that is not all
            // digits, or 1900, gives an empty string.
            Assert.Equal("1990" + Path.DirectorySeparatorChar, Util.ExtractYearDirectoryFromFilename("Game (1990)(Company).zip"));
            Assert.Equal("", Util.ExtractYearDirectoryFromFilename("Game (199x)(Company).zip"));
            Assert.Equal("", Util.ExtractYearDirectoryFromFilename("Game (1900)(Company).zip"));
        }

        [Fact]
        public void MergeZipsPutsTheFilesOfAllZipsIntoOne()
        {
            // MergeZips takes names relative to Config.scanPath. The first zip takes its name from
            // the GUID folder, so the temporary folder named after it, which the test checks and
            // deletes, belongs only to this run.
            Config.scanPath = folder;
            string one = Path.GetFileName(folder) + ".zip";
            ScanTests.WriteZip(Path.Combine(folder, one), ("ONE.EXE", "1"));
            ScanTests.WriteZip(Path.Combine(folder, "two.zip"), ("TWO.TXT", "2"));

            string temp = Path.Combine(Path.GetTempPath(), one);
            try
            {
                // A merge with a missing zip fails and leaves no temporary folder that would stop the next merge.
                Assert.False(Util.MergeZips(new List<string> { one, "missing.zip" }));
                Assert.False(Directory.Exists(temp));
                Assert.True(Util.MergeZips(new List<string> { one, "two.zip" }));
            }
            finally
            {
                if (Directory.Exists(temp))
                    Directory.Delete(temp, true);
            }

            // The merged zip is written to the scan folder as "_merged_" plus the first zip's
            // name. Its entries are sorted because their order is not part of the expectation.
            using (ZipArchive merged = ZipFile.OpenRead(Path.Combine(folder, "_merged_" + one)))
            {
                Assert.Equal(new[] { "ONE.EXE", "TWO.TXT" }, merged.Entries.Select(entry => entry.FullName).OrderBy(name => name));
            }
        }

        [Fact]
        public void GetPatternNameFillsEveryVariable()
        {
            Dat dat = new Dat();
            dat.AddGridData(new DatViewMainGridData
            {
                Set = "Game- The Sequel (1990)(Company)(de)[a][b][!].zip",
                Name = "Game- The Sequel",
                YearText = "1990",
                Companies = "Company",
                Genres = "Action",
                SoftTags = new List<string> { "de", "en" },
                Tags = new List<string> { "a", "b" },
                Verified = true
            });
            // Expected results: :name_fix_subtitle: turns "Game-" into "Game -", :tag_space: and
            // :soft_tag_space: give one space when there are tags, :tags: joins brackets without
            // spaces while the _with_spaces forms put spaces between them, and :verified: gives
            // "[!]".
            Config.renamePattern = ":name:|:name_fix_subtitle:|:year:|:tag_space:|:tags:|:tags_with_spaces:|:soft_tag_space:|:soft_tags:|:soft_tags_with_spaces:|:companies:|:genres:|:verified:|:verified_with_space:";
            try
            {
                Assert.Equal("Game- The Sequel|Game - The Sequel|1990| |[a][b]|[a] [b]| |[de][en]|[de] [en]|Company|Action|[!]| [!]",
                    dat.GetPatternName("Game- The Sequel (1990)(Company)(de)[a][b][!].zip"));
                // A set with no dat view entry gives an empty name.
                Assert.Equal("", dat.GetPatternName("Unknown.zip"));
            }
            finally
            {
                // Cleared so the pattern does not leak into other tests.
                Config.renamePattern = "";
            }
        }
    }
}
