/*
 * Builds a window whose body is a log view and whose status bar shows two bound strings. The
 * window's data context is the supplied view model, so the string bindings below resolve against
 * it. Each close attempt is cancelled and turned into a shutdown request on the view model, with a
 * logged warning.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using LORVIVIO.Base.Logging;
using LORVIVIO.Editor.Controls;
using LORVIVIO.TechArt.UI.ViewModels;
using LORVIVIO.TechArt.UI.Views;

namespace LORVIVIO.TechArt.UI.Windows
{
    /// <summary>
    /// Represents the main window for a service application.
    /// </summary>
    public class ServiceApplicationMainWindow : RsMainWindow
    {
        #region Fields

        private readonly ServiceApplicationMainViewModel _mainViewModel;

        #endregion // Fields

        #region Constructors
        public ServiceApplicationMainWindow(ServiceApplicationMainViewModel mainViewModel)
        {
            this.ResizeMode = ResizeMode.CanResizeWithGrip;
            this.ShowProjectIdentifier = false;
            this.ShowToolBarTray = false;
            // Topmost follows the view model's AlwaysOnTop once DataContext is set at the end of
            // the constructor.
            this.SetBinding(Window.TopmostProperty, "AlwaysOnTop");

            // Create the content of the status bar.
            Grid statusContent = new Grid();

            TextBlock statusStringLeft = new TextBlock
            {
                Margin = new Thickness(2),
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center
            };
            statusStringLeft.SetBinding(TextBlock.TextProperty, "StatusStringLeft");

            TextBlock statusStringRight = new TextBlock
            {
                Margin = new Thickness(2),
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };
            statusStringRight.SetBinding(TextBlock.TextProperty, "StatusStringRight");

            // Both text blocks share the grid's single cell; their opposite horizontal alignments
            // keep them at either end of the bar.
            statusContent.Children.Add(statusStringLeft);
            statusContent.Children.Add(statusStringRight);

            this.StatusContent = statusContent;

            // Create the content of the window
            Grid content = new Grid();

            LogView logView = new LogView();
            // The log view's data context is the view model's LogViewModel, not the main view
            // model.
            logView.SetBinding(DataContextProperty, "LogViewModel");
            content.Children.Add(logView);

            this.Content = content;

            Closing += OnClosing;
            this._mainViewModel = mainViewModel;
            this.DataContext = this._mainViewModel;
        }
        #endregion // Constructors

        private void OnClosing(object sender, CancelEventArgs e)
        {
            // ShutdownRequested is read before it is set, so a repeated close attempt logs a
            // different message.
            string msg = _mainViewModel.ShutdownRequested
                ? "Shutdown has already been requested."
                : "Shutdown requested received.";

            LogFactory.ApplicationLog.Warning(msg);

            _mainViewModel.ShutdownRequested = true;

            // This handler cancels every close attempt, so the window stays open after only
            // recording the request.
            e.Cancel = true;
        }
    } // ServiceApplicationMainWindow
} // LORVIVIO.TechArt.UI.Windows
