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
			// FilesFound_idx is -1 while nothing is selected, including after Search clears
			// FilesFound, so the details list is refilled only for a real selection.
			if (vm.FilesFound_idx >= 0)
			{
				var x = vm.FilesFound[vm.FilesFound_idx];
				vm.FilesFoundDetails.Clear();
				foreach (var item in x.MatchingLineList)
				{
					vm.FilesFoundDetails.Add(item);
				}
			}
		}

		private void btn_print_click(object sender, RoutedEventArgs e)
		{
			vm.FN_SaveTextBox();
		}

		private void WindowOpen(object sender, RoutedEventArgs e)
		{
			vm.FN_LoadHistory();
		}

		private void WindowClose(object sender, EventArgs e)
		{

		}

		private void WordSearch(object sender, KeyEventArgs e)
		{
			if (e.Key.Equals(Key.Return))
			{
				MainVM x = this.DataContext as MainVM;
				x.Search();
			}
		}

		private static void p4_CMD(String cmd, String arg)
		{
			System.Diagnostics.Process p = new System.Diagnostics.Process();
			p.StartInfo.FileName = "p4";
			// Quotes are stripped from the path so the argument stays a single quoted token on the
			// p4 command line.
			p.StartInfo.Arguments = cmd + " \"" + arg.Replace("\"", "") + "\"";
			p.StartInfo.UseShellExecute = false;
			p.StartInfo.CreateNoWindow = true;
			p.Start();
			// Waits for each call to end, so sync finishes before edit starts; the UI thread
			// blocks meanwhile.
			p.WaitForExit();
			p.Close();
		}

		private void ListBoxMenu(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
		
			// Only a right-button press opens the menu; marking it handled keeps the ListBox from
			// treating the click further.
			if (e.RightButton == System.Windows.Input.MouseButtonState.Pressed)
			{
				RsContextMenu cm = new RsContextMenu();

				RsMenuItem mi = new RsMenuItem();
				mi.Header = "Open";
				mi.Click += new RoutedEventHandler(mi_Click);
				cm.Items.Add(mi);

				mi = new RsMenuItem();
				mi.Header = "Open With...";
				mi.Click += new RoutedEventHandler(mi_Click2);
				cm.Items.Add(mi);

				mi = new RsMenuItem();
				mi.Header = "Show in Explorer";
				mi.Click += new RoutedEventHandler(mi_Click3);
				cm.Items.Add(mi);

				mi = new RsMenuItem();
				mi.Header = "Perforce CheckOut";
				mi.Click += new RoutedEventHandler(mi_Click5);
				cm.Items.Add(mi);

				cm.IsOpen = true;
				e.Handled = true;
			}

		}

		private void mi_Click3(object sender, System.Windows.RoutedEventArgs e)
		{
			// Acts on the selected item, not the clicked row, so a right-click on an unselected
			// row targets whatever is selected.
			if (vm.FilesFound_idx < 0) return;
			var F_f = vm.FilesFound[vm.FilesFound_idx];
			string searchFolder = F_f.FilePath;
			String folder = "";
			if (searchFolder.Length > 0)
			{
				int dotPos = searchFolder.LastIndexOf('.') + 1;
				folder = searchFolder.Remove(dotPos);
				int pointPos = searchFolder.LastIndexOf('.');
				folder = pointPos >= 0 ? searchFolder.Remove(pointPos) : searchFolder;
				// Only this last Remove counts: it keeps everything up to and including the final
				// backslash, e.g. C:\a\b.txt becomes C:\a\.
				int filePos = searchFolder.LastIndexOf('\\') + 1;
				folder = searchFolder.Remove(filePos);
				Console.WriteLine(folder);
				System.Diagnostics.Process.Start("explorer.exe", folder);
			}

		}
		private void mi_Click5(object sender, System.Windows.RoutedEventArgs e)
		{
			if (vm.FilesFound_idx < 0) return;
			var _file = vm.FilesFound[vm.FilesFound_idx];
			// Sync runs before edit so the file is opened for edit at its latest revision.
			p4_CMD("sync", _file.FilePath);
			p4_CMD("edit", _file.FilePath);
			Console.WriteLine("called");
		}

		private void mi_Click4(object sender, System.Windows.RoutedEventArgs e)
		{
			if (vm.FilesFound_idx < 0) return;
			var F_f = vm.FilesFound[vm.FilesFound_idx];
			System.Diagnostics.Process.Start("p4.exe", "p4 edit" + F_f.FilePath);

		}

		private void mi_Click(object sender, System.Windows.RoutedEventArgs e)
		{

			if (vm.FilesFound_idx < 0) return;
			var F_f = vm.FilesFound[vm.FilesFound_idx];
			System.Diagnostics.Process.Start(F_f.FilePath);

		}

		private void mi_Click2(object sender, System.Windows.RoutedEventArgs e)
		{
			if (vm.FilesFound_idx < 0) return;
			var F_f = vm.FilesFound[vm.FilesFound_idx];
			// The path is passed unquoted, so a path with spaces is split by the shell.
			System.Diagnostics.Process.Start("rundll32.exe", "shell32.dll, OpenAs_RunDLL " + F_f.FilePath);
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
