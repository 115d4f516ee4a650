/*
 * Holds one shared instance per application action as WPF routed commands, which carry no logic
 * and are handled by whatever CommandBinding catches them in the element tree.
 */
using System.Windows.Input;

namespace DatScan
{
	/// <summary>
	/// Static readonly fields make each command a single object that every binding refers to.
	/// </summary>
	public static class Command
	{
		/// <summary>
		/// Built with the parameterless constructor, so no name or input gestures are attached
		/// here.
		/// </summary>
		public static readonly RoutedCommand MainGridDelete = new RoutedCommand();
		public static readonly RoutedCommand MainGridFix = new RoutedCommand();
		public static readonly RoutedCommand MainGridRename = new RoutedCommand();
		public static readonly RoutedCommand MainGridMove = new RoutedCommand();
		public static readonly RoutedCommand FilterOn = new RoutedCommand();
		public static readonly RoutedCommand FilterOff = new RoutedCommand();
		public static readonly RoutedCommand About = new RoutedCommand();
		public static readonly RoutedCommand StatusFilter = new RoutedCommand();
		public static readonly RoutedCommand SelectTabFiles = new RoutedCommand();
		public static readonly RoutedCommand SelectTabDat = new RoutedCommand();
		public static readonly RoutedCommand SelectTabInfo = new RoutedCommand();
		public static readonly RoutedCommand SelectTabSettings = new RoutedCommand();
		public static readonly RoutedCommand SelectTabPaths = new RoutedCommand();
		public static readonly RoutedCommand SortByStatus = new RoutedCommand();
		public static readonly RoutedCommand FindDatProblems = new RoutedCommand();
	}
}
