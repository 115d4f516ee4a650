using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DatScan.Tests
{
    /// <summary>
    /// Config is static, so test parallelization is disabled for the assembly. Each test gets a new
    /// instance and so its own temp folder, deleted in Dispose.
    /// </summary>
    public class ScanTests : IDisposable
    {
        // CRC-32 of "123456789" and of "hello".
        private const string Crc123456789 = "cbf43926";
        private const string CrcHello = "3610a686";
        /// <summary>
        /// Zip entries store time in two-second steps, so an even second is needed for the date to
        /// read back unchanged.
        /// </summary>
        private static readonly DateTime EntryTime = new DateTime(1994, 5, 6, 7, 8, 10);

        private readonly string folder = Path.Combine(Path.GetTempPath(), "datscan-" + Guid.NewGuid().ToString("N"));

        public ScanTests()
        {
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            // The "DOCS/" entry is a folder and must not show up as a file. Other.zip sits in a
            // subfolder and is found only when scanning recursively.
            WriteZip(Path.Combine(folder, "Game (1990)(Company).zip"), ("GAME.EXE", "123456789"), ("DOCS/", null), ("DOCS/README TXT.DOC", "hello"));
            WriteZip(Path.Combine(folder, "sub", "Other.zip"), ("RUN.COM", "hello"));
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        internal static void WriteZip(string path, params (string name, string content)[] entries)
        {
            using (ZipArchive archive = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                foreach (var (name, content) in entries)
                {
                    ZipArchiveEntry entry = archive.CreateEntry(name);
                    entry.LastWriteTime = EntryTime;
                    // A null content writes no data, so a name ending in "/" stays a bare folder
                    // entry.
                    if (content != null)
                    {
                        using (Stream stream = entry.Open())
                        {
                            byte[] bytes = Encoding.ASCII.GetBytes(content);
                            stream.Write(bytes, 0, bytes.Length);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// done must already be set when Scan returns.
        /// </summary>
        private ZipCollection Scan(bool recursive, bool useIonicZip)
        {
            Config.searchRecursively = recursive;
            Config.useIonicZip = useIonicZip;
            Config.onlyCompareExecutableFiles = false;
            DirectoryScanner scanner = new DirectoryScanner(new List<string> { folder }, null);
            scanner.Scan();
            Assert.True(scanner.done);
            return scanner.zipCollection;
        }

        [Fact]
        public void ScanFindsZipsWithNameChecksumSizeAndDateOfEachFile()
        {
            ZipCollection zips = Scan(false, false);

            string zip = Path.Combine(folder, "Game (1990)(Company).zip");
            Assert.Equal(new[] { zip }, zips.GetZips());
            List<FileInfo> files = zips.GetFiles(zip);
            Assert.Equal(new[] { "GAME.EXE", "DOCS/README TXT.DOC" }, files.Select(f => f.Name));
            Assert.Equal(new[] { Crc123456789, CrcHello }, files.Select(f => f.Checksum));
            // 9 and 5 are the byte lengths of "123456789" and "hello".
            Assert.Equal(new[] { 9, 5 }, files.Select(f => f.Size));
            Assert.All(files, f => Assert.Equal(EntryTime, f.Date));
            Assert.Equal(new[] { zip }, zips.GetZips(CrcHello));
        }

        [Fact]
        public void ScanGoesIntoSubfoldersOnlyWhenRecursive()
        {
            Assert.Single(Scan(false, false).GetZips());

            ZipCollection zips = Scan(true, false);
            Assert.Equal(2, zips.GetZipCount());
            // Both zips hold "hello", so its checksum leads to two zips.
            Assert.Equal(2, zips.GetZips(CrcHello).Length);
        }

        [Fact]
        public void CommandLineWithoutAFolderPrintsUsageAndWritesNothing()
        {
            string dat = Path.Combine(folder, "new.dat");
            // Console output is captured and restored in finally so later tests print normally.
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                // One call gives only the dat path, and the other adds a folder that does not
                // exist. Each must print the usage line and write no dat.
                CommandLineHandler.HandleCommand(new[] { dat });
                CommandLineHandler.HandleCommand(new[] { dat, folder, Path.Combine(folder, "missing") });
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Equal(2, output.ToString().Split('\n').Count(line => line.StartsWith("Usage: DatScan.exe <dat to write> <folder>")));
            Assert.False(File.Exists(dat));
        }

        [Fact]
        public void DotNetZipAndSystemZipGiveTheSameFiles()
        {
            ZipCollection system = Scan(true, false);
            ZipCollection ionic = Scan(true, true);

            // Zips are compared sorted, while the files of each zip must match in order.
            Assert.Equal(system.GetZips().OrderBy(z => z), ionic.GetZips().OrderBy(z => z));
            foreach (string zip in system.GetZips())
            {
                Assert.Equal(
                    system.GetFiles(zip).Select(f => (f.Name, f.Checksum, f.Size, f.Date)),
                    ionic.GetFiles(zip).Select(f => (f.Name, f.Checksum, f.Size, f.Date)));
            }
        }
    }
}
