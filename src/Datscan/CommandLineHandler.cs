using System;
using System.IO;
using System.Linq;

namespace DatScan
{
	/// <summary>
	/// Writes a dat from scanned folders when DatScan is started with arguments.
	/// </summary>
	static class CommandLineHandler
	{
		/// <summary>
		/// Handles the command line: DatScan.exe &lt;dat to write&gt; &lt;folder&gt; [&lt;folder&gt;...]
		/// </summary>
		/// <param name="args">The arguments.</param>
		public static void HandleCommand(string[] args)
		{
			if (args.Length < 2 || !args.Skip(1).All(Directory.Exists))
			{
				Console.WriteLine("Usage: DatScan.exe <dat to write> <folder> [<folder>...]");
				return;
			}

			DatDefinition datDefinition = new DatDefinition();
			datDefinition.targetPath = args[0];
			datDefinition.paths.AddRange(args.Skip(1));
			datDefinition.header.Name = Path.GetFileNameWithoutExtension(args[0]);
			datDefinition.header.Author = "DatScan";
			datDefinition.header.Date = DateTime.Now.ToShortDateString();

			Config.Read();
			DirectoryScanner scanner = new DirectoryScanner(datDefinition.paths, null);
			scanner.Scan();

			if (new DatWriter(scanner, null, datDefinition.header).CreateDat(datDefinition.targetPath))
			{
				Console.WriteLine("Dat written to " + datDefinition.targetPath);
			}
			else
			{
				Console.WriteLine("The dat could not be written to " + datDefinition.targetPath);
			}
		}
	}
}
