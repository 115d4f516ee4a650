/*
 * Modal editor for a DatHeader. On load it copies the header's fields into text boxes and applies
 * the read-only state. OK writes the seven text fields back into the same header object and closes
 * with true, while Cancel closes with false and leaves the header unchanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;

namespace DatScan
{
	/// <summary>
	/// Interaction logic for DatHeaderDialog.xaml
	/// </summary>
	public partial class DatHeaderDialog : Window
	{
		/// <summary>
		/// The header being edited. When the caller passes an object, OK writes into that same
		/// instance; when null is passed, the fresh header is reachable only through this field.
		/// </summary>
		public DatHeader datHeader = null;
		/// <summary>
		/// When true, this locks the text boxes, blocks write-back and drops the set-count note;
		/// the constructor always sets it false.
		/// </summary>
		private bool readOnly = false;

		public DatHeaderDialog(ref DatHeader datHeader)
		{
			InitializeComponent();

			this.datHeader = datHeader != null ? datHeader : new DatHeader();
			this.readOnly = false;
		}

		// EVENT HANDLERS
		private void ButtonOk_Click(object sender, RoutedEventArgs e)
		{
			// The copy must come first, because setting DialogResult closes the window and the
			// caller reads the header afterwards.
			this.UpdateHeaderFromUI();
			this.DialogResult = true;
		}

		private void ButtonCancel_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}

		private void DatHeader_Loaded(object sender, RoutedEventArgs e)
		{
			this.UpdateUIFromHeader();
			this.UpdateControlsReadOnly();
			this.ButtonOk.Focus();
		}

		// PRIVATE METHODS
		private void UpdateHeaderFromUI()
		{
			if (this.readOnly)
				return;

			this.datHeader.Name = this.TxtBoxName.Text;
			this.datHeader.Description = this.TxtBoxDescription.Text;
			this.datHeader.Version = this.TxtBoxVersion.Text;
			this.datHeader.Date = this.TxtBoxDate.Text;
			this.datHeader.Author = this.TxtBoxAuthor.Text;
			this.datHeader.Homepage = this.TxtBoxHomepage.Text;
			this.datHeader.Comment = this.TxtBoxComment.Text;
		}

		private void UpdateUIFromHeader()
		{
			this.TxtBoxName.Text = this.datHeader.Name;
			this.TxtBoxDescription.Text = this.datHeader.Description;
			this.TxtBoxVersion.Text = this.datHeader.Version;
			this.TxtBoxDate.Text = this.datHeader.Date;
			this.TxtBoxAuthor.Text = this.datHeader.Author;
			this.TxtBoxHomepage.Text = this.datHeader.Homepage;
			this.TxtBoxComment.Text = this.datHeader.Comment;
			// The set count is display only. For example, 42 becomes "42", followed by the
			// resource note when the dialog is editable.
			this.TxtBoxSetCount.Text = this.datHeader.SetCount.ToString(CultureInfo.InvariantCulture);

			if (!this.readOnly)
				this.TxtBoxSetCount.Text += Properties.Resources.ReflectsCurrentScanOnly;
		}

		private void UpdateControlsReadOnly()
		{
			this.TxtBoxAuthor.IsReadOnly = this.readOnly;
			this.TxtBoxComment.IsReadOnly = this.readOnly;
			this.TxtBoxDate.IsReadOnly = this.readOnly;
			this.TxtBoxDescription.IsReadOnly = this.readOnly;
			this.TxtBoxHomepage.IsReadOnly = this.readOnly;
			this.TxtBoxName.IsReadOnly = this.readOnly;
			this.TxtBoxVersion.IsReadOnly = this.readOnly;
			this.TxtBoxSetCount.IsReadOnly = true;
		}
	}
}
