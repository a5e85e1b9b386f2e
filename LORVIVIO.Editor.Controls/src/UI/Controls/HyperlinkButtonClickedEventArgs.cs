using System.Windows;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// Provides data for the click event.
    /// </summary>
    public class HyperlinkButtonClickEventArgs : UIRoutedEventArgs
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="HyperlinkButtonClickEventArgs"/> class.
        /// </summary>
        /// <param name="source">
        /// The instance containing the event data.
        /// </param>
        public HyperlinkButtonClickEventArgs(RsHyperlinkButton source)
            : base(RsHyperlinkButton.ClickEvent, source)
        {
        }
        #endregion
    } // LORVIVIO.Editor.UI.Controls.HyperlinkButtonClickEventArgs {Class}
} // LORVIVIO.Editor.UI.Controls {Namespace}
