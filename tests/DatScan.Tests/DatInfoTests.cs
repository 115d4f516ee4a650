/*
 * Checks Dat's text output and set naming, and IgnoreList matching: the matching-file report,
 * ignore rules with "*" placeholders, the per-year summary and the numbering of repeated set
 * names. The report test sets Config dat-file fields because the report's first line names the dat
 * file. IgnoreList is static, so the test removes its entries in finally and then expects the list
 * to be empty.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace DatScan.Tests
{
    public class DatInfoTests
    {
        [Fact]
        public void MatchingFileInformationListsChecksumThenNameThenSizeMatches()
        {
            // With no dat set and no alternate dat file, the report's header shows "tdc.dat" from
            // datFilePath.
            Config.useDatset = false;
            Config.useAlternateDatFile = false;
            Config.datFilePath = "tdc.dat";
            Config.onlyCompareExecutableFiles = false;
            Dat dat = new Dat();
            dat.Header.Name = "TDC";
            dat.AddSet("Size.zip", new List<FileInfo> { new FileInfo("OTHER.DAT", "33333333", 100) });
            dat.AddSet("Name.zip", new List<FileInfo> { new FileInfo("DIR/GAME.EXE", "22222222", 50) });
            dat.AddSet("Crc.zip", new List<FileInfo> { new FileInfo("RENAMED.EXE", "11111111", 100) });
            dat.AddSet("None.zip", new List<FileInfo> { new FileInfo("NONE.TXT", "44444444", 7) });

            // The checked file matches Crc.zip by checksum only, Name.zip by file name only
            // (DIR/GAME.EXE against game.exe, so the folder and the letter case are ignored) and
            // Size.zip by size 100 only. None.zip matches nothing and must not appear.
            string text = dat.GetMatchingFileInformationText(new FileInfo("game.exe", "11111111", 100));

            // Trimming \r keeps the test independent of line endings. Skip(3) passes over the
            // first line and two more lines whose content is not checked. The expected rows come
            // in checksum, name, size order, and the final "" comes from the trailing newline.
            string[] lines = text.Split('\n').Select(line => line.TrimEnd('\r')).ToArray();
            Assert.Equal("Matching files in dat file \"TDC\" (tdc.dat) for checked file game.exe with checksum 11111111 and size 100", lines[0]);
            Assert.Equal(new[]
            {
                "RENAMED.EXE         | 11111111 | 100            | Checksum   | Crc.zip",
                "GAME.EXE            | 22222222 | 50             | Name       | Name.zip",
                "OTHER.DAT           | 33333333 | 100            | Size       | Size.zip",
                ""
            }, lines.Skip(3));
            Assert.Equal("", dat.GetMatchingFileInformationText(null));
        }

        [Fact]
        public void IgnoreListIgnoresAddedFilesByChecksumAndNameOrPlaceholder()
        {
            FileInfo readme = new FileInfo("docs/readme.txt", "11111111");
            // A "*" checksum matches that name with any checksum, and a "*" name below matches any
            // name with that checksum.
            FileInfo anyChecksum = new FileInfo("ORDER.FRM", "*");
            FileInfo anyName = new FileInfo("*", "22222222");
            try
            {
                IgnoreList.AddFile(readme);
                IgnoreList.AddFile(anyChecksum);
                IgnoreList.AddFile(anyName);
                IgnoreList.AddFile(new FileInfo("file_id.diz", "33333333"));

                Assert.True(IgnoreList.IgnoreFile(new FileInfo("docs/readme.txt", "11111111")));
                // The name matches without its folder and letter case, but the checksum must still
                // match, as the next two asserts show.
                Assert.True(IgnoreList.IgnoreFile(new FileInfo("README.TXT", "11111111")));
                Assert.False(IgnoreList.IgnoreFile(new FileInfo("README.TXT", "99999999")));
                Assert.False(IgnoreList.IgnoreFile(new FileInfo("OTHER.TXT", "11111111")));
                Assert.True(IgnoreList.IgnoreFile(new FileInfo("ORDER.FRM", "99999999")));
                Assert.True(IgnoreList.IgnoreFile(new FileInfo("ANYTHING.EXE", "22222222")));
                Assert.False(IgnoreList.IgnoreFile(new FileInfo("FILE_ID.DIZ", "33333333")));

                IgnoreList.RemoveFile(readme);
                Assert.False(IgnoreList.IgnoreFile(new FileInfo("README.TXT", "11111111")));
            }
            finally
            {
                IgnoreList.RemoveFile(readme);
                IgnoreList.RemoveFile(anyChecksum);
                IgnoreList.RemoveFile(anyName);
            }

            Assert.True(IgnoreList.IsEmpty());
        }

        [Fact]
        public void FillPerYearStringShows1901AsUnknown()
        {
            Dat dat = new Dat();
            // 1901 is the year DatReader gives a set without a four-digit year, so it prints as
            // "Unknown". Sorted first, the lines are joined by \n with no trailing newline.
            dat.FillPerYearString(new SortedDictionary<int, int> { [1990] = 3, [1901] = 2, [1985] = 1 });
            Assert.Equal("Unknown: 2\n1985: 1\n1990: 3", dat.Header.SetsPerYear);
        }

        [Fact]
        public void GetFreeNameNumbersRepeatedSets()
        {
            // A free name is kept. A taken one gets " (Dupe #n)", and the third call, starting
            // again from "Game.zip", gets #2 because #1 is already a set.
            Dat dat = new Dat();
            string name = "Game.zip";
            dat.GetFreeName(ref name);
            Assert.Equal("Game.zip", name);

            dat.AddSet(name, new List<FileInfo>());
            dat.GetFreeName(ref name);
            Assert.Equal("Game.zip (Dupe #1)", name);

            dat.AddSet(name, new List<FileInfo>());
            name = "Game.zip";
            dat.GetFreeName(ref name);
            Assert.Equal("Game.zip (Dupe #2)", name);
        }
    }
}
