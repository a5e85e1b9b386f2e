using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace LORVIVIO.Editor.UI.Controls.Primitives
{
    /// <summary>
    /// Represents an object used to show and hold adornment visualisation for selectors which are
    /// used within handled tool windows.
    /// </summary>
    public class AdornerVisualizer
    {
        #region Fields
        /// <summary>
        /// The element to add the adorner layer to when shown.
        /// </summary>
        private readonly UIElement _adornedElement;

        /// <summary>
        /// The currently cached adorner if it is currently added to the adorner layer.
        /// </summary>
        private Adorner? _cachedAdorner;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="AdornerVisualizer"/> class.
        /// </summary>
        /// <param name="adornedElement">
        /// The element to that the adorner will be attached to.
        /// </param>
        public AdornerVisualizer(UIElement adornedElement)
        {
            _adornedElement = adornedElement;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Hides the cached adorner if it has not been hidden already.
        /// </summary>
        public void Hide()
        {
            // Calling Hide more than once, or before anything has been shown, does nothing.
            if (_cachedAdorner != null)
            {
                // The layer is found from the adorner's current visual parent rather than being
                // looked up again from the adorned element. This means removal still works if the
                // element's adorner layer can no longer be found.
                AdornerLayer? layer = VisualTreeHelper.GetParent(_cachedAdorner) as AdornerLayer;
                if (layer != null)
                {
                    layer.Remove(_cachedAdorner);
                }

                // The reference is cleared even when no parent layer was found, so a detached
                // adorner is dropped and not removed twice.
                _cachedAdorner = null;
            }
        }

        /// <summary>
        /// Sets whether the visualisation is visible based on the specified value using the
        /// specified style for the visualisation. This method hides the previously shown item.
        /// </summary>
        /// <param name="isVisible">
        /// A value indicating whether the visualisation should be visible.
        /// </param>
        /// <param name="style">
        /// The style to use when building the visualisation.
        /// </param>
        public void SetVisibility(bool isVisible, Style style)
        {
            // Hiding always comes first, so at most one adorner from this instance is in the layer
            // at any time.
            this.Hide();
            if (isVisible)
            {
                this.ShowCore(style);
            }
        }

        /// <summary>
        /// Shows the visualisation using the specified style for the visualisation. This method
        /// hides the previously shown item.
        /// </summary>
        /// <param name="style">
        /// The style to use when building the visualisation.
        /// </param>
        public void Show(Style style)
        {
            this.Hide();
            this.ShowCore(style);
        }

        /// <summary>
        /// Shows the visualisation using the specified style for the visualisation.
        /// </summary>
        /// <param name="style">
        /// The style to use when building the visualisation.
        /// </param>
        private void ShowCore(Style style)
        {
            // Nothing is shown when the element has no adorner layer above it, for example before
            // it is in a visual tree, or when no style is given. In both cases _cachedAdorner
            // stays null.
            AdornerLayer? layer = AdornerLayer.GetAdornerLayer(_adornedElement);
            if (layer == null || style == null)
            {
                return;
            }

            _cachedAdorner = new StyleBasedAdorner(_adornedElement, style);
            layer.Add(_cachedAdorner);
        }
        #endregion
    } // LORVIVIO.Editor.UI.Controls.Primitives.AdornerVisualizer {Class}
} // LORVIVIO.Editor.UI.Controls.Primitives {Namespace}
