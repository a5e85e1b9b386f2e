using System;
using System.Windows;
using LORVIVIO.Editor.UI.Controls.Primitives;
using LORVIVIO.Editor.UI.Data;
using LORVIVIO.Editor.UI.Media;
using LORVIVIO.Editor.UI.Media.Imaging;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// Represents an icon.
    /// </summary>
    public partial class RsIcon : RsIconElement
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="RsIcon"/> class.
        /// </summary>
        public RsIcon()
        {
            // Coercion runs once at construction so an icon created without a Source starts
            // Collapsed; the coerce callback alone would not fire until Visibility or Source
            // changes.
            this.CoerceValue(System.Windows.UIElement.VisibilityProperty);
        }
        #endregion // Constructors

        #region Methods
        /// <summary>
        /// Creates an icon resource for this instance.
        /// </summary>
        /// <param name="theme">The theme the icon is going to be displayed on.</param>
        /// <param name="size">The size of the icon.</param>
        /// <returns>The icon resource for this instance.</returns>
        protected override IconResource GetResource(BaseTheme theme, int size)
        {
            // With no Source, or when the Source gives no resource for this theme and size, null
            // is returned and nothing is drawn.
            if (this.Source != null)
            {
                IconResource resource = this.Source.GetIconResource(theme, size);
                if (resource != null)
                {
                    // The resource comes back filled with the inherited text foreground, so the
                    // icon follows the surrounding text colour.
                    return resource.WithFill(System.Windows.Documents.TextElement.GetForeground(this));
                }
            }

            return null;
        }

        /// <summary>
        /// Gets a value indicating whether the theme inversion should be allowed.
        /// </summary>
        /// <returns>
        /// True if theme inversion should be allowed; otherwise false.
        /// </returns>
        protected override bool IsThemeInversionAllowed()
        {
            // Inversion is refused when there is no Source; otherwise the Source decides.
            return this.Source != null && this.Source.IsThemeInversionAllowed();
        }

        /// <summary>
        /// Coerces the visibility to always be collapsed if the icon source is null
        /// otherwise it returns the base value.
        /// </summary>
        /// <param name="source">The object that the function should be applied to.</param>
        /// <param name="baseValue">The base value for the property.</param>
        /// <returns>A coerced version of the visibility.</returns>
        private static Visibility CoerceVisibility(DependencyObject source, Visibility baseValue)
        {
            return ((RsIcon)source).CoerceVisibility(baseValue);
        }

        /// <summary>
        /// Responsible for doing anything we need to do once the foreground property
        /// changes.
        /// </summary>
        /// <param name="source">The object that the property exists on.</param>
        private static void OnForegroundChanged(DependencyObject source)
        {
            ((RsIcon)source).OnForegroundChanged();
        }

        /// <summary>
        /// Responsible for doing anything we need to do once the source property
        /// changes.
        /// </summary>
        /// <param name="source">The object that the property exists on.</param>
        /// <param name="oldValue">The old value of the property.</param>
        /// <param name="newValue">The new value of the property.</param>
        private static void OnSourceChanged(DependencyObject source, IconSource oldValue, IconSource newValue)
        {
            ((RsIcon)source).OnSourceChanged(oldValue, newValue);
        }

        /// <summary>
        /// Coerces the visibility to always be collapsed if the icon source is null
        /// otherwise it returns the base value.
        /// </summary>
        /// <param name="baseValue">The base value for the property.</param>
        /// <returns>A coerced version of the visibility.</returns>
        private Visibility CoerceVisibility(Visibility baseValue)
        {
            // Collapsed instead of Hidden, so an icon with no Source takes up no layout space.
            if (this.Source == null)
            {
                return Visibility.Collapsed;
            }

            return baseValue;
        }

        /// <summary>
        /// Called when the inherited foreground changes; rebuilding is skipped while there is no
        /// Source, since nothing is drawn.
        /// </summary>
        private void OnForegroundChanged()
        {
            if (this.Source != null)
            {
                this.InvalidateIconResources();
            }
        }

        /// <summary>
        /// Invoked when the value of the Source property changes.
        /// </summary>
        /// <param name="oldValue">The old value of the Source property.</param>
        /// <param name="newValue">The new value of the Source property.</param>
        private void OnSourceChanged(IconSource oldValue, IconSource newValue)
        {
            // Visibility is re-coerced first so that setting or clearing Source shows or collapses
            // the icon.
            this.CoerceValue(System.Windows.UIElement.VisibilityProperty);
            if (oldValue != null)
            {
                // The old source is unsubscribed so it no longer keeps this icon alive or triggers
                // redraws after it has been replaced.
                oldValue.VisualInvalidated -= this.OnSourceVisualInvalidated;
            }

            if (newValue != null)
            {
                newValue.VisualInvalidated += this.OnSourceVisualInvalidated;
            }

            // Resources are rebuilt even when the new value is null, so the old icon is dropped.
            this.InvalidateIconResources();
        }

        /// <summary>
        /// Invoked when the source has reported one of its visuals have been invalidated and
        /// it might need to be re-rendered.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="args">A System.EventArgs that contains the event data.</param>
        private void OnSourceVisualInvalidated(object sender, EventArgs args)
        {
            this.InvalidateIconResources();
        }
        #endregion // Methods
    } // LORVIVIO.Editor.UI.Controls.Icons {Class}
} // LORVIVIO.Editor.UI.Controls {Namespace}
