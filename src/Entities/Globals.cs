/*
 * Shared constants and mutable state: brushes marking set-level and file-level match states and
 * the dat views, score weights, score and compare modes, the FILE_ID.DIZ name, pattern tokens and
 * a UTF-8 encoding with a BOM. Two fields change at run time, the compare mode and the status
 * filter list, and several classes read and write them.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace DatScan
{
	static class GlobalVars
	{
		/// <summary>
		/// Status logic compares these brushes with == against a row's StatusColor or
		/// DetailColorStatus, so each field acts as a state tag and not just a colour.
		/// </summary>
		public static readonly Brush COLOR_DEFAULT = SystemColors.WindowBrush;
		public static readonly Brush COLOR_PERFECT = Brushes.LimeGreen;
		public static readonly Brush COLOR_PERFECT_EXECUTABLES = Brushes.Gold;
		public static readonly Brush COLOR_DUPLICATE = Brushes.Orange;
		public static readonly Brush COLOR_WRONGNAME = Brushes.YellowGreen;
		public static readonly Brush COLOR_IRRELEVANT_DIFF = Brushes.LawnGreen;
		public static readonly Brush COLOR_NOSURPLUS = Brushes.LightBlue;
		public static readonly Brush COLOR_PARTIAL = Brushes.LightSalmon;
		public static readonly Brush COLOR_UNMATCHED = Brushes.LightCoral;
		
		public static readonly Brush COLOR_FILE_PERFECT = Brushes.LimeGreen;
		public static readonly Brush COLOR_FILE_WRONGNAME = Brushes.YellowGreen;
		public static readonly Brush COLOR_FILE_OLDERDATE = Brushes.Yellow;
		public static readonly Brush COLOR_FILE_KNOWN = Brushes.DarkSalmon;
		public static readonly Brush COLOR_FILE_MATCHBYNAME = Brushes.Orange;
		public static readonly Brush COLOR_FILE_SURPLUS = Brushes.LightSalmon;
		public static readonly Brush COLOR_FILE_MISSING = Brushes.OrangeRed;
		public static readonly Brush COLOR_FILE_UNMATCHED = Brushes.LightCoral;
		public static readonly Brush COLOR_FILE_DUPEMATCHED = Brushes.Coral;
		public static readonly Brush COLOR_FILE_SURPLUSDUPE = Brushes.Salmon;
		public static readonly Brush COLOR_FILE_IGNORED = Brushes.IndianRed;

		public static readonly Brush COLOR_DAT_VIEW_MAIN = Brushes.LightCyan;
		public static readonly Brush COLOR_DAT_VIEW_DETAIL = Brushes.LightBlue;
		
		public const int WEIGHTED_SCORE_DEFAULT = 1;
		/// <summary>
		/// An executable weighs five times the default weight of 1.
		/// </summary>
		public const int WEIGHTED_SCORE_EXECUTABLES = 5;
		
		public const int SCORE_MODE_COUNT = 3;
		public enum ScoreMode { ScoreModeAll=0, ScoreModeCount=1, ScoreModeSize=2, ScoreModeWeight=3 };
		public enum CompareMode { CompareModeDat=0, CompareModeVirtual=1 };
		
		/// <summary>
		/// IgnoreList.AddFile and RemoveFile skip a file with this name, ignoring case.
		/// </summary>
		public const string FILE_ID_DIZ = "FILE_ID.DIZ";
		
		/// <summary>
		/// GridData.CompareStatus reads this to pick its status order. It starts in dat mode.
		/// </summary>
		public static CompareMode CurrentCompareMode = CompareMode.CompareModeDat;
			
		/// <summary>
		/// StatusFilterDialog preselects these items, and on OK clears and refills this same list,
		/// so every holder of it sees the change.
		/// </summary>
		public static List<StatusItem> FilteredStatuses = new List<StatusItem>();

		public const string PATTERN_VARIABLE_NAME = ":name:";
		public const string PATTERN_VARIABLE_NAME_SUBTITLE_FIX = ":name_fix_subtitle:";
		public const string PATTERN_VARIABLE_YEAR = ":year:";

		public const string PATTERN_VARIABLE_TAG_SPACE = ":tag_space:";
		public const string PATTERN_VARIABLE_TAGS = ":tags:";
		public const string PATTERN_VARIABLE_TAGS_WITH_SPACES = ":tags_with_spaces:";

		public const string PATTERN_VARIABLE_SOFT_TAG_SPACE = ":soft_tag_space:";
		public const string PATTERN_VARIABLE_SOFT_TAGS = ":soft_tags:";
		public const string PATTERN_VARIABLE_SOFT_TAGS_WITH_SPACES = ":soft_tags_with_spaces:";

		public const string PATTERN_VARIABLE_COMPANIES = ":companies:";
		public const string PATTERN_VARIABLE_GENRES = ":genres:";

		public const string PATTERN_VARIABLE_VERIFIED = ":verified:";
		public const string PATTERN_VARIABLE_VERIFIED_WITH_SPACE = ":verified_with_space:";

		/// <summary>
		/// The true argument makes writers emit a BOM. IgnoreList reads and writes its file with
		/// this encoding.
		/// </summary>
		public static readonly System.Text.Encoding UTF_8_WITH_BOM = new System.Text.UTF8Encoding(true);
	}
}
