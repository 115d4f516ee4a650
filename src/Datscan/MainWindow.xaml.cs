using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace DatScan
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		private readonly BackgroundWorker worker = new BackgroundWorker() { WorkerReportsProgress = true };
		private Action workDone;
		private Dat dat;
		private DirectoryScanner scanner;
		private Comparer comparer;

		public MainWindow()
		{
			InitializeComponent();

			worker.DoWork += (sender, e) => ((Action)e.Argument)();
			worker.ProgressChanged += (sender, e) => ProgressBar.Value = e.ProgressPercentage;
			worker.RunWorkerCompleted += Worker_RunWorkerCompleted;

			Config.Read();
			IgnoreList.Read();
			dat = DatReader.Read();
		}

		// EVENT HANDLERS
		private void Scan_Click(object sender, RoutedEventArgs e)
		{
			ScanAndCompare(false);
		}

		private void FindDuplicates_Click(object sender, RoutedEventArgs e)
		{
			ScanAndCompare(true);
		}

		private void MainGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			GridData row = MainGrid.SelectedItem as GridData;
			DetailGrid.ItemsSource = row != null ? comparer.GetDetailGridDataList(row) : null;
		}

		private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			ProgressBar.Value = 0;
			if (e.Error != null)
			{
				MessageBox.Show(e.Error.Message, Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			workDone();
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			Config.Write();
			IgnoreList.Save();
			Util.CleanUpTempFiles();
		}

		// PRIVATE METHODS
		private void RunInWorker(Action work, Action done)
		{
			if (worker.IsBusy)
				return;

			workDone = done;
			worker.RunWorkerAsync(work);
		}

		private void ScanAndCompare(bool findDuplicates)
		{
			DirectoryScanner newScanner = new DirectoryScanner(new List<string>() { Config.scanPath }, worker);
			Comparer newComparer = null;
			RunInWorker(() =>
			{
				Dat.ClearCaches();
				newScanner.Scan();
				newComparer = findDuplicates ? new Comparer(newScanner.zipCollection, worker) : new Comparer(dat, newScanner.zipCollection, worker);
				newComparer.Compare();
			}, () =>
			{
				scanner = newScanner;
				comparer = newComparer;
				ShowMainGrid();
			});
		}

		private void ShowMainGrid()
		{
			List<GridData> rows = comparer.result.GetGridDataList();
			if (Config.automaticallySortByStatus)
				rows.Sort((x, y) => GridData.CompareStatus(x, y, true));

			MainGrid.ItemsSource = rows;
		}
	}
}
