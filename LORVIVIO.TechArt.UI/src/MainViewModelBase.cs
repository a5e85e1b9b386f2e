using System;
using System.Windows;
using System.Windows.Media;
using LORVIVIO.Editor;
using LORVIVIO.Editor.Controls.Themes;

namespace LORVIVIO.TechArt.UI
{
    /// <summary>
    /// Base view model for a main window that exposes a status bar.
    /// </summary>
    public class MainViewModelBase : ViewModelBase
    {
        #region Fields
        /// <summary>
        /// Private backing field for the <see cref="StatusText"/> property.
        /// </summary>
        private string _statusText = "Ready.";

        /// <summary>
        /// The color to display the status bar control as.
        /// </summary>
        private Brush _statusBarColor;
        #endregion

        #region Properties
        #region StatusBarColor
        /// <summary>
        /// Gets or sets the color to display the status bar control as.
        /// </summary>
        public Brush StatusBarColor
        {
            get { return _statusBarColor; }
            set
            {
                SetProperty(ref this._statusBarColor, value);
            }
        }
        #endregion

        #region StatusText
        /// <summary>
        /// Gets or sets the status text.
        /// </summary>
        public string StatusText
        {
            get { return this._statusText; }
            set { this.SetProperty(ref this._statusText, value); }
        }
        #endregion
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="MainViewModelBase"/> class.
        /// </summary>
        public MainViewModelBase()
        {
           
        }
        #endregion

        #region Public Functions
        /// <summary>
        /// Sets the status text, colours the status bar by severity and logs the message.
        /// </summary>
        /// <param name="message">
        /// The status message to show.
        /// </param>
        /// <param name="severity">
        /// The severity of the message.
        /// </param>
        public void SetStatus(string message = "Ready.", Severity severity = Severity.Default)
        {
            // A null message leaves the status, colours and log untouched.
            if (message == null)
            {
                return;
            }

            // These keys hold application-wide resources, so changing them affects every window in
            // the app.
            Object errorColour = ThemeBrushes.WindowBorderKey;
            Object statusTextDark = ThemeBrushes.WindowStatusTextKey;

            if (severity == Severity.Warning)
            {
                StatusBarColor = _brushOrange;

                // Resources.Add throws when the key already exists, so existing entries are
                // overwritten instead.
                if (!System.Windows.Application.Current.Resources.Contains(errorColour))
                {
                    System.Windows.Application.Current.Resources.Add(errorColour, Colors.Orange);
                }
                else
                {
                    System.Windows.Application.Current.Resources[errorColour] = Colors.Orange;
                }

                if (!System.Windows.Application.Current.Resources.Contains(statusTextDark))
                {
                    System.Windows.Application.Current.Resources.Add(statusTextDark, Brushes.Black);
                }
                else
                {
                    System.Windows.Application.Current.Resources[statusTextDark] = Brushes.Black;
                }

                Log.Warning(message);
            }
            else if (severity == Severity.Error || severity == Severity.Critical)
            {
                StatusBarColor = _brushRed;

                if (!System.Windows.Application.Current.Resources.Contains(errorColour))
                {
                    System.Windows.Application.Current.Resources.Add(errorColour, Colors.Red);
                }
                else
                {
                    System.Windows.Application.Current.Resources[errorColour] = Colors.Red;
                }

                if (!System.Windows.Application.Current.Resources.Contains(statusTextDark))
                {
                    System.Windows.Application.Current.Resources.Add(statusTextDark, Brushes.Black);
                }
                else
                {
                    System.Windows.Application.Current.Resources[statusTextDark] = Brushes.Black;
                }

                Log.Error(message);
            }
            else
            {
                StatusBarColor = null;
                // Removing the overrides lets the theme's defaults show again.
                System.Windows.Application.Current.Resources.Remove(errorColour);
                System.Windows.Application.Current.Resources.Remove(statusTextDark);

                Log.Message(message);
            }

            // A repeated message gets another dot, so the user can see it was set again: "Saved"
            // becomes "Saved." and then "Saved..".
            if (this.StatusText.TrimEnd('.').Equals(message))
            {
                this.StatusText += ".";
            }
            else
            {
                this.StatusText = message;
            }
        }

        #endregion

        #region Private Fields
        /// <summary>
        /// Static solid brushes for the status bar.
        /// </summary>
        private static readonly SolidColorBrush _brushOrange = new SolidColorBrush(Colors.Orange);
        private static readonly SolidColorBrush _brushRed = new SolidColorBrush(Colors.Red);
        #endregion
    } // LORVIVIO.TechArt.UI.MainViewModelBase {Class}
} // LORVIVIO.TechArt.UI {Namespace}
