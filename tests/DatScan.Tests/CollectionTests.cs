/*
 * Checks how Dat and ZipCollection look up data built from file lists: sets and zips by checksum,
 * files by set name and checksum, and how the static Config flags onlyCompareExecutableFiles and
 * ignoreNonExecutableFiles change those counts and lists. Config is shared by every test, so each
 * test that sets a flag resets it in a finally block; a leaked flag would change other tests'
 * results. The Files helper turns tuples into FileInfo lists, and MakeDat fills a Dat with the
 * same AddSet and AddChecksum calls that DatReader.AddSet makes.
 */
using System.Collections.Generic;
using Xunit;

namespace DatScan.Tests
{
    public class CollectionTests
    {
        /// <summary>
        /// Builds FileInfo objects from name, checksum and size tuples, in the order given.
        /// </summary>
        private static List<FileInfo> Files(params (string name, string checksum, int size)[] files)
        {
            List<FileInfo> result = new List<FileInfo>();
            foreach (var (name, checksum, size) in files)
            {
                result.Add(new FileInfo(name, checksum, size));
            }

            return result;
        }

        /// <summary>
        /// The two sets share checksum 11111111 (A.EXE and B.COM), so one checksum lookup returns
        /// both. B.zip holds one executable and two other files, which the executable-only test
        /// counts on.
        /// </summary>
        private static Dat MakeDat()
        {
            Dat dat = new Dat();
            foreach (var set in new Dictionary<string, List<FileInfo>>
            {
                ["A.zip"] = Files(("A.EXE", "11111111", 10), ("A.TXT", "22222222", 20)),
                ["B.zip"] = Files(("B.COM", "11111111", 10), ("B.DOC", "33333333", 30), ("B.DAT", "44444444", 40)),
            })
            {
                dat.AddSet(set.Key, set.Value);
                foreach (FileInfo file in set.Value)
                {
                    dat.AddChecksum(file.Checksum, set.Key);
                }
            }

            return dat;
        }

        [Fact]
        public void DatFindsSetsByChecksumAndFilesBySetAndChecksum()
        {
            // Clears both flags so that every file counts, whatever state an earlier test left.
            Config.onlyCompareExecutableFiles = false;
            Config.ignoreNonExecutableFiles = false;
            Dat dat = MakeDat();

            Assert.Equal(new[] { "A.zip", "B.zip" }, dat.GetSets("11111111"));
            // An unknown checksum gives null, while an unknown set name below gives an empty list,
            // so callers must handle both shapes.
            Assert.Null(dat.GetSets("99999999"));
            Assert.Equal(3, dat.GetFiles("B.zip").Count);
            Assert.Equal("B.DOC", Assert.Single(dat.GetFiles("B.zip", "33333333")).Name);
            Assert.Empty(dat.GetFiles("Unknown.zip"));
            Assert.Equal(3, dat.GetFileCount("B.zip"));
        }

        [Fact]
        public void DatCountsOnlyExecutablesWhenOnlyExecutablesAreCompared()
        {
            // The dat is built before the flag is set, so the expected count of 1 for B.zip (only
            // B.COM) shows the flag is read at query time. GetFiles still returns all 3 files
            // until ignoreNonExecutableFiles is also set.
            Dat dat = MakeDat();
            Config.onlyCompareExecutableFiles = true;
            Config.ignoreNonExecutableFiles = false;
            try
            {
                Assert.Equal(1, dat.GetFileCount("B.zip"));
                Assert.Equal(3, dat.GetFiles("B.zip").Count);

                Config.ignoreNonExecutableFiles = true;
                Assert.Equal("B.COM", Assert.Single(dat.GetFiles("B.zip")).Name);
            }
            finally
            {
                Config.onlyCompareExecutableFiles = false;
                Config.ignoreNonExecutableFiles = false;
            }
        }

        [Fact]
        public void ZipCollectionKeepsNonExecutablesApartWhenOnlyExecutablesAreCompared()
        {
            // The flag is reset before the asserts run, yet they still expect A.TXT to be split
            // off. The split is therefore made when the zip is added, and the ignored file's
            // checksum 22222222 is not mapped to any zip.
            ZipCollection zips = new ZipCollection();
            Config.onlyCompareExecutableFiles = true;
            try
            {
                zips.AddZip("a.zip", Files(("A.EXE", "11111111", 10), ("A.TXT", "22222222", 20)));
                // Added with the extra true argument, u.zip is expected to keep U.TXT in its file
                // list even though it holds no executable.
                zips.AddZip("u.zip", Files(("U.TXT", "33333333", 30)), true);
            }
            finally
            {
                Config.onlyCompareExecutableFiles = false;
            }

            Assert.Equal("A.EXE", Assert.Single(zips.GetFiles("a.zip")).Name);
            Assert.Equal("A.TXT", Assert.Single(zips.GetIgnoredFiles("a.zip")).Name);
            Assert.Null(zips.GetZips("22222222"));
            Assert.Equal("U.TXT", Assert.Single(zips.GetFiles("u.zip")).Name);
        }

        [Fact]
        public void RemoveZipAndRemoveFileKeepTheChecksumMapRight()
        {
            ZipCollection zips = new ZipCollection();
            zips.AddZip("a.zip", Files(("A.EXE", "11111111", 10), ("A.TXT", "22222222", 20)));
            zips.AddZip("b.zip", Files(("B.EXE", "11111111", 10), ("B.TXT", "22222222", 20)));
            zips.AddZip("c.zip", Files(("C.EXE", "11111111", 10)));

            // Removing b.zip must drop it from every checksum's zip list and keep the order of the
            // remaining zips.
            zips.RemoveZip("b.zip");
            Assert.Equal(new[] { "a.zip", "c.zip" }, zips.GetZips("11111111"));
            Assert.Equal(new[] { "a.zip" }, zips.GetZips("22222222"));
            Assert.Empty(zips.GetFiles("b.zip"));

            // RemoveFile matches a file by name and checksum: removing A.EXE takes a.zip off
            // checksum 11111111 while A.TXT stays in a.zip.
            zips.RemoveFile("a.zip", new FileInfo("A.EXE", "11111111"));
            Assert.Equal(new[] { "c.zip" }, zips.GetZips("11111111"));
            Assert.Equal("A.TXT", Assert.Single(zips.GetFiles("a.zip")).Name);

            // A file of another name with that checksum is not in the zip: nothing changes.
            zips.RemoveFile("c.zip", new FileInfo("OTHER.EXE", "11111111"));
            Assert.Equal(new[] { "c.zip" }, zips.GetZips("11111111"));
        }
    }
}
