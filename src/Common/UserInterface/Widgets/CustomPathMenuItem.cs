/*
 * A WPF menu item that also carries a path's index, name and location.
 */
using System.Windows.Controls;

namespace DatScan
{
	public class CustomPathMenuItem : MenuItem
	{
		public int PathIndex { get; set; }
		public string PathName { get; set; }
		public string PathPath { get; set; }
	}
}
