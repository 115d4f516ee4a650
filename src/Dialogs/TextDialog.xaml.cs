using System.Windows;
using System.Windows.Controls;

namespace DatScan
{
	/// <summary>
	/// Interaction logic for TextDialog.xaml
	/// </summary>
	public partial class TextDialog : Window
	{
		/// <summary>
		/// There is no behaviour here beyond loading the markup.
		/// </summary>
		public TextDialog()
		{
			InitializeComponent();
		}
	}
}
