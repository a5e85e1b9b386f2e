using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using LORVIVIO.Editor.Controls;

namespace LORVIVIO.TechArt.UI
{
    /// <summary>
    /// The application's icon in the notification area, with a context menu, a command for a
    /// double click and balloon tips.
    /// </summary>
    public class TrayIcon : RsTaskbarIcon
    {
        #region Fields
        /// <summary>
        /// Identifies the <see cref="DoubleClickCommand"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DoubleClickCommandProperty =
            DependencyProperty.Register("DoubleClickCommand", typeof(ICommand), typeof(TrayIcon));

        /// <summary>
        /// How long a balloon tip stays open.
        /// </summary>
        private static readonly TimeSpan BalloonDuration = TimeSpan.FromSeconds(5);

        /// <summary>
        /// The balloon tip shown; null when none is open.
        /// </summary>
        private Popup _balloon;
        #endregion

        #region Constructors
        /// <summary>
        /// Adds the icon to the notification area, with an empty context menu.
        /// </summary>
        public TrayIcon()
        {
            this.ContextMenu = new ContextMenu();
        }
        #endregion

        #region Properties
        /// <summary>
        /// The command run when the icon is double clicked.
        /// </summary>
        public ICommand DoubleClickCommand
        {
            get { return (ICommand)this.GetValue(DoubleClickCommandProperty); }
            set { this.SetValue(DoubleClickCommandProperty, value); }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Runs the <see cref="DoubleClickCommand"/>.
        /// </summary>
        protected override void OnDoubleClick()
        {
            ICommand command = this.DoubleClickCommand;
            if (command != null && command.CanExecute(null))
            {
                command.Execute(null);
            }
        }

        /// <summary>
        /// Shows a balloon tip with the title and message at the bottom right of the work area;
        /// it closes after a few seconds or when clicked.
        /// </summary>
        public void ShowBalloonTip(string title, string message, BalloonIcon icon)
        {
            this.CloseBalloon();

            StackPanel panel = new StackPanel { Margin = new Thickness(8), MaxWidth = 320 };
            panel.Children.Add(new TextBlock { Text = title, FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap });
            panel.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap });
            Border border = new Border
            {
                Child = panel,
                Background = SystemColors.InfoBrush,
                BorderBrush = SystemColors.ActiveBorderBrush,
                BorderThickness = new Thickness(1),
                ToolTip = icon.ToString(),
            };

            Rect workArea = SystemParameters.WorkArea;
            this._balloon = new Popup
            {
                Child = border,
                Placement = PlacementMode.AbsolutePoint,
                HorizontalOffset = workArea.Right - 330,
                VerticalOffset = workArea.Bottom - 100,
                StaysOpen = true,
                IsOpen = true,
            };
            border.MouseLeftButtonUp += (sender, e) => this.CloseBalloon();

            DispatcherTimer timer = new DispatcherTimer { Interval = BalloonDuration };
            Popup shown = this._balloon;
            timer.Tick += (sender, e) =>
            {
                timer.Stop();
                if (ReferenceEquals(shown, this._balloon))
                {
                    this.CloseBalloon();
                }
            };
            timer.Start();
        }

        private void CloseBalloon()
        {
            if (this._balloon != null)
            {
                this._balloon.IsOpen = false;
                this._balloon = null;
            }
        }
        #endregion
    }
}
