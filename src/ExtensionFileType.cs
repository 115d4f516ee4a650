/*
 * Lists file-kind categories; Unknown is first, so it is the default value.
 */
namespace DatScan
{
	enum ExtensionFileType
	{
		Unknown,

		Executable,

		Document,

		Archive,

		WindowsFile,

		SourceCode,

		BasicSourceCode,

		Batch,

		DiskImage,

		DiscImage,

		Cart,

		AudioInterfaceLibrary
	}
}
