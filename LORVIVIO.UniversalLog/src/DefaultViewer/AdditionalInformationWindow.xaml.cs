/*
 * Code-behind for a dialog whose two click handlers set DialogResult, which closes the window and
 * makes ShowDialog return true or false.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace LORVIVIO.UniversalLog.DefaultViewer
{
    /// <summary>
    /// Interaction logic for AdditionalInformationWindow.xaml
    /// </summary>
    public partial class AdditionalInformationWindow : Window
    {
        public AdditionalInformationWindow()
        {
            InitializeComponent();
        }

        private void OkClicked(Object sender, RoutedEventArgs e)
        {
            // Setting DialogResult requires the window to have been opened with ShowDialog;
            // otherwise WPF throws.
            this.DialogResult = true;
        }
        private void CancelClicked(Object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
