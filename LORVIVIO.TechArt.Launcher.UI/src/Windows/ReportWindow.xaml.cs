/*
 * Code-behind for a report dialog that edits the file list of a ReportViewModel and records
 * whether the report should be sent. The Send and Cancel buttons set SendReport and then close the
 * window. The copy, open and show-in-explorer buttons act only on the first selected path and do
 * nothing when nothing is selected.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Editor.Controls;
using LORVIVIO.TechArt.Launcher.UI.ViewModel;
using LORVIVIO.TechArt.Utilities;

namespace LORVIVIO.TechArt.Launcher.UI.Windows
{
    /// <summary>
    /// Interaction logic for ReportWindow.xaml
    /// </summary>
    public partial class ReportWindow : RsWindow
    {
        private readonly ReportViewModel _reportViewModel;

        public ReportWindow(ReportViewModel reportViewModel)
        {
            InitializeComponent();
            DataContext = reportViewModel;
            _reportViewModel = reportViewModel;
        }

        /// <summary>
        /// A cancelled dialog adds nothing, and each pick adds exactly one path, even if it is
        /// already in the list.
        /// </summary>
        private void AddFileClicked(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            if (dlg.ShowDialog() != true)
            {
                return;
            }

            _reportViewModel.FilePaths.Add(dlg.FileName);
        }

        private void CancelClicked(object sender, RoutedEventArgs e)
        {
            // Setting false lets the caller tell a Cancel apart from a Send after the window
            // closes.
            _reportViewModel.SendReport = false;
            Close();
        }

        private void CopyFilePathClicked(object sender, RoutedEventArgs e)
        {
            string selectedItem = FilePathsListBox.SelectedItems.OfType<string>().FirstOrDefault();
            if (string.IsNullOrEmpty(selectedItem))
            {
                return;
            }

            Clipboard.SetText(selectedItem);
        }

        private void OpenFileClicked(object sender, RoutedEventArgs e)
        {
            string selectedItem = FilePathsListBox.SelectedItems.OfType<string>().FirstOrDefault();
            if (string.IsNullOrEmpty(selectedItem))
            {
                return;
            }

            // Process.Start on a file path opens the file with its associated application.
            Process.Start(selectedItem);
        }
        private void RemoveSelectedFilesClicked(object sender, RoutedEventArgs e)
        {
            // ToList copies the selection before any paths are removed, so the removal does not
            // iterate a collection that changes underneath it.
            List<string> selectedPaths = FilePathsListBox.SelectedItems.OfType<string>().ToList();
            if (!selectedPaths.Any())
            {
                return;
            }

            _reportViewModel.FilePaths.RemoveRange(selectedPaths);
        }

        private void SendClicked(object sender, RoutedEventArgs e)
        {
            _reportViewModel.SendReport = true;
            Close();
        }

        private void ShowInExplorerClicked(object sender, RoutedEventArgs e)
        {
            string selectedItem = FilePathsListBox.SelectedItems.OfType<string>().FirstOrDefault();
            if (string.IsNullOrEmpty(selectedItem))
            {
                return;
            }

            FileUtilities.ShowFile(selectedItem);
        }
    }
}
