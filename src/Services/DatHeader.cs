/*
 * Header data for a dat file. DatHeaderDialog edits the seven text fields, shows SetCount
 * read-only and never touches SetsPerYear.
 */
using System;

namespace DatScan
{
	public class DatHeader
	{
		public string Name { get; set; }
		public string Description { get; set; }
		public string Version { get; set; }
		public string Date { get; set; }
		public string Author { get; set; }
		public string Homepage { get; set; }
		public string Comment { get; set; }
		public int SetCount { get; set; }
		public string SetsPerYear { get; set; }
	}
}
