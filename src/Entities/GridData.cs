using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Media;
using System.Windows;
using System.Globalization;

namespace DatScan
{
	/// <summary>
	/// This class is used to store a single grid data line. It represents the content of a single zip file that has been processed within a Comparer/Dat instance.
	/// The data in this class corresponds to the data vaues that are being displayed within a DataGridRowItem, so that different color rendering depending in the match status
	/// can be applied. As a consequence, the GridData stores the colors of the DataGridRowItem.
	/// Use the GridData.Zip field to access the original name of the zip file before any rename.
	/// </summary>
	class GridData
	{
		public bool IsCorrectName { get; set; }         // Is file name correct (only used for displaying within color rendering)
		public int Hitrate { get; set; }                // Recognized / Expected (in percent)

		public int Expected { get; set; }               // Set count
		public int Matched { get; set; }                // Count of files which are present within a Dat
		public int DupeMatched { get; set; }            // Count of files which are not present within a Dat, but are dupes of a Dat file
		public int Missing { get; set; }                // Progress.expected - progress.matched
		public int Recognized { get; set; }             // Matched + DupeMatched
		public int IdenticalSurplus { get; set; }       // Equals Surplus or 0 (only used for detail view)
		public int Surplus { get; set; }                // Progress.recognized - progress.expected

		public string MatchedSet { get; set; }          // Name of the matched Dat if there was a match
		public Brush DisplayColor { get; set; }         // Color of the row within the master grid view
		public Brush StatusColor { get; set; }          // Color of the status cell within the master grid view
		public string StatusDescription { get; set; }   // Translated string of the current status
		
		/// <summary>
		/// Zip and FullPath keep the values from construction, and only CurrentZipName and
		/// CurrentFullPath follow renames. Sorting, the comparer lookups and MarkAsDirty rely on
		/// the originals.
		/// </summary>
		private string FullPath = null;                 // Concatenated string: path + filename of the ZIP file
		private string Zip = null;                      // Filename only of this GridData (this can be different than CurrentZipName, if this instance has been renamed)
		public string CurrentZipName { get; private set; }      // Zip file name that is currently present within this instance
		public string CurrentFullPath { get; private set; }     // Full path + name of the zipfile that is currently present within this instance

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="zipName"></param>
		/// <param name="fullZipPath"></param>
		public GridData(string zipName, string fullZipPath)
		{
			// Original and current values start equal, and Rename changes only the current pair.
			this.Zip = zipName;
			this.CurrentZipName = zipName;
			this.FullPath = fullZipPath;
			this.CurrentFullPath = fullZipPath;
		}

		/// <summary>
		/// Returns the full path of this instance, but returns an empty string if the instance represents a Comparer instance
		/// which didn't match a single file.
		/// This function is used to check if an instance should still be accepted by the comparer after processing, or if
		/// it should be removed from the progress list of the comparer if non of its files matched.
		/// </summary>
		/// <param name="comparer">Comparer that is being using for comparison</param>
		/// <returns>Empty string if the comparer containing the instance didn't match a single file, otherwise full path of the zip file</returns>
		public string GetFullPathForComparer(Comparer comparer)
		{
			if (comparer == null || comparer.result.GetTotalResultCount() == 0)
			{
				return "";
			}
			// Returns the path captured at construction, not the renamed one.
			return this.FullPath;
		}

		/// <summary>
		/// Returns the name of this instance, but returns an empty string if the instance represents a Comparer instance
		/// which didn't match a single file.
		/// This function is used to check if an instance should still be accepted by the comparer after processing, or if
		/// it should be removed from the progress list of the comparer if non of its files matched.
		/// </summary>
		/// <param name="comparer">Comparer that is being using for comparison</param>
		/// <returns>Empty string if the comparer containing the instance didn't match a single file, otherwise name of the zip file</returns>
		public string GetZipNameForComparer(Comparer comparer)
		{
			if (comparer == null || comparer.result.GetTotalResultCount() == 0)
			{
				return "";
			}
			// Returns the name captured at construction, which Rename does not change.
			return this.Zip;
		}

