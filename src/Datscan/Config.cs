/*
 * Holds application-wide settings as static members and moves them to and from config.xml in the
 * working directory. Read walks the XML in one fixed element order with an XmlReader. Write loads
 * the existing document, replaces the text of each named element, then truncates the file and
 * saves it. Either method shows an error and shuts the application down on any exception. The
 * remaining helpers derive the current dat file, plus the additions.dat and merged.dat paths, from
 * the datset, alternate dat and main dat settings.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.IO;
using System.Linq;
using System.Xml;
using System.Reflection;
using System.Globalization;

namespace DatScan
{
	internal static class Config
	{
		/// <summary>
		/// File name used when no main dat path is set; it is resolved next to the executing
		/// assembly.
		/// </summary>
		public const string DEFAULT_DAT_FILE = "TDCUTF8.DAT";

		/// <summary>
		/// Computed on first need by GetCurrentDatFilePath and reused afterwards.
		/// </summary>
		private static string defaultDatFilepath;
		
		public static bool CommandLineMode = false;

		public static string scanPath { get; set; }
		public static string dosBoxTestPath { get; set; }
		public static string collectionPath { get; set; }
		public static string alternateCollectionPath { get; set; }
		public static string lastMoveCopyPath { get; set; }
		public static bool collectionHasYears { get; set; }
		public static bool alternateCollectionHasYears { get; set; }

		public static string datFilePath { get; set; }
		public static string alternateDatFilePath { get; set; }
		public static bool useAlternateDatFile { get; set; }

		public static string datsetPath { get; set; }
		public static bool useDatset { get; set; }
		public static string renamePattern { get; set; }
		public static GlobalVars.ScoreMode scoreMode { get; set; }
		/// <summary>
		/// Stored in the file as one '|'-joined string. Read appends to this collection without
		/// clearing it.
		/// </summary>
		public static ObservableCollection<string> lastUsedPaths = new ObservableCollection<string>();

		public static bool searchRecursively { get; set; }
		public static bool alwaysMatchBestMatch { get; set; }
		public static bool useIonicZip { get; set; }
		public static bool includePathNamesInSortForDatCreation { get; set; }
		public static bool useIgnoreList { get; set; }
		public static bool onlyCompareExecutableFiles { get; set; }
		public static bool ignoreNonExecutableFiles { get; set; }
		public static bool mergeMatchingFileNames { get; set; }
		public static bool hideOriginalsInDuplicateMode { get; set; }
		/// <summary>
		/// These thresholds have private setters; in this class only Read assigns them, and Write
		/// saves them back unchanged.
		/// </summary>
		public static int duplicateModeRateThreshold { get; private set; }
		public static int datModeRateThreshold { get; private set; }
		public static int datModeLowCountLimit { get; private set; }
		public static int datModeLowCountRateThreshold { get; private set; }

		public static bool colorResults { get; set; }
		public static bool automaticallySortByStatus { get; set; }
		public static bool suppressDatMessages { get; set; }

		/// <summary>
		/// XmlReader is forward-only, so config.xml must list its elements in exactly this order.
		/// Each named ReadElementContentAs call throws when the current element has another name or
		/// its text cannot be converted, and that lands in the catch. Values read before the
		/// failure stay set.
		/// </summary>
		public static void Read()
		{
			const string xmlFilePath = "config.xml";

			try
			{
				using (FileStream fileStream = new FileStream(xmlFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					var xr = XmlReader.Create(fileStream, new XmlReaderSettings() { IgnoreWhitespace = true, IgnoreComments = true });
					// One pass through the body consumes the whole config element, so the next
					// Read reaches the end of the document and ends the loop.
					while (xr.Read())
					{
						xr.MoveToContent();
						xr.ReadStartElement("config");

						scanPath = xr.ReadElementContentAsString("scanpath", "");

						dosBoxTestPath = xr.ReadElementContentAsString("dosboxtestpath", "");

						collectionPath = xr.ReadElementContentAsString("collectionpath", "");

						alternateCollectionPath = xr.ReadElementContentAsString("altcollectionpath", "");

						lastMoveCopyPath = xr.ReadElementContentAsString("lastmovecopypath", "");

						// Boolean elements need XML Schema text ("true", "false", "1" or "0"),
						// which is why Write lowercases them.
						collectionHasYears = xr.ReadElementContentAsBoolean("collectionhasyears", "");

						alternateCollectionHasYears = xr.ReadElementContentAsBoolean("altcollectionhasyears", "");

						searchRecursively = xr.ReadElementContentAsBoolean("recursive", "");

						colorResults = xr.ReadElementContentAsBoolean("color", "");

						alwaysMatchBestMatch = xr.ReadElementContentAsBoolean("alwaysmatch", "");

						useIonicZip = xr.ReadElementContentAsBoolean("dotnetzip", "");

						includePathNamesInSortForDatCreation = xr.ReadElementContentAsBoolean("sortdatwithpathnames", "");
						datFilePath = xr.ReadElementContentAsString("maindatpath", "");

						alternateDatFilePath = xr.ReadElementContentAsString("alternatedatpath", "");
						useAlternateDatFile = xr.ReadElementContentAsBoolean("usealternatedat", "");

						datsetPath = xr.ReadElementContentAsString("datsetpath", "");
						useDatset = xr.ReadElementContentAsBoolean("usedatset", "");

						useIgnoreList = xr.ReadElementContentAsBoolean("useignorelist", "");
						automaticallySortByStatus = xr.ReadElementContentAsBoolean("sortautomatically", "");

						// The switch is case-sensitive; "count", an empty value or anything
						// unrecognized, such as "Size", becomes the count mode.
						switch (xr.ReadElementContentAsString("scoremode", ""))
						{
							case "size":
								scoreMode = GlobalVars.ScoreMode.ScoreModeSize;
								break;
							case "weight":
								scoreMode = GlobalVars.ScoreMode.ScoreModeWeight;
								break;
							case "all":
								scoreMode = GlobalVars.ScoreMode.ScoreModeAll;
								break;
							case "count":
							default:
								scoreMode = GlobalVars.ScoreMode.ScoreModeCount;
								break;
						}

						onlyCompareExecutableFiles = xr.ReadElementContentAsBoolean("onlycompareexecutables", "");

						ignoreNonExecutableFiles = xr.ReadElementContentAsBoolean("ignorenonexecutables", "");

						mergeMatchingFileNames = xr.ReadElementContentAsBoolean("matchfilesbyname", "");

						hideOriginalsInDuplicateMode = xr.ReadElementContentAsBoolean("hideoriginals", "");

						suppressDatMessages = xr.ReadElementContentAsBoolean("suppressdatmessages", "");

						renamePattern = xr.ReadElementContentAsString("renamepattern", "");

						// Blank pieces are dropped: "C:\a||C:\b| " adds two entries.
						foreach (string lastUsedPath in xr.ReadElementContentAsString("lastusedpaths", "").Split('|').ToList())
						{
							if (!string.IsNullOrWhiteSpace(lastUsedPath))
							{
								lastUsedPaths.Add(lastUsedPath);
							}
						}

						// Integers must parse as xs:int; anything else throws and triggers the
						// shutdown path.
						duplicateModeRateThreshold = xr.ReadElementContentAsInt("duplicatemoderate", "");
						datModeRateThreshold = xr.ReadElementContentAsInt("datmoderate", "");
						datModeLowCountLimit = xr.ReadElementContentAsInt("datmodelowcountlimit", "");
						datModeLowCountRateThreshold = xr.ReadElementContentAsInt("datmodelowcountrate", "");

						xr.MoveToContent();
						xr.ReadEndElement();
					}

					xr.Close();
					fileStream.Close();
				}
			}
			catch (Exception)
			{
				// Covers a missing or locked file as well as malformed content; the application
				// cannot continue without its settings.
				MessageBox.Show(Properties.Resources.ConfigCouldNotBeRead, Properties.Resources.Error);
				Application.Current.Shutdown();
			}
		}

		/// <summary>
		/// Editing the loaded document keeps elements this class does not manage, and the existing
		/// order Read depends on. Each element must already exist as a direct child of the root,
		/// since SelectSingleNode returns null for a missing one and the resulting exception ends
		/// in the catch.
		/// </summary>
		public static void Write()
		{
			XmlDocument xDoc = new XmlDocument();

			try
			{
				const string xmlFilePath = "config.xml";

				using (FileStream fileStream = new FileStream(xmlFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					xDoc.Load(fileStream);

					fileStream.Close();
				}

				XmlNode configurationVariableNode = xDoc.DocumentElement;

				configurationVariableNode.SelectSingleNode("scanpath").InnerText = scanPath;
				configurationVariableNode.SelectSingleNode("dosboxtestpath").InnerText = dosBoxTestPath;
				configurationVariableNode.SelectSingleNode("collectionpath").InnerText = collectionPath;
				configurationVariableNode.SelectSingleNode("altcollectionpath").InnerText = alternateCollectionPath;
				configurationVariableNode.SelectSingleNode("lastmovecopypath").InnerText = lastMoveCopyPath;
				configurationVariableNode.SelectSingleNode("collectionhasyears").InnerText = ConvertBoolToLowerString(collectionHasYears);
				configurationVariableNode.SelectSingleNode("altcollectionhasyears").InnerText = ConvertBoolToLowerString(alternateCollectionHasYears);
				configurationVariableNode.SelectSingleNode("recursive").InnerText = ConvertBoolToLowerString(searchRecursively);
				configurationVariableNode.SelectSingleNode("color").InnerText = ConvertBoolToLowerString(colorResults);
				configurationVariableNode.SelectSingleNode("alwaysmatch").InnerText = ConvertBoolToLowerString(alwaysMatchBestMatch);
				configurationVariableNode.SelectSingleNode("dotnetzip").InnerText = ConvertBoolToLowerString(useIonicZip);
				configurationVariableNode.SelectSingleNode("sortdatwithpathnames").InnerText = ConvertBoolToLowerString(includePathNamesInSortForDatCreation);
				configurationVariableNode.SelectSingleNode("maindatpath").InnerText = datFilePath;
				configurationVariableNode.SelectSingleNode("alternatedatpath").InnerText = alternateDatFilePath;
				configurationVariableNode.SelectSingleNode("usealternatedat").InnerText = ConvertBoolToLowerString(useAlternateDatFile);
				configurationVariableNode.SelectSingleNode("datsetpath").InnerText = datsetPath;
				configurationVariableNode.SelectSingleNode("usedatset").InnerText = ConvertBoolToLowerString(useDatset);
				configurationVariableNode.SelectSingleNode("useignorelist").InnerText = ConvertBoolToLowerString(useIgnoreList);
				configurationVariableNode.SelectSingleNode("sortautomatically").InnerText = ConvertBoolToLowerString(automaticallySortByStatus);

				// Writes the same strings Read accepts, so a saved score mode reads back
				// unchanged.
				string scoreModeString;
				switch (scoreMode)
				{
					case GlobalVars.ScoreMode.ScoreModeCount:
						scoreModeString = "count";
						break;
					case GlobalVars.ScoreMode.ScoreModeSize:
						scoreModeString = "size";
						break;
					case GlobalVars.ScoreMode.ScoreModeWeight:
						scoreModeString = "weight";
						break;
					case GlobalVars.ScoreMode.ScoreModeAll:
						scoreModeString = "all";
						break;
					default:
						scoreModeString = "count";
						break;
				}

				configurationVariableNode.SelectSingleNode("scoremode").InnerText = scoreModeString;

				configurationVariableNode.SelectSingleNode("onlycompareexecutables").InnerText = ConvertBoolToLowerString(onlyCompareExecutableFiles);

				configurationVariableNode.SelectSingleNode("ignorenonexecutables").InnerText = ConvertBoolToLowerString(ignoreNonExecutableFiles);

				configurationVariableNode.SelectSingleNode("matchfilesbyname").InnerText = ConvertBoolToLowerString(mergeMatchingFileNames);

				configurationVariableNode.SelectSingleNode("hideoriginals").InnerText = ConvertBoolToLowerString(hideOriginalsInDuplicateMode);

				configurationVariableNode.SelectSingleNode("suppressdatmessages").InnerText = ConvertBoolToLowerString(suppressDatMessages);

				configurationVariableNode.SelectSingleNode("renamepattern").InnerText = renamePattern;

				// Mirrors the '|' split in Read. A path that contains '|' would be split into
				// pieces on the next Read.
				string lastUsedPathsText = string.Join("|", lastUsedPaths);
				configurationVariableNode.SelectSingleNode("lastusedpaths").InnerText = lastUsedPathsText;

				configurationVariableNode.SelectSingleNode("duplicatemoderate").InnerText = ConvertIntToString(duplicateModeRateThreshold);
				configurationVariableNode.SelectSingleNode("datmoderate").InnerText = ConvertIntToString(datModeRateThreshold);
				configurationVariableNode.SelectSingleNode("datmodelowcountlimit").InnerText = ConvertIntToString(datModeLowCountLimit);
				configurationVariableNode.SelectSingleNode("datmodelowcountrate").InnerText = ConvertIntToString(datModeLowCountRateThreshold);

				// FileMode.Open does not truncate, so without emptying the file first, a shorter
				// document would leave old trailing bytes behind and corrupt the XML.
				File.WriteAllText(xmlFilePath, string.Empty);
				using (FileStream fileStream = new FileStream(xmlFilePath, FileMode.Open, FileAccess.Write, FileShare.Read))
				{
					xDoc.Save(fileStream);
					fileStream.Close();
				}
			}
			catch (Exception)
			{
				MessageBox.Show(Properties.Resources.ConfigNotAccessible, Properties.Resources.Error);
				Application.Current.Shutdown();
			}
		}

		/// <summary>
		/// Precedence is datset, then alternate dat, then main dat. In datset mode the result is
		/// additions.dat inside the datset folder. Only when allowDefaultDat is true and the main
		/// path is blank does the default file next to the assembly come back.
		/// </summary>
		public static string GetCurrentDatFilePath(bool allowDefaultDat = false)
		{
			if (useDatset)
			{
				return datsetPath + Path.DirectorySeparatorChar + "additions.dat";
			}
			else if (useAlternateDatFile)
			{
				return alternateDatFilePath;
			}
			else
			{
				if (allowDefaultDat && string.IsNullOrWhiteSpace(datFilePath))
				{
					if (string.IsNullOrEmpty(defaultDatFilepath))
					{
						try
						{
							// CodeBase is a URI; LocalPath turns it into a file path, and
							// GetDirectoryName strips the assembly file name.
							defaultDatFilepath = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath)
								+ Path.DirectorySeparatorChar + DEFAULT_DAT_FILE;
						}
						catch
						{
							// On failure nothing is cached, so the next call tries again.
							return " ";
						}
					}

					return defaultDatFilepath;
				}

				return datFilePath;
			}
		}

		/// <summary>
		/// In datset mode the datset folder itself is returned. Otherwise the current dat path,
		/// with the default allowed, is cut at its last separator: "C:\dats\main.dat" gives
		/// "C:\dats". A path with no separator is returned whole.
		/// </summary>
		private static string GetCurrentDatDirectory()
		{
			string datFileDirectory = useDatset ? datsetPath : "";

			if (!useDatset)
			{
				string datFilePath = GetCurrentDatFilePath(true);
				datFileDirectory = datFilePath;
				int lastBackslashPos = datFilePath.LastIndexOf(Path.DirectorySeparatorChar);
				if (lastBackslashPos >= 0 && lastBackslashPos < datFilePath.Length)
				{
					datFileDirectory = datFilePath.Substring(0, lastBackslashPos);
				}
			}

			return datFileDirectory;
		}

		/// <summary>
		/// In datset mode this equals GetCurrentDatFilePath's result, since both point to
		/// additions.dat in the datset folder.
		/// </summary>
		public static string GetAdditionalDatFilePath()
		{
			return GetCurrentDatDirectory() + Path.DirectorySeparatorChar + "additions.dat";
		}

		public static string GetMergedDatFilePath()
		{
			return GetCurrentDatDirectory() + Path.DirectorySeparatorChar + "merged.dat";
		}

		/// <summary>
		/// Convert gives "True"/"False"; lowercasing is required because XmlConvert's boolean
		/// parsing in Read is case-sensitive.
		/// </summary>
		private static string ConvertBoolToLowerString(bool thebool)
		{
			return Convert.ToString(thebool, CultureInfo.InvariantCulture).ToLowerInvariant();
		}

		/// <summary>
		/// Invariant culture keeps the digits plain regardless of locale, so
		/// ReadElementContentAsInt can parse them back.
		/// </summary>
		private static string ConvertIntToString(int theint)
		{
			return Convert.ToString(theint, CultureInfo.InvariantCulture);
		}
	}
}
