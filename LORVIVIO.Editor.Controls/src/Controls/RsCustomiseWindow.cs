using System.Windows;
using System.Windows.Controls;
using LORVIVIO.Editor.Controls.Customisation;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// The window in which the user arranges the tool bars and their commands.
    /// </summary>
    public class RsCustomiseWindow : RsWindow
    {
        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="RsCustomiseWindow"/> class, showing the
        /// tool bar tray's tool bars.
        /// </summary>
        public RsCustomiseWindow()
        {
            this.Title = "Customise";
            this.Width = 800;
            this.Height = 500;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            ContainerCollectionEditor toolBars = new ContainerCollectionEditor
            {
                DataContext = CommandToolBarViewModel.CreateForToolBarTray(),
                Margin = new Thickness(8),
            };

            Button closeButton = new Button
            {
                Content = "Close",
                IsCancel = true,
                IsDefault = true,
                MinWidth = 75,
                Margin = new Thickness(8),
                HorizontalAlignment = HorizontalAlignment.Right,
            };
            closeButton.Click += (sender, e) => this.Close();

            DockPanel root = new DockPanel();
            DockPanel.SetDock(closeButton, Dock.Bottom);
            root.Children.Add(closeButton);
            root.Children.Add(toolBars);
            this.Content = root;
        }
        #endregion // Constructors
    } // LORVIVIO.Editor.Controls.RsCustomiseWindow {Class}
} // LORVIVIO.Editor.Controls {Namespace}
