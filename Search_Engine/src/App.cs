namespace Search_Engine
{
	using LORVIVIO.Editor;
	using LORVIVIO.Editor.Controls;
	using LORVIVIO.Editor.Controls.Helpers;
	using System;
	using System.ComponentModel;
	using System.Collections.Generic;
	using System.Windows;
	
	/// <summary>
	/// Application entry point.
	/// </summary>
	internal class App : RsApplication
	{
		/// <summary>
		/// Gets value indicating whether the layouts for the windows in this
		/// application should be read and written to disk.
		/// </summary>
		protected override bool MakeLayoutPersistent
		{
			get { return true; }
		}

		/// <summary>
		/// Application entry point.
		/// </summary>
		[STAThread]
		public static void Main()
		{
			App app = new App();
			app.ShutdownMode = ShutdownMode.OnMainWindowClose;
			app.OnEntry(ApplicationMode.Multiple);
		}

		/// <summary>
		/// Create the main window for this application.
		/// </summary>
		protected override Window CreateMainWindow()
		{
			return new MainWindow();
		}

		public override bool CanCloseWithoutInteraction(ISet<Window> windows)
		{
			// Returning false makes the framework route every close through HandleWindowsClosing,
			// which is where the history gets saved.
			return false;
		}

		public override void HandleWindowsClosing(ISet<Window> windows, CancelEventArgs e)
		{
			base.HandleWindowsClosing(windows, e);
			// The base handler runs first; each window's DataContext is cast to MainVM with no
			// null check, so every window in the set must carry one.
			foreach (Window window in windows)
			{
				var viewModel = window.DataContext as MainVM;
				viewModel.SaveHistory();
			}
		}

		public override string AuthorEmailAddress
		{
			get
			{
				return "*Tools_Support@mail.example";
			}
		}
	}

}
