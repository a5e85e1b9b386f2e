using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

namespace LORVIVIO.Editor.UI.Controls.Primitives
{
    /// <summary>
    /// Represents a custom <c>Popup</c> that is used as the presenter for the
    /// <c>FlyoutControl</c>.
    /// </summary>
    public interface IFlyoutPresenter
    {
        #region Properties

        /// <summary>
        /// Gets the frame work element that the parent flyout control is relative to.
        /// </summary>
        FrameworkElement PlacementTarget { get; }
        #endregion

        #region Methods

        /// <summary>
        /// Determines whether this presenter is focused or contains the focused element.
        /// </summary>
        /// <returns>
        /// True if this presenter or one of its descendants has the focus; otherwise, false.
        /// </returns>
        bool IsFocusedOrHasFocusWithin();

        /// <summary>
        /// If the flyouts host element is still keyboard focused, then this
        /// method is called when the flyout first closes.
        /// </summary>
        void OnFlyoutClosed();

        /// <summary>
        /// When the flyout is about to close then this method is called.
        /// </summary>
        void OnFlyoutClosing();

        /// <summary>
        /// Called when the flyout has been opened completely and the focused
        /// element has been restored.
        /// </summary>
        void OnFlyoutOpened();

        /// <summary>
        /// When the flyout is about to open then this method is called.
        /// </summary>
        /// <param name="placementTarget">
        ///     The placement target.
        /// </param>
        void OnFlyoutOpening(FrameworkElement placementTarget);
        #endregion Methods
    } // LORVIVIO.Editor.UI.Controls.Primitives.IFlyoutPresenter {Interface}
} // LORVIVIO.Editor.UI.Controls.Primitives
