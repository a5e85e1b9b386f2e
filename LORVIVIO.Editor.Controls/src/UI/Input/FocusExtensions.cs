using System.Windows;
using System.Windows.Input;

namespace LORVIVIO.Editor.UI.Input
{
    /// <summary>
    /// Provides several extra methods that can be used to control focusing.
    /// </summary>
    public static class FocusExtensions
    {
        /// <summary>
        /// Moves the keyboard focus in the first direction.
        /// </summary>
        /// <param name="element">
        /// The element that is moving focus.
        /// </param>
        /// <returns>
        /// True if the focus was successfully moved; otherwise, false.
        /// </returns>
        public static bool MoveFocusToFirst(this FrameworkElement element)
        {
            // Moves focus to the first focusable element within this element. Returns false if
            // none accepts focus.
            return element.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
        }
    } // LORVIVIO.Editor.UI.Input.FocusExtensions {Class}
} // LORVIVIO.Editor.UI.Input {Namespace}
