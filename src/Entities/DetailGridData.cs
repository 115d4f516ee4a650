using System;
using System.Windows.Media;

namespace DatScan
{
	/// <summary>
	/// One file row of the detail view. Its state is held in DetailColorStatus, compared by
	/// reference against the GlobalVars brushes, so rows must be given those exact instances.
	/// </summary>
	class DetailGridData
	{
		public string DatFilename { get; set; }
		public string Filetype { get; set; }
		public string Checksum { get; set; }
		public DateTime DatDate { get; set; }
		public DateTime Date { get; set; }
		public int Size { get; set; }
		public string Status { get; set; }
		public bool IsCorrectName { get; set; }
		public string Filename { get; set; }
		public string OtherSets { get; set; }
		public Brush DetailColorDisplay { get; set; }
		public Brush DetailColorStatus { get; set; }

		/// <summary>
		/// This method returns if a file exists within the corresponding ZIP.
		/// </summary>
		/// <returns>false if the file is missing or only matched as a dupe</returns>
		public bool FileExistsInZip()
		{
			// Missing and dupe-matched rows have no entry of their own in the archive, so Filename
			// must not be used to open or delete one.
			return DetailColorStatus != GlobalVars.COLOR_FILE_MISSING && DetailColorStatus != GlobalVars.COLOR_FILE_DUPEMATCHED;
		}

		/// <summary>
		/// This method returns a boolean indicating if the file within the current row is states to be deleted.
		/// This function is used for the UI to display additional buttons.
		/// </summary>
		/// <returns>true if the current file is deleteable within a ZIP</returns>
		public bool AllowFileDeletion()
		{
			return DetailColorStatus == GlobalVars.COLOR_FILE_UNMATCHED
				|| DetailColorStatus == GlobalVars.COLOR_FILE_SURPLUS
				|| DetailColorStatus == GlobalVars.COLOR_FILE_KNOWN
				|| DetailColorStatus == GlobalVars.COLOR_FILE_SURPLUSDUPE;
		}

		/// <summary>
		/// This method returns if a file is eligible for identification via SHA1 fingerprinting.
		/// Currently always returns true.
		/// </summary>
		/// <returns>always true</returns>
		public bool AllowIdentification()
		{
			return true;
		}

		/// <summary>
		/// Returns a specially constructed FileInfo instance representing the current file.
		/// If the name of this instance represents an archived file (within a ZIP), it will be replaced
		/// by its dat file name.
		/// </summary>
		/// <returns>FileInfo instance referring to the file in this instance.</returns>
		public FileInfo GetAsSimpleFile()
		{
			// Size is passed as 0, and only name and checksum come from this row. Rows without an
			// archive entry take DatFilename instead.
			FileInfo file = new FileInfo(this.Filename, this.Checksum, 0);

			// If the filename of this instance does not exist within a ZIP, take dat file name instead!
			if(!FileExistsInZip())
				file.Name = this.DatFilename;

			return file;
		}
	}
}
