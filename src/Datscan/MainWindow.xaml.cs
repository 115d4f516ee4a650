using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;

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
		private bool filterOn = false;
		private bool sortByStatus = false;
		private readonly GlobalVars.ScoreMode[] scoreModes = { GlobalVars.ScoreMode.ScoreModeCount, GlobalVars.ScoreMode.ScoreModeSize, GlobalVars.ScoreMode.ScoreModeWeight, GlobalVars.ScoreMode.ScoreModeAll };

		public MainWindow()
		{
			InitializeComponent();

			// Each run passes its work as the argument, so one worker serves scans, refreshes and
			// dat writing.
			worker.DoWork += (sender, e) => ((Action)e.Argument)();
			worker.ProgressChanged += (sender, e) => ProgressBar.Value = e.ProgressPercentage;
			worker.RunWorkerCompleted += Worker_RunWorkerCompleted;

			Config.Read();
			IgnoreList.Read();
			ReadDat();
			UpdateUIFromConfig();
			TextBlockPatternVariables.Text = string.Join(Environment.NewLine, GlobalVars.PATTERN_VARIABLE_NAME, GlobalVars.PATTERN_VARIABLE_NAME_SUBTITLE_FIX,
				GlobalVars.PATTERN_VARIABLE_YEAR, GlobalVars.PATTERN_VARIABLE_TAG_SPACE, GlobalVars.PATTERN_VARIABLE_TAGS, GlobalVars.PATTERN_VARIABLE_TAGS_WITH_SPACES,
				GlobalVars.PATTERN_VARIABLE_SOFT_TAG_SPACE, GlobalVars.PATTERN_VARIABLE_SOFT_TAGS, GlobalVars.PATTERN_VARIABLE_SOFT_TAGS_WITH_SPACES,
				GlobalVars.PATTERN_VARIABLE_COMPANIES, GlobalVars.PATTERN_VARIABLE_GENRES, GlobalVars.PATTERN_VARIABLE_VERIFIED, GlobalVars.PATTERN_VARIABLE_VERIFIED_WITH_SPACE);

			// The path menus are rebuilt on every change to the list, including the reordering
			// done after a move.
			Config.lastUsedPaths.CollectionChanged += (sender, e) => FillLastUsedPathMenus();
			FillLastUsedPathMenus();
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

		private void Refresh_Click(object sender, RoutedEventArgs e)
		{
			if (comparer == null)
				return;

			RunInWorker(() =>
			{
				comparer.SetAlgorithm(Comparer.CompareAlgorithm.Update);
				comparer.Compare();
			}, ShowMainGrid);
		}

		private void RowsSelected_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = SelectedRows().Count > 0;
		}

		private void Scanned_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = comparer != null;
		}

		private void MainGridFix_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			ChangeSelectedZips(row => row.FixName());
		}

		private void MainGridRename_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			ChangeSelectedZips(RenameToMatchedSet);
		}

		private void MainGridMove_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			string path = Config.lastMoveCopyPath;
			ChangeSelectedZips(row => row.Move(path));
			// Removing before inserting keeps the path once, at the front. Each change fires
			// CollectionChanged and rebuilds both menus.
			Config.lastUsedPaths.Remove(path);
			Config.lastUsedPaths.Insert(0, path);
		}

		private void MainGridDelete_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (MessageBox.Show("Delete the selected zips?", "Delete", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
				ChangeSelectedZips(row => row.Delete());
		}

		private void StatusFilter_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			StatusFilterDialog dialog = new StatusFilterDialog() { Owner = this };
			if (dialog.ShowDialog() == true)
			{
				filterOn = true;
				ShowMainGrid();
			}
		}

		private void Filter_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// Only FilterOn turns filtering on. Any other command bound here turns it off.
			filterOn = e.Command == Command.FilterOn;
			ShowMainGrid();
		}

		private void SortByStatus_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// Nothing here resets this flag, so once set it stays for the session.
			sortByStatus = true;
			ShowMainGrid();
		}

		private void About_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			MessageBox.Show("DatScan " + Assembly.GetExecutingAssembly().GetName().Version, "About DatScan", MessageBoxButton.OK, MessageBoxImage.Information);
		}

		private void SelectTab_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			TabItem[] tabs = { TabFiles, TabDat, TabInfo, TabSettings, TabPaths };
			RoutedCommand[] commands = { Command.SelectTabFiles, Command.SelectTabDat, Command.SelectTabInfo, Command.SelectTabSettings, Command.SelectTabPaths };
			// tabs and commands are parallel arrays and must stay in the same order.
			MainTabControl.SelectedItem = tabs[Array.IndexOf(commands, e.Command)];
		}

		private void FindDatProblems_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			dat.FindProblematicDuplicates();
		}

		private void MoveToCollection_Click(object sender, RoutedEventArgs e)
		{
			ChangeSelectedZips(row => row.MoveToCollection(Config.collectionPath, Config.collectionHasYears));
		}

		private void MoveToAlternateCollection_Click(object sender, RoutedEventArgs e)
		{
			ChangeSelectedZips(row => row.MoveToCollection(Config.alternateCollectionPath, Config.alternateCollectionHasYears));
		}

		private void MoveToPath_Click(object sender, RoutedEventArgs e)
		{
			string path = ((CustomPathMenuItem)sender).PathPath;
			ChangeSelectedZips(row => row.Move(path));
		}

		private void Copy_Click(object sender, RoutedEventArgs e)
		{
			foreach (GridData row in SelectedRows())
				row.Copy(Config.lastMoveCopyPath);
		}

		private void CopyToPath_Click(object sender, RoutedEventArgs e)
		{
			foreach (GridData row in SelectedRows())
				row.Copy(((CustomPathMenuItem)sender).PathPath);
		}

		private void ExtractToDosBox_Click(object sender, RoutedEventArgs e)
		{
			foreach (GridData row in SelectedRows())
				row.ExtractToDosBox();
		}

		private void Open_Click(object sender, RoutedEventArgs e)
		{
			foreach (GridData row in SelectedRows())
				row.Open();
		}

		private void OpenLocation_Click(object sender, RoutedEventArgs e)
		{
			foreach (GridData row in SelectedRows())
				row.OpenLocation();
		}

		private void MergeZips_Click(object sender, RoutedEventArgs e)
		{
			List<GridData> rows = SelectedRows();
			if (rows.Count > 0 && !Util.MergeZips(rows.Select(row => row.GetZipNameForComparer(comparer)).ToList()))
				MessageBox.Show("The zips could not be merged.", Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
		}

		private void ExportMainGrid_Click(object sender, RoutedEventArgs e)
		{
			if (SelectedRows().Count > 0)
				ExportGridToCSV(MainGrid);
		}

		private void AddToDat_Click(object sender, RoutedEventArgs e)
		{
			List<GridData> rows = SelectedRows();
			if (rows.Count == 0)
				return;

			string datPath = Config.GetAdditionalDatFilePath();
			// A row can only be selected after a scan, which sets scanner together with comparer.
			ShowDatWritten(new DatWriter(rows.Select(row => row.GetFullPathForComparer(comparer)).ToList(), scanner.zipCollection).AddToDat(datPath), datPath);
		}

		private void CreateDat_Click(object sender, RoutedEventArgs e)
		{
			if (scanner == null)
				return;

			// Keys are the zip's own files and values the dat's expected files, so `expected`
			// holds the file found in the zip and `have` the dat entry. olderDate is set when the
			// zip's file is dated before the dat's entry.
			DatHeader header = new DatHeader() { SetCount = scanner.zipCollection.GetZipCount(), Date = DateTime.Now.ToShortDateString() };
			DatHeaderDialog dialog = new DatHeaderDialog(ref header) { Owner = this };
			SaveFileDialog saveDialog = new SaveFileDialog() { Filter = "Dat files (*.dat)|*.dat", DefaultExt = ".dat" };
			if (dialog.ShowDialog() != true || saveDialog.ShowDialog() != true)
				return;

			// Copies are captured so that a scan finishing meanwhile cannot change what is
			// written. written is set on the worker thread and read only in the completion
			// callback.
			DirectoryScanner scannedZips = scanner;
			string datPath = saveDialog.FileName;
			bool written = false;
			RunInWorker(() => written = new DatWriter(scannedZips, worker, dialog.datHeader).CreateDat(datPath), () => ShowDatWritten(written, datPath));
		}

		private void DetailGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			DetailGridData detail = DetailGrid.SelectedItem as DetailGridData;
			DeleteFileMenuItem.IsEnabled = detail != null && detail.AllowFileDeletion();
			IdentifyMenuItem.IsEnabled = detail != null && detail.AllowIdentification();
		}

		private void OpenFile_Click(object sender, RoutedEventArgs e)
		{
			if (MainGrid.SelectedItem is GridData row)
				row.OpenZipContent(DetailGrid.SelectedItem as DetailGridData);
		}

		private void DeleteFile_Click(object sender, RoutedEventArgs e)
		{
			GridData row = MainGrid.SelectedItem as GridData;
			DetailGridData detail = DetailGrid.SelectedItem as DetailGridData;
			// The prompt is skipped while the worker is busy, and the comparer result is updated
			// only after the file was actually deleted.
			if (row == null || detail == null || worker.IsBusy
				|| MessageBox.Show("Delete " + detail.Filename + " from " + row.CurrentZipName + "?", "Delete file", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes
				|| !row.DeleteZipContent(detail))
				return;

			// The path is taken before ShowMainGrid replaces the rows. The row is found again by
			// path rather than by reference, and the selection clears if it is gone.
			string zipPath = row.GetFullPathForComparer(comparer);
			comparer.result.DeleteFileFromZip(zipPath, detail);
			ShowMainGrid();
			MainGrid.SelectedItem = ((List<GridData>)MainGrid.ItemsSource).Find(shown => shown.GetFullPathForComparer(comparer) == zipPath);
		}

		private void AddToIgnoreList_Click(object sender, RoutedEventArgs e)
		{
			if (DetailGrid.SelectedItem is DetailGridData detail)
				IgnoreList.AddFile(detail.GetAsSimpleFile());
		}

		private void RemoveFromIgnoreList_Click(object sender, RoutedEventArgs e)
		{
			if (DetailGrid.SelectedItem is DetailGridData detail)
				IgnoreList.RemoveFile(detail.GetAsSimpleFile());
		}

		private void Identify_Click(object sender, RoutedEventArgs e)
		{
			if (!(DetailGrid.SelectedItem is DetailGridData detail))
				return;

			TextDialog dialog = new TextDialog() { Owner = this, Title = "Identify " + detail.Filename };
			dialog.Maintext.Text = dat.GetMatchingFileInformationText(new FileInfo(detail.Filename, detail.Checksum, detail.Size));
			dialog.ShowDialog();
		}

		private void ReloadDat_Click(object sender, RoutedEventArgs e)
		{
			UpdateConfigFromUI();
			ReadDat();
		}

		private void MergeDat_Click(object sender, RoutedEventArgs e)
		{
			string datPath = Config.GetMergedDatFilePath();
			bool written;
			// Any exception while writing the merged dat is reported as a failed write.
			try
			{
				written = new DatWriter(dat).CreateDat(datPath);
			}
			catch (Exception)
			{
				written = false;
			}

			ShowDatWritten(written, datPath);
		}

		private void ExportDatViewGrid_Click(object sender, RoutedEventArgs e)
		{
			if (DatViewGrid.SelectedItems.Count > 0)
				ExportGridToCSV(DatViewGrid);
		}

		private void MainTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// The grids' and the combo box's SelectionChanged bubble up here too
			if (e.Source == MainTabControl && (e.RemovedItems.Contains(TabSettings) || e.RemovedItems.Contains(TabPaths)))
				UpdateConfigFromUI();
		}

		private void DatViewGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			DatViewMainGridData set = DatViewGrid.SelectedItem as DatViewMainGridData;
			DatViewDetailGrid.ItemsSource = set != null ? dat.GetDatViewDetailGridDataList(set.Set) : null;
		}

		private void MainGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			GridData row = MainGrid.SelectedItem as GridData;
			// Rows appear only through ShowMainGrid, so a selected row implies a comparer.
			DetailGrid.ItemsSource = row != null ? comparer.GetDetailGridDataList(row) : null;
		}

		private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// The progress bar is reset even on error. On error the callback is skipped, so a
			// failed scan leaves the previous scanner and comparer in place.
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
			// Settings are copied from the UI first so that the written config matches what is on
			// screen.
			UpdateConfigFromUI();
			Config.Write();
			IgnoreList.Save();
			Util.CleanUpTempFiles();
		}

		// PRIVATE METHODS
		private void RunInWorker(Action work, Action done)
		{
			if (worker.IsBusy)
				return;

			// workDone is replaced only when the worker is idle, so a running job always ends with
			// its own callback. Requests made while busy are dropped.
			workDone = done;
			worker.RunWorkerAsync(work);
		}

		private void ScanAndCompare(bool findDuplicates)
		{
			UpdateConfigFromUI();
			// The scanner is built after UpdateConfigFromUI so it uses the scan path currently
			// typed in.
			DirectoryScanner newScanner = new DirectoryScanner(new List<string>() { Config.scanPath }, worker);
			Comparer newComparer = null;
			RunInWorker(() =>
			{
				Dat.ClearCaches();
				newScanner.Scan();
				// Duplicate mode compares the zips with each other, without the dat.
				newComparer = findDuplicates ? new Comparer(newScanner.zipCollection, worker) : new Comparer(dat, newScanner.zipCollection, worker);
				newComparer.Compare();
			}, () =>
			{
				// Results replace the current ones only after the work succeeds, so the grid keeps
				// using the old comparer during a scan.
				scanner = newScanner;
				comparer = newComparer;
				filterOn = false; // the new comparer has cleared the filtered statuses
				ShowMainGrid();
			});
		}

		private List<GridData> SelectedRows()
		{
			// Before any scan this returns an empty list, which disables the row commands.
			return comparer == null ? new List<GridData>() : MainGrid.SelectedItems.Cast<GridData>().ToList();
		}

		/// <summary>
		/// Changes the files of the selected zips, marks the ones that moved or are gone as dirty and compares them again.
		/// </summary>
		private void ChangeSelectedZips(Func<GridData, bool> change)
		{
			List<GridData> rows = SelectedRows();
			if (rows.Count == 0 || worker.IsBusy)
				return; // a scan or refresh is still working on the comparer

			foreach (GridData row in rows)
			{
				// The path is captured before the change so that a move or rename can be seen
				// afterwards. A path that no longer exists counts as a delete.
				string path = row.CurrentFullPath;
				if (change(row) && (row.CurrentFullPath != path || !File.Exists(path)))
					row.MarkAsDirty(comparer);
			}

			// This recompare runs on the UI thread, unlike Refresh, so it blocks until done.
			comparer.SetAlgorithm(Comparer.CompareAlgorithm.CleanDirty);
			comparer.Compare();
			ShowMainGrid();
		}

		private bool RenameToMatchedSet(GridData row)
		{
			if (row.MatchedSet == null || row.StatusColor == GlobalVars.COLOR_UNMATCHED)
				return false;

			string newName = string.IsNullOrEmpty(Config.renamePattern) ? row.MatchedSet : dat.GetPatternName(row.MatchedSet);
			if (newName == "")
				return false; // the matched set is not in the loaded dat

			if (row.Rename(newName))
				return true;

			// The folder is found by cutting the zip name off the full path. Example: "C:\a\b.zip"
			// with name "b.zip" gives "C:\a\".
			return File.Exists(row.CurrentFullPath.Substring(0, row.CurrentFullPath.Length - row.CurrentZipName.Length) + newName)
				&& MessageBox.Show(newName + " exists already. Rename to a copy of it?", "Rename", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes
				&& row.Rename(newName, false);
		}

		private void ReadDat()
		{
			dat = DatReader.Read();
			DatViewGrid.ItemsSource = dat.GetDatViewMainGridDataList();
			TabInfo.DataContext = dat.Header;
		}

		private static void ShowDatWritten(bool written, string datPath)
		{
			if (written)
				MessageBox.Show("The dat was written to " + datPath + ".", Properties.Resources.FileWritten, MessageBoxButton.OK, MessageBoxImage.Information);
			else
				MessageBox.Show("The dat could not be written to " + datPath + ".", Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
		}

		private void FillLastUsedPathMenus()
		{
			MoveToMenu.Items.Clear();
			CopyToMenu.Items.Clear();
			for (int i = 0; i < Config.lastUsedPaths.Count; i++)
			{
				MoveToMenu.Items.Add(NewPathMenuItem(i, MoveToPath_Click));
				CopyToMenu.Items.Add(NewPathMenuItem(i, CopyToPath_Click));
			}
		}

		private static CustomPathMenuItem NewPathMenuItem(int index, RoutedEventHandler click)
		{
			string path = Config.lastUsedPaths[index];
			CustomPathMenuItem item = new CustomPathMenuItem() { PathIndex = index, PathName = path, PathPath = path, Header = path };
			item.Click += click;
			return item;
		}

		private static void ExportGridToCSV(DataGrid grid)
		{
			SaveFileDialog dialog = new SaveFileDialog() { Filter = "CSV files (*.csv)|*.csv", DefaultExt = ".csv" };
			if (dialog.ShowDialog() == true)
				Util.ExportGridToCSV(grid, dialog.FileName);
		}

		private void UpdateUIFromConfig()
		{
			CheckBoxSearchRecursively.IsChecked = Config.searchRecursively;
			CheckBoxColorResults.IsChecked = Config.colorResults;
			CheckBoxAlwaysMatchBestMatch.IsChecked = Config.alwaysMatchBestMatch;
			CheckBoxUseIonicZip.IsChecked = Config.useIonicZip;
			CheckBoxIncludePathNames.IsChecked = Config.includePathNamesInSortForDatCreation;
			CheckBoxUseIgnoreList.IsChecked = Config.useIgnoreList;
			CheckBoxAutomaticallySortByStatus.IsChecked = Config.automaticallySortByStatus;
			CheckBoxOnlyCompareExecutableFiles.IsChecked = Config.onlyCompareExecutableFiles;
			CheckBoxIgnoreNonExecutableFiles.IsChecked = Config.ignoreNonExecutableFiles;
			CheckBoxMergeMatchingFileNames.IsChecked = Config.mergeMatchingFileNames;
			CheckBoxHideOriginalsInDuplicateMode.IsChecked = Config.hideOriginalsInDuplicateMode;
			CheckBoxSuppressDatMessages.IsChecked = Config.suppressDatMessages;
			// scoreModes must match the order of the combo box items. A mode not in the array
			// gives -1 and no selection.
			ComboBoxScoreMode.SelectedIndex = Array.IndexOf(scoreModes, Config.scoreMode);
			TxtBoxRenamePattern.Text = Config.renamePattern;

			TxtBoxScanPath.Text = Config.scanPath;
			TxtBoxDosBoxTestPath.Text = Config.dosBoxTestPath;
			TxtBoxCollectionPath.Text = Config.collectionPath;
			CheckBoxCollectionHasYears.IsChecked = Config.collectionHasYears;
			TxtBoxAlternateCollectionPath.Text = Config.alternateCollectionPath;
			CheckBoxAlternateCollectionHasYears.IsChecked = Config.alternateCollectionHasYears;
			TxtBoxLastMoveCopyPath.Text = Config.lastMoveCopyPath;
			TxtBoxDatFilePath.Text = Config.datFilePath;
			TxtBoxAlternateDatFilePath.Text = Config.alternateDatFilePath;
			CheckBoxUseAlternateDatFile.IsChecked = Config.useAlternateDatFile;
			TxtBoxDatsetPath.Text = Config.datsetPath;
			CheckBoxUseDatset.IsChecked = Config.useDatset;
		}

		private void UpdateConfigFromUI()
		{
			Config.searchRecursively = CheckBoxSearchRecursively.IsChecked == true;
			Config.colorResults = CheckBoxColorResults.IsChecked == true;
			Config.alwaysMatchBestMatch = CheckBoxAlwaysMatchBestMatch.IsChecked == true;
			Config.useIonicZip = CheckBoxUseIonicZip.IsChecked == true;
			Config.includePathNamesInSortForDatCreation = CheckBoxIncludePathNames.IsChecked == true;
			Config.useIgnoreList = CheckBoxUseIgnoreList.IsChecked == true;
			Config.automaticallySortByStatus = CheckBoxAutomaticallySortByStatus.IsChecked == true;
			Config.onlyCompareExecutableFiles = CheckBoxOnlyCompareExecutableFiles.IsChecked == true;
			Config.ignoreNonExecutableFiles = CheckBoxIgnoreNonExecutableFiles.IsChecked == true;
			Config.mergeMatchingFileNames = CheckBoxMergeMatchingFileNames.IsChecked == true;
			Config.hideOriginalsInDuplicateMode = CheckBoxHideOriginalsInDuplicateMode.IsChecked == true;
			Config.suppressDatMessages = CheckBoxSuppressDatMessages.IsChecked == true;
			// No selection (-1) falls back to the first mode, ScoreModeCount.
			Config.scoreMode = scoreModes[Math.Max(0, ComboBoxScoreMode.SelectedIndex)];
			Config.renamePattern = TxtBoxRenamePattern.Text;

			Config.scanPath = TxtBoxScanPath.Text;
			Config.dosBoxTestPath = TxtBoxDosBoxTestPath.Text;
			Config.collectionPath = TxtBoxCollectionPath.Text;
			Config.collectionHasYears = CheckBoxCollectionHasYears.IsChecked == true;
			Config.alternateCollectionPath = TxtBoxAlternateCollectionPath.Text;
			Config.alternateCollectionHasYears = CheckBoxAlternateCollectionHasYears.IsChecked == true;
			Config.lastMoveCopyPath = TxtBoxLastMoveCopyPath.Text;
			Config.datFilePath = TxtBoxDatFilePath.Text;
			Config.alternateDatFilePath = TxtBoxAlternateDatFilePath.Text;
			Config.useAlternateDatFile = CheckBoxUseAlternateDatFile.IsChecked == true;
			Config.datsetPath = TxtBoxDatsetPath.Text;
			Config.useDatset = CheckBoxUseDatset.IsChecked == true;

			// The ignore list is reloaded on every sync from the UI while it is enabled.
			if (Config.useIgnoreList)
				IgnoreList.Read();
		}

		private void ShowMainGrid()
		{
			List<GridData> rows = comparer.result.GetGridDataList();
			if (filterOn)
				rows = rows.Where(row => GlobalVars.FilteredStatuses.Any(status => status.Description == row.StatusDescription)).ToList();

			// Sorting applies when either the setting or the sort command is on.
			if (Config.automaticallySortByStatus || sortByStatus)
				rows.Sort((x, y) => GridData.CompareStatus(x, y, true));

			MainGrid.ItemsSource = rows;
		}
	}
}
