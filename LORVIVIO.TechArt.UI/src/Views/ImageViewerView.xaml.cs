/*
 * A window that sends Next and Previous button clicks and the Left and Right arrow keys to its
 * view model. Key presses are throttled by a stored timestamp.
 */
using System;
using System.Windows;
using System.Windows.Input;
using LORVIVIO.Editor.Controls;
using LORVIVIO.TechArt.UI.ViewModels;

namespace LORVIVIO.TechArt.UI.Views
{
    public partial class ImageViewerView : RsWindow
    {
        #region Fields
        private readonly ImageViewerViewModel _viewModel;

        private DateTime _lastKeyPress;
        #endregion

        #region Constructors
        public ImageViewerView(ImageViewerViewModel viewModel)
        {
            Title = "Image Viewer";

            _viewModel = viewModel;

            // The DataContext is set before InitializeComponent, so the XAML bindings find the
            // view model when they are created.
            DataContext = viewModel;

            InitializeComponent();

            // Starting from construction time means any key pressed within the first 200 ms is
            // ignored.
            _lastKeyPress = DateTime.Now;
        }
        #endregion

        #region Event Handlers
        private void ButtonNext_OnClick(object sender, RoutedEventArgs e)
        {
            _viewModel.Next();
        }

        private void ButtonPrevious_OnClick(object sender, RoutedEventArgs e)
        {
            _viewModel.Previous();
        }

        private void ImageViewerView_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Keys arriving under 200 ms after the last accepted key are dropped without updating
            // the timestamp. Any accepted key resets it, including keys other than Left and Right.
            if (DateTime.Now.Subtract(_lastKeyPress) < TimeSpan.FromMilliseconds(200))
                return;

            if (e.Key == Key.Left)
                _viewModel.Previous();

            if (e.Key == Key.Right)
                _viewModel.Next();

            _lastKeyPress = DateTime.Now;
        }
        #endregion
    }
}
