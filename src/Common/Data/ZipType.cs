/*
 * Lists the kinds of zip being classified; Default is the zero value.
 */
namespace DatScan
{
	enum ZipType
	{
		Default,

		Executable,

		ExecutableWithWindowsFiles,

		Document,

		SourceCode,

		Basic,

		Archive,

		DiskImage,

		Batch,

		DiscImage,

		Cart
	}
}
