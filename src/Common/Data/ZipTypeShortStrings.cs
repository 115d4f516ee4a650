/*
 * Holds a short uppercase label for each ZipType member, in constants named the same as those
 * members.
 */
namespace DatScan
{
	public class ZipTypeShortStrings
	{
		/// <summary>
		/// As const fields, these values are copied into calling assemblies at build time, so
		/// changing one needs those callers rebuilt.
		/// </summary>
		public const string Default = "FILE";

		public const string Executable = "DOS";

		public const string ExecutableWithWindowsFiles = "WIN";

        public const string Document = "DOC";

        public const string SourceCode = "SRC";

        public const string Basic = "BAS";

		public const string Archive = "ARC";

		public const string DiskImage = "IMG";

		public const string Batch = "BAT";

		public const string DiscImage = "DISC";

		public const string Cart = "CART";
	}
}