		/// <summary>
		/// This method extracts the ZIP file of this instance into the DosBox test directory.
		/// </summary>
		public bool ExtractToDosBox()
		{
			// The folder is named by the current name's hash cast to uint, so it has no minus
			// sign: -5 becomes 4294967291. String hashes are not guaranteed stable across runs or
			// runtimes, and different names can share a folder.
			string target = Config.dosBoxTestPath + Path.DirectorySeparatorChar + ((uint) CurrentZipName.GetHashCode()).ToString(CultureInfo.InvariantCulture) + Path.DirectorySeparatorChar;
			return Util.ExtractFile(CurrentFullPath, target);
		}
		
		/// <summary>
		/// This method tries to move the ZIP file into a collection folder.
		/// </summary>
		/// <param name="collectionPath">Target folder for the file move operation</param>
		/// <param name="useYearSubfolders">true if the file should be placed into a year subfolder</param>
		public bool MoveToCollection(string collectionPath, bool useYearSubfolders)
		{
			string yearSubfolder = "";
			string filenameWithoutFolder = CurrentZipName;

			if (useYearSubfolders)
			{
				// yearSubfolder is joined directly to the file name below, so it must end in a
				// separator or be empty.
				yearSubfolder = Util.ExtractYearDirectoryFromFilename(filenameWithoutFolder);
				if (!Directory.Exists(collectionPath + Path.DirectorySeparatorChar + yearSubfolder))
				{
					try {
						Directory.CreateDirectory(collectionPath + Path.DirectorySeparatorChar + yearSubfolder);
					} catch {
						// If the year folder cannot be created, the file goes to the collection
						// root instead.
						yearSubfolder = "";
					}
				}
			}

			return Util.MoveFile(CurrentFullPath, collectionPath + Path.DirectorySeparatorChar + yearSubfolder + filenameWithoutFolder);
		}

		/// <summary>
		/// This method tries to move the current ZIP file into another folder.
		/// </summary>
		/// <param name="targetPath">Target folder for the file move operation</param>
		public bool Move(string targetPath)
		{
			// The current name is kept in the target folder. CurrentFullPath is not updated here.
			return Util.MoveFile(this.CurrentFullPath, targetPath + Path.DirectorySeparatorChar + this.CurrentZipName);
		}
		
		/// <summary>
		/// This method tries to copy the current ZIP file into another folder.
		/// </summary>
		/// <param name="targetPath"></param>
		public bool Copy(string targetPath)
		{
			return Util.CopyFile(this.CurrentFullPath, targetPath + Path.DirectorySeparatorChar + this.CurrentZipName);
		}

		/// <summary>
		/// This method tries to take the matched name (set name) and tries to rename the ZIP file without user form input.
		/// </summary>
		/// <returns>true if the renaming attempt was successful</returns>
		public bool FixName()
		{
			// With no set name, or an unmatched status, there is nothing to rename to.
			if (this.MatchedSet == null || this.StatusColor == GlobalVars.COLOR_UNMATCHED)
				return false;

			string newName = this.MatchedSet;
			// Passes manual as false to request the silent automatic rename.
			if (!Rename(newName, false))
				return false;

			return true;
		}

		/// <summary>
		/// This method renames the current ZIP file.
		/// This method automatically updates the displaying of GridData while a rename operation happens.
		/// </summary>
		/// <param name="newName">Target path or rename operation</param>
		/// <param name="manual">flag indicating if the rename operation was done manually, a silent automatic rename is wished</param>
		/// <returns>true if the rename operation was successful</returns>
		public bool Rename(string newName, bool manual = true)
		{
			// Controller attempts to rename or move the file now
			if (!Util.RenameFile(this.CurrentFullPath, this.CurrentZipName, ref newName, manual))
			{
				return false;
			}

			// Assign the new path
			this.CurrentFullPath = this.CurrentFullPath.Substring(0, this.CurrentFullPath.Length - this.CurrentZipName.Length) + newName;
			// This must follow the path update, which cuts by the old name's length. That update
			// assumes the path ends with the name: C:\Dats\Foo.zip minus Foo.zip (7 chars) plus
			// Bar.zip gives C:\Dats\Bar.zip. newName is the value RenameFile left through ref.
			this.CurrentZipName = newName;

			// Update UI
			if (Config.colorResults)
			{
				// Wrong-name is promoted to perfect only when the final name equals MatchedSet,
				// and these lines never revert a colour. The row colour follows only when result
				// colouring is on.
				this.DisplayColor = this.DisplayColor == GlobalVars.COLOR_WRONGNAME && newName == this.MatchedSet ? GlobalVars.COLOR_PERFECT : this.DisplayColor;
			}
			this.StatusColor = this.StatusColor == GlobalVars.COLOR_WRONGNAME && newName == this.MatchedSet ? GlobalVars.COLOR_PERFECT : this.StatusColor;
			this.IsCorrectName = newName == this.MatchedSet;

			return true;
		}

