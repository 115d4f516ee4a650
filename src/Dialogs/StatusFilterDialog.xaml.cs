using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace DatScan
{
	/// <summary>
	/// Interaction logic for StatusFilterDialog.xaml
	/// </summary>
	public partial class StatusFilterDialog : Window
	{
		private ObservableCollection<StatusItem> statuses;

		public StatusFilterDialog()
		{
			InitializeComponent();

			// Load all data to listbox
			statuses = new ObservableCollection<StatusItem>();
			foreach (StatusItem statusItem in CompareResult.GetStatusItemList())
				statuses.Add(statusItem);

			// Items must be bound before SelectedItems can be filled below.
			this.StatusFilterListBox.ItemsSource = statuses;

			// Preselect all selected statuses prior to displaying the filter dialog (never may be empty)
			foreach (StatusItem statusItem in GlobalVars.FilteredStatuses)
				this.StatusFilterListBox.SelectedItems.Add(statusItem);

			// Focus goes to the list only when something is preselected.
			if (GlobalVars.FilteredStatuses.Count > 0) {
				this.StatusFilterListBox.Focus();
			}
		}

		// EVENT HANDLERS

		private void StatusFilterBtnOk_Click(object sender, RoutedEventArgs e)
		{
			// Save selection list of filtered statuses and close dialog
			GlobalVars.FilteredStatuses.Clear();
			// The global list is cleared first so deselected statuses drop out. Afterwards it
			// mirrors the selection exactly.
			foreach (StatusItem statusItem in this.StatusFilterListBox.SelectedItems)
				GlobalVars.FilteredStatuses.Add(statusItem);

			this.DialogResult = true;
		}
	}
}
