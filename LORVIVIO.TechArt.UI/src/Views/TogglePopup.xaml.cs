using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace LORVIVIO.TechArt.UI.Views
{
    /// <summary>
    /// Interaction logic for TogglePopup.xaml
    /// </summary>
    public partial class TogglePopup : HeaderedContentControl
    {
        #region Public events
        /// <summary>
        /// This event is raised when the popup has been closed.
        /// </summary>
        public event EventHandler PopupClosed;

        /// <summary>
        /// This event is raised when the popup has been opened.
        /// </summary>
        public event EventHandler PopupOpened;
        #endregion

        #region Public properties
        /// <summary>
        /// Gets or sets the content of the popup.
        /// </summary>
        public object PopupContent
        {
            // Null by default, which leaves the popup empty when it opens.
            get { return GetValue(PopupContentProperty); }
            set { SetValue(PopupContentProperty, value); }
        }
        #endregion

        #region Dependency Property definitions
        /// <summary>
        /// Defines the <see cref="PopupContent"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PopupContentProperty =
            DependencyProperty.Register("PopupContent", typeof(object), typeof(TogglePopup), new PropertyMetadata(null));
        #endregion


        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="TogglePopup"/> class.
        /// </summary>
        public TogglePopup()
        {
            // The style with the template is set in XAML, so the toggle and popup exist only after
            // this call.
            this.InitializeComponent();
        }
        #endregion

        #region Event Handling
        /// <summary>
        /// Called when the popup has been closed.
        /// </summary>
        private void Popup_OnClosed(object sender, EventArgs e)
        {
            // The control itself is passed as sender, not the template's Popup, so listeners never
            // see the template parts.
            PopupClosed?.Invoke(this, e);
        }

        /// <summary>
        /// Called when the mouse wheel is activated.
        /// </summary>
        private void Popup_OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Only a Popup sender is acted on; any other sender leaves the popup open.
            Popup popup = sender as Popup;
            if (popup == null)
            {
                return;
            }

            // Closing through IsOpen also unchecks the header toggle, because the template binds
            // its IsChecked two-way to the popup's IsOpen, and it raises Closed, so PopupClosed
            // reaches listeners.
            popup.IsOpen = false;
        }

        /// <summary>
        /// Called when the popup has been opened.
        /// </summary>
        private void Popup_OnOpened(object sender, EventArgs e)
        {
            PopupOpened?.Invoke(this, e);
        }
        #endregion
    } // LORVIVIO.TechArt.UI.Views.TogglePopup {Class}
} // LORVIVIO.TechArt.UI.Views {Namespace}
