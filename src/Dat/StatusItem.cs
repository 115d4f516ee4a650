/*
 * Status text paired with the brush to show it in; both are settable only inside the struct.
 */
using System.Windows;
using System.Windows.Media;

namespace DatScan
{
    internal struct StatusItem
    {
        public string Description { get; private set; }
        public Brush Color { get; private set; }

        /// <summary>
        /// Calling this() zero-initializes the struct so its auto-properties can be assigned here.
        /// </summary>
        public StatusItem(string description, Brush color) : this()
        {
            Description = description;
            Color = color;
        }
    }
}
