using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using Ionic.Crc;

namespace DatScan
{
	/// <summary>
	/// Scans folders for zips and collects the files inside them.
	/// </summary>
	class DirectoryScanner
	{
		public bool done = false;
		public ZipCollection zipCollection = new ZipCollection();

		private List<string> paths;
		private BackgroundWorker backgroundWorker;

		/// <summary>
		/// Initializes a new instance of the <see cref="DirectoryScanner"/> class.
		/// </summary>
		/// <param name="paths">The folders to scan.</param>
		/// <param name="backgroundWorker">The background worker to report progress to, or null.</param>
		public DirectoryScanner(List<string> paths, BackgroundWorker backgroundWorker)
		{
			this.paths = paths;
			this.backgroundWorker = backgroundWorker;
		}

		/// <summary>
		/// Adds every zip in the folders to the zip collection, under its full path.
		/// </summary>
		public void Scan()
		{
			SearchOption searchOption = Config.searchRecursively ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
			List<string> zips = new List<string>();
			foreach (string path in paths)
			{
				zips.AddRange(Directory.GetFiles(path, "*.zip", searchOption));
			}

			for (int i = 0; i < zips.Count; i++)
			{
				string zip = Path.GetFullPath(zips[i]);
				zipCollection.AddZip(zip, Config.useIonicZip ? ReadWithIonicZip(zip) : ReadWithSystemZip(zip));

				if (backgroundWorker != null)
				{
					backgroundWorker.ReportProgress((i + 1) * 100 / zips.Count);
				}
			}

			done = true;
		}

		/// <summary>
		/// Reads the files of a zip with DotNetZip, which gives the stored CRC.
		/// </summary>
		/// <param name="zip">The path of the zip.</param>
		/// <returns>The files in the zip.</returns>
		private static List<FileInfo> ReadWithIonicZip(string zip)
		{
			List<FileInfo> files = new List<FileInfo>();
			using (Ionic.Zip.ZipFile archive = Ionic.Zip.ZipFile.Read(zip))
			{
				foreach (Ionic.Zip.ZipEntry entry in archive)
				{
					if (!entry.IsDirectory)
					{
						files.Add(new FileInfo(entry.FileName, FormatChecksum(entry.Crc), (int)entry.UncompressedSize) { Date = entry.LastModified });
					}
				}
			}

			return files;
		}

		/// <summary>
		/// Reads the files of a zip with System.IO.Compression, computing each CRC over the file's content.
		/// </summary>
		/// <param name="zip">The path of the zip.</param>
		/// <returns>The files in the zip.</returns>
		private static List<FileInfo> ReadWithSystemZip(string zip)
		{
			List<FileInfo> files = new List<FileInfo>();
			using (ZipArchive archive = ZipFile.OpenRead(zip))
			{
				foreach (ZipArchiveEntry entry in archive.Entries)
				{
					if (entry.FullName.EndsWith("/"))
					{
						continue;
					}

					int crc;
					using (Stream stream = entry.Open())
					{
						crc = new CRC32().GetCrc32(stream);
					}

					files.Add(new FileInfo(entry.FullName, FormatChecksum(crc), (int)entry.Length) { Date = entry.LastWriteTime.DateTime });
				}
			}

			return files;
		}

		/// <summary>
		/// Formats a CRC-32 as 8 lowercase hex digits.
		/// </summary>
		/// <param name="crc">The CRC-32.</param>
		/// <returns>The checksum text.</returns>
		private static string FormatChecksum(int crc)
		{
			return crc.ToString("x8", CultureInfo.InvariantCulture);
		}
	}
}