		/// <summary>
		/// This method tries to delete the ZIP file of this instance.
		/// </summary>
		/// <returns>false if the ZIP file could not be deleted</returns>
		public bool Delete()
		{
			return Util.DeleteFile(this.CurrentFullPath);
		}

		/// <summary>
		/// This method tries to run the ZIP file with its default program.
		/// </summary>
		public void Open()
		{
			Util.OpenFile(this.CurrentFullPath);
		}

		/// <summary>
		/// This method opens the folder of the ZIP file within the system's explorer.
		/// </summary>
		public void OpenLocation()
		{
			try
			{
				// Failures are ignored, since opening the folder is best effort.
				Util.OpenDirectory(Path.GetDirectoryName(this.CurrentFullPath));
			}
			catch
			{
			}
		}

		/// <summary>
		/// This method compares two GridData instances to another and return the order.
		/// Used for sorting the grid view by status. innerSortByRating flag can be set to differentiate the ordering
		/// within the same status by match rate.
		/// </summary>
		/// <param name="x">GridData instance to compare to another one</param>
		/// <param name="y">GridData instance to compare against</param>
		/// <param name="innerSortByRating">false if the second level order should be done by zip name</param>
		/// <returns>int indicating how x is related to y</returns>
		public static int CompareStatus(GridData x, GridData y, bool innerSortByRating = false)
		{
			// Same status without rating sort orders by the original Zip name.
			if (x.StatusColor == y.StatusColor && !innerSortByRating)
				return String.CompareOrdinal(x.Zip, y.Zip);

			Brush[] orderColor;
			if (GlobalVars.CurrentCompareMode == GlobalVars.CompareMode.CompareModeVirtual)
			{
				orderColor = new[] {GlobalVars.COLOR_DUPLICATE, GlobalVars.COLOR_WRONGNAME, GlobalVars.COLOR_IRRELEVANT_DIFF, GlobalVars.COLOR_NOSURPLUS, GlobalVars.COLOR_PARTIAL, GlobalVars.COLOR_PERFECT_EXECUTABLES, GlobalVars.COLOR_PERFECT, GlobalVars.COLOR_UNMATCHED, GlobalVars.COLOR_DEFAULT};
			}
			else
			{
				orderColor = new[] { GlobalVars.COLOR_DUPLICATE, GlobalVars.COLOR_WRONGNAME, GlobalVars.COLOR_IRRELEVANT_DIFF, GlobalVars.COLOR_NOSURPLUS, GlobalVars.COLOR_PARTIAL, GlobalVars.COLOR_PERFECT_EXECUTABLES, GlobalVars.COLOR_PERFECT, GlobalVars.COLOR_UNMATCHED, GlobalVars.COLOR_DEFAULT};
			}

			// A brush absent from the list gets -1 and sorts before COLOR_DUPLICATE.
			int orderX = Array.IndexOf(orderColor, x.StatusColor);
			int orderY = Array.IndexOf(orderColor, y.StatusColor);
		
			int compareResult = 0;

			// This is a little killswitch to allow second level sorting using a inner comparison function for chosen rows only
			// First look at the inner sort by rating argument, then at the DataGridRowItem colors to decide
			if (innerSortByRating && orderX == orderY)
			{
				// Within COLOR_NOSURPLUS fewer missing files come first, and within COLOR_PARTIAL
				// a higher hitrate comes first. Other statuses leave compareResult at 0.
				if (x.StatusColor == GlobalVars.COLOR_NOSURPLUS)
				{
					// Order this region by missing count
					compareResult = x.Missing.CompareTo(y.Missing);
				}

				if (x.StatusColor == GlobalVars.COLOR_PARTIAL)
				{
					// Order this region by hitrate (higher first)
					compareResult = y.Hitrate.CompareTo(x.Hitrate);
				}
			}

			// A tie falls back to the status order, then the original name.
			if(compareResult != 0)
				return compareResult;

			compareResult = orderX.CompareTo(orderY);
			if (compareResult != 0)
				return compareResult;

			return String.CompareOrdinal(x.Zip, y.Zip);
		}

