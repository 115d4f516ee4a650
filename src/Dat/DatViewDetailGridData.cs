/*
 * One row of a set's detail grid; Dat.GetDatViewDetailGridDataList builds one per file in the set.
 */
using System;
using System.Windows.Media;

namespace DatScan
{
    internal class DatViewDetailGridData
    {
        public string Filename { get; set; }

        public string Filetype { get; set; }

        public string CRC { get; set; }

        public DateTime Date { get; set; }

        public int Size { get; set; }

        /// <summary>
        /// Either the detail colour or the default, depending on Config.colorResults.
        /// </summary>
        public Brush Color { get; set; }
    }
}
