using System;
using System.IO;
using System.Collections.Generic;

namespace DatScan
{
	/// <summary>
	/// Maps a checksum to upper-case base names, and "*" as checksum or name is a wildcard.
	/// "*|FOO.TXT" ignores FOO.TXT under any checksum, while a checksum paired with "*" ignores
	/// every name under it. Checksum keys compare case-sensitively.
	/// </summary>
	static class IgnoreList
	{
		private const string IGNORE_FILE = "ignorelist.txt";
		private const string PLACEHOLDER = "*";

		private static Dictionary<string, List<string>> list = new Dictionary<string,List<string>>();
		private static bool changed = false;

		public static bool IgnoreFile(FileInfo file)
		{
			bool ignore = false;
			List<string> filenames;
			string baseName = file.Name.ToUpperInvariant();

			// If the name cannot be parsed as a path, the full upper-case name is compared
			// instead.
			try
			{
				// The list holds the names as AddFile and Read store them
				baseName = Path.GetFileName(baseName);
			}
			catch
			{
			}

			if (list.TryGetValue(file.Checksum, out filenames))
			{
				ignore = filenames.Contains(baseName) || filenames.Contains(PLACEHOLDER);
			}

			// The exact checksum is checked first, then the wildcard checksum.
			if (!ignore && list.TryGetValue(PLACEHOLDER, out filenames))
			{
				ignore = filenames.Contains(baseName) || filenames.Contains(PLACEHOLDER);
			}

			return ignore;
		}

		public static bool IsEmpty()
		{
			return list == null || list.Count == 0;
		}

		/// <summary>
		/// Reads the ignore list from file
		/// </summary>
		public static void Read(bool forceUpdate = false)
		{
			// The file name is relative, so it resolves against the current working directory.
			if (!Config.useIgnoreList || !File.Exists(IGNORE_FILE))
				return;

			// Already loaded, and we ignore a reload request??? This also ensures that the cached list
			// will not be overwritten by the local list, if no save has been chosen (edited, updated list)
			if ((list.Count > 0 || changed) && !forceUpdate)
				return;

			try
			{
				// A failure part way keeps the entries read so far. Entries loaded here do not
				// mark the list as changed.
				list.Clear();
				using (StreamReader sr = new StreamReader(IGNORE_FILE, GlobalVars.UTF_8_WITH_BOM))
				{
					while (!sr.EndOfStream)
					{
						string[] line = sr.ReadLine().Split('|');
						// Only lines with exactly one '|' are used.
						if (line.Length == 2)
						{
							// Checksums should be 8 chars long, so make sure we read those only
							// But allow placeholder checksums (* as checksum)
							if (line[0] == PLACEHOLDER || line[0].Length == 8)
							{
								// Names are upper-cased to match IgnoreFile, and Add drops
								// duplicates.
								IgnoreList.Add(line[0], line[1].ToUpperInvariant());
							}
						}
					}
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Writes ignore list to file
		/// </summary>
		public static void Save()
		{
			// Rewrites the whole file from memory, and write errors are ignored.
			if (!changed)
				return;

			try
			{
				using (StreamWriter sw = new StreamWriter(IGNORE_FILE, false, GlobalVars.UTF_8_WITH_BOM))
				{
					foreach (KeyValuePair<string, List<string>> kvp in IgnoreList.list)
					{
						foreach (string filename in kvp.Value)
						{
							sw.WriteLine(kvp.Key + "|" + filename);
						}
					}
				}
			}
			catch (Exception)
			{
			}
		}

		public static void AddFile(FileInfo file)
		{
			if (String.IsNullOrWhiteSpace(file.Name) ||
				file.Name.Equals(GlobalVars.FILE_ID_DIZ, StringComparison.OrdinalIgnoreCase))
				return;

			try
			{
				string baseName = Path.GetFileName(file.Name).ToUpperInvariant();
				
				// Add sits before the ||, so it still runs once changed is already true.
				changed = IgnoreList.Add(file.Checksum, baseName) || changed;
			}
			catch
			{
			}
		}

		public static void RemoveFile(FileInfo file)
		{
			if (String.IsNullOrWhiteSpace(file.Name) ||
				file.Name.Equals(GlobalVars.FILE_ID_DIZ, StringComparison.OrdinalIgnoreCase))
				return;

			try
			{
				string baseName = Path.GetFileName(file.Name).ToUpperInvariant();

				// Exists? Then remove
				changed = IgnoreList.Remove(file.Checksum, baseName) || changed;
			}
			catch
			{
			}
		}

		private static bool Add(string checksum, string filename)
		{
			List<string> filenames;
			if (list.TryGetValue(checksum, out filenames))
			{
				// A name already present is not added again. The return value tells whether the
				// list changed.
				if(!filenames.Contains(filename)) {
					filenames.Add(filename);
					return true;
				}

				return false;
			}

			// Doesn't exist -> new entry
			filenames = new List<string>();
			filenames.Add(filename);

			list.Add(checksum, filenames);
			return true;
		}

		private static bool Remove(string checksum, string filename)
		{
			List<string> filenames;
			if (list.TryGetValue(checksum, out filenames) && filenames.Contains(filename))
			{
				// The key is dropped with its last name, so no empty lists remain.
				if (filenames.Count <= 1)
					list.Remove(checksum); 
				else
					filenames.Remove(filename);

				return true;
			}

			return false;
		}
	}
}
