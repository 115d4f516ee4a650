/*
 * Row for the main dat view grid, holding a set's name, year, count, colour and descriptive
 * fields. Only Set, Year and Count reach the CSV export.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Media;

namespace DatScan
{
	class DatViewMainGridData
	{
		public string Set { get; set; }
		public int Year { get; set; }
		public int Count { get; set; }
		public Brush Color { get; set; }

		public string Companies { get; set; }
		public string DatFile { get; set; }
		public List<string> Tags { get; set; }
		public List<string> SoftTags { get; set; }
		public string Genres { get; set; }
		public string YearText { get; set; }
		public bool Verified { get; set; }
		public string Name { get; set; }

		/// <summary>
		/// This returns the content of this instance as csv string to be written to a file
		/// </summary>
		/// <returns>CSV line of this instance</returns>
		internal string ToCsvString()
		{
			string linestr = "";
			linestr += this.Set + Thread.CurrentThread.CurrentCulture.TextInfo.ListSeparator;
			linestr += this.Year.ToString(CultureInfo.InvariantCulture) + Thread.CurrentThread.CurrentCulture.TextInfo.ListSeparator;
			linestr += this.Count.ToString(CultureInfo.InvariantCulture) + Thread.CurrentThread.CurrentCulture.TextInfo.ListSeparator;
			// Each field is followed by the current culture's list separator, then trailing
			// separator characters are trimmed. For example, "abc", 1993 and 4 with ";" give
			// "abc;1993;4;", which becomes "abc;1993;4". Numbers use invariant digits.
			return linestr.TrimEnd(Thread.CurrentThread.CurrentCulture.TextInfo.ListSeparator.ToCharArray());
		}
	}
}
