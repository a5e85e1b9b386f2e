/*
 * Code-behind for a splash screen whose Cancel and Options buttons set request flags on the
 * SplashScreenViewModel taken from its DataContext. Both buttons also clear CanCancel, so only one
 * request can be made from the view.
 */
using System.Windows;
using System.Windows.Controls;
using LORVIVIO.TechArt.UI.Utilities;
using LORVIVIO.TechArt.UI.ViewModels;

namespace LORVIVIO.TechArt.UI.Views
{
    /// <summary>
    /// Interaction logic for SplashScreenView.xaml
    /// </summary>
    public partial class SplashScreenView : UserControl
    {
        #region Constructors
        public SplashScreenView()
        {
            InitializeComponent();
        }
        #endregion

        #region Event Handlers
        private void CancelClicked(object sender, RoutedEventArgs e)
        {
            // The flags are set on the view model; acting on them is left to the code that reads
            // them.
            SplashScreenViewModel viewModel = DataContextUtilities.Extract<SplashScreenViewModel>(this);
            viewModel.CancelRequested = true;
            viewModel.CanCancel = false;
        }

        private void OptionsClicked(object sender, RoutedEventArgs e)
        {
            SplashScreenViewModel viewModel = DataContextUtilities.Extract<SplashScreenViewModel>(this);
            viewModel.OptionsRequested = true;
            viewModel.CanCancel = false;
        }
        #endregion
    }
}