		/// <summary>
		/// This method opens the name and size file within the ZIP file of this GridData.
		/// </summary>
		/// <param name="detailGridData">detail grid data that references to a file within the ZIP of this GridData</param>
		public void OpenZipContent(DetailGridData detailGridData)
		{
			// Only rows with their own archive entry can be opened, and a null row is ignored.
			if (detailGridData == null || !detailGridData.FileExistsInZip())
				return;

			Util.OpenZipContent(this.CurrentFullPath, detailGridData.Filename);
		}

		/// <summary>
		/// This method deletes the name and size file within the ZIP file of this GridData.
		/// </summary>
		/// <param name="detailGridData">detail grid data that references to a file within the ZIP of this GridData</param>
		/// <returns></returns>
		public bool DeleteZipContent(DetailGridData detailGridData)
		{
			// Only rows with their own archive entry can be deleted. Null or missing rows return
			// false.
			if (detailGridData == null || !detailGridData.FileExistsInZip())
				return false;

			return Util.DeleteZipContent(this.CurrentFullPath, detailGridData.Filename);
		}

		/// <summary>
		/// This method marks the current instance of GridData as dirty within the comparer.
		/// Use this method when the content changed within this instance.
		/// </summary>
		/// <param name="comparer">Comparer instance that contains this GridData</param>
		public void MarkAsDirty(Comparer comparer)
		{
			// Sends both the original and the current path. comparer must not be null.
			comparer.result.AddDirtyZip(this.FullPath, CurrentFullPath);
		}

		/// <summary>
		/// This returns the content of this instance as csv string to be written to a file
		/// </summary>
		/// <returns>CSV line of this instance</returns>
		internal string ToCsvString()
		{
			// The column order is name, hitrate, expected, matched, dupe-matched, missing,
			// recognized, surplus, identical surplus, set. TrimEnd strips the separators of every
			// empty trailing field, so with no MatchedSet the line ends after IdenticalSurplus.
			string linestr = "";
			linestr += this.CurrentZipName + Thread.CurrentThread.CurrentCulture.TextInfo.ListSeparator;
			linestr += this.Hitrate.ToString(CultureInfo.InvariantCulture) + Thread.CurrentThread.CurrentCulture.TextInfo.ListSeparator;
			linestr += this.Expected.ToString(CultureInfo.InvariantCulture) + Thread.CurrentThread.CurrentCulture.TextInfo.ListSeparator;
			linestr += this.Matched.ToString(CultureInfo.InvariantCulture) + Thread.CurrentThread.CurrentCulture.TextInfo.ListSeparator;
			linestr += this.DupeMatched.ToString(CultureInfo.InvariantCulture) + Thread.CurrentThread.CurrentCulture.TextInfo.ListSeparator;
			linestr += this.Missing.ToString(CultureInfo.InvariantCulture) + Thread.CurrentThread.CurrentCulture.TextInfo.ListSeparator;
			linestr += this.Recognized.ToString(CultureInfo.InvariantCulture) + Thread.CurrentThread.CurrentCulture.TextInfo.ListSeparator;
			linestr += this.Surplus.ToString(CultureInfo.InvariantCulture) + Thread.CurrentThread.CurrentCulture.TextInfo.ListSeparator;
			linestr += this.IdenticalSurplus.ToString(CultureInfo.InvariantCulture) + Thread.CurrentThread.CurrentCulture.TextInfo.ListSeparator;
			linestr += this.MatchedSet + Thread.CurrentThread.CurrentCulture.TextInfo.ListSeparator;
			
			return linestr.TrimEnd(Thread.CurrentThread.CurrentCulture.TextInfo.ListSeparator.ToCharArray());
		}
	}
}
