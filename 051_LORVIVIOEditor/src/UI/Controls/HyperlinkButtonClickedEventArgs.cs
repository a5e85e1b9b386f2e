using System.Windows;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// Provides data for the click event.
    /// </summary>
    public class HyperlinkButtonClickedEventArgs : RoutedEventArgs
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="HyperlinkButtonClickedEventArgs"/> class.
        /// </summary>
        /// <param name="source">
        /// The instance containing the event data.
        /// </param>
        public HyperlinkButtonClickedEventArgs(RsHyperlinkButton source)
            : base(RsHyperlinkButton.ClickEvent, source)
        {
        }
        #endregion
    } // LORVIVIO.Editor.UI.Controls.HyperlinkButtonClickedEventArgs {Class}
} // LORVIVIO.Editor.UI.Controls {Namespace}
