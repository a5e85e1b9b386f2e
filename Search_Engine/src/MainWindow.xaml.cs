/*
 * Hosts the search window and turns its UI events into calls on one MainVM, which is also the
 * window's DataContext. A search runs from the button or the Return key. Selecting a result copies
 * its matching lines into FilesFoundDetails. A right-click menu opens, reveals or checks out the
 * selected file by starting external processes, and each of those actions returns early when
 * FilesFound_idx is negative. History is loaded when the window opens and saved when App handles
 * the window closing, through that same DataContext.
 */
namespace Search_Engine
{
	using LORVIVIO.Editor;
	using LORVIVIO.Editor.Controls;
	using LORVIVIO.Editor.SharedCommands;
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using LORVIVIO.Editor.Controls.Commands;
	using LORVIVIO.Editor.Controls.Themes;

	public partial class MainWindow : RsWindow
	{
		#region Properties

		MainVM vm;

		#endregion

		public MainWindow()
		{
			// This instance is read back through DataContext by App.HandleWindowsClosing to save
			// history, so it must stay the window's DataContext.
			vm = new MainVM();
			this.InitializeComponent();
			this.DataContext = vm;
		}

		#region Event

		private void btn_search_click(object sender, RoutedEventArgs e)
		{
			vm.Search();
		}

		private void lb_Results_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// A negative index means nothing is selected, for example after Search clears
			// FilesFound, and then the details list is left untouched.
			if (vm.FilesFound_idx >= 0)
			{
				var selectedResult = vm.FilesFound[vm.FilesFound_idx];
				vm.FilesFoundDetails.Clear();
				foreach (var item in selectedResult.MatchingLineList)
				{
					vm.FilesFoundDetails.Add(item);
				}
			}
		}

		private void btn_print_click(object sender, RoutedEventArgs e)
		{
			vm.SaveResults();
		}

		private void WindowOpen(object sender, RoutedEventArgs e)
		{
			vm.LoadHistory();
		}

		private void WindowClose(object sender, EventArgs e)
		{

		}

		private void WordSearch(object sender, KeyEventArgs e)
		{
			if (e.Key.Equals(Key.Return))
			{
				// Pressing Enter runs the same search as the button.
				MainVM viewModel = this.DataContext as MainVM;
				viewModel.Search();
			}
		}

		private static void RunPerforceCommand(String cmd, String arg)
		{
			System.Diagnostics.Process process = new System.Diagnostics.Process();
			process.StartInfo.FileName = "p4";
			// Quotes inside the path are removed and the whole path is wrapped in one pair, so cmd
			// "edit" with C:\a b\c.txt becomes edit "C:\a b\c.txt", which keeps a path with spaces
			// as a single argument.
			process.StartInfo.Arguments = cmd + " \"" + arg.Replace("\"", "") + "\"";
			process.StartInfo.UseShellExecute = false;
			process.StartInfo.CreateNoWindow = true;
			process.Start();
			// Waiting for p4 to exit blocks the UI thread, but it makes consecutive calls run
			// strictly one after another.
			process.WaitForExit();
			process.Close();
		}

		private void ListBoxMenu(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
		
			if (e.RightButton == System.Windows.Input.MouseButtonState.Pressed)
			{
				// A fresh menu is built on each right-button press, and marking the event handled
				// stops it from routing further.
				RsContextMenu contextMenu = new RsContextMenu();

				RsMenuItem menuItem = new RsMenuItem();
				menuItem.Header = "Open";
				menuItem.Click += new RoutedEventHandler(OpenClicked);
				contextMenu.Items.Add(menuItem);

				menuItem = new RsMenuItem();
				menuItem.Header = "Open With...";
				menuItem.Click += new RoutedEventHandler(OpenWithClicked);
				contextMenu.Items.Add(menuItem);

				menuItem = new RsMenuItem();
				menuItem.Header = "Show in Explorer";
				menuItem.Click += new RoutedEventHandler(ShowInExplorerClicked);
				contextMenu.Items.Add(menuItem);

				menuItem = new RsMenuItem();
				menuItem.Header = "Perforce CheckOut";
				menuItem.Click += new RoutedEventHandler(PerforceCheckOutClicked);
				contextMenu.Items.Add(menuItem);

				contextMenu.IsOpen = true;
				e.Handled = true;
			}

		}

		private void ShowInExplorerClicked(object sender, System.Windows.RoutedEventArgs e)
		{
			if (vm.FilesFound_idx < 0) return;
			var selectedResult = vm.FilesFound[vm.FilesFound_idx];
			string filePath = selectedResult.FilePath;
			String folder = "";
			if (filePath.Length > 0)
			{
				int dotPos = filePath.LastIndexOf('.') + 1;
				folder = filePath.Remove(dotPos);
				int pointPos = filePath.LastIndexOf('.');
				folder = pointPos >= 0 ? filePath.Remove(pointPos) : filePath;
				int filePos = filePath.LastIndexOf('\\') + 1;
				// Explorer is given the path up to and including its last backslash, so
				// C:\src\App.cs opens C:\src\.
				folder = filePath.Remove(filePos);
				Console.WriteLine(folder);
				System.Diagnostics.Process.Start("explorer.exe", folder);
			}

		}
		private void PerforceCheckOutClicked(object sender, System.Windows.RoutedEventArgs e)
		{
			if (vm.FilesFound_idx < 0) return;
			var selectedResult = vm.FilesFound[vm.FilesFound_idx];
			// The sync finishes before the edit starts because RunPerforceCommand waits for each
			// process to exit.
			RunPerforceCommand("sync", selectedResult.FilePath);
			RunPerforceCommand("edit", selectedResult.FilePath);
			Console.WriteLine("called");
		}

		private void PerforceEditClicked(object sender, System.Windows.RoutedEventArgs e)
		{
			if (vm.FilesFound_idx < 0) return;
			var selectedResult = vm.FilesFound[vm.FilesFound_idx];
			System.Diagnostics.Process.Start("p4.exe", "p4 edit" + selectedResult.FilePath);

		}

		private void OpenClicked(object sender, System.Windows.RoutedEventArgs e)
		{

			if (vm.FilesFound_idx < 0) return;
			var selectedResult = vm.FilesFound[vm.FilesFound_idx];
			// Starting a file path lets the shell open the file with its associated program.
			System.Diagnostics.Process.Start(selectedResult.FilePath);

		}

		private void OpenWithClicked(object sender, System.Windows.RoutedEventArgs e)
		{
			if (vm.FilesFound_idx < 0) return;
			var selectedResult = vm.FilesFound[vm.FilesFound_idx];
			// OpenAs_RunDLL shows the Windows Open With dialog for the given file.
			System.Diagnostics.Process.Start("rundll32.exe", "shell32.dll, OpenAs_RunDLL " + selectedResult.FilePath);
		}

		private void OpenItem(object sender, System.Windows.RoutedEventArgs e)
		{
			System.Console.WriteLine("pressed");
		}
		private void window_mouseDOwn(object sender, MouseButtonEventArgs e)
		{
			Console.WriteLine("window clicked");
			Console.WriteLine(e.Source);
			Console.WriteLine(e.OriginalSource);
		}

		#endregion
	}
}
