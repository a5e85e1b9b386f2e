using System.Windows;
using System.Windows.Media;
using LORVIVIO.Editor.UI.Data;
using LORVIVIO.Editor.UI.Media;
using LORVIVIO.Editor.UI.Media.Imaging;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// Represents a path based icon.
    /// </summary>
    public partial class RsPathIcon : Primitives.RsIconElement
    {
        #region Methods
        /// <summary>
        /// Creates an icon resource for this instance.
        /// </summary>
        /// <param name="theme">The theme the icon is going to be displayed on.</param>
        /// <param name="size">The size of the icon.</param>
        /// <returns>The icon resource for this instance.</returns>
        protected override IconResource GetResource(BaseTheme theme, int size)
        {
            // With no geometry there is nothing to draw, so no resource is made, whatever the fill
            // or stroke.
            if (this.Data == null)
            {
                return null;
            }

            // Theme and size are ignored; the same path is drawn for every theme and size.
            return this.CreateIconResource();
        }

        /// <summary>
        /// Gets a value indicating whether the theme inversion should be allowed.
        /// </summary>
        /// <returns>
        /// True if theme inversion should be allowed; otherwise false.
        /// </returns>
        protected override bool IsThemeInversionAllowed()
        {
            // Unlike RsIcon, which asks its Source, this comes straight from the property.
            return this.AllowThemeInversion;
        }

        /// <summary>
        /// Responsible for doing anything we need to do once the allow theme inversion
        /// property changes.
        /// </summary>
        /// <param name="source">The object that the property exists on.</param>
        private static void OnAllowThemeInversionChanged(DependencyObject source)
        {
            ((RsPathIcon)source).OnThemeInversionAllowedChanged();
        }

        /// <summary>
        /// Responsible for doing anything we need to do once the fill property
        /// changes.
        /// </summary>
        /// <param name="source">The object that the property exists on.</param>
        private static void OnFillChanged(DependencyObject source)
        {
            ((RsPathIcon)source).InvalidateIconResources();
        }

        /// <summary>
        /// Responsible for doing anything we need to do once the path property
        /// changes.
        /// </summary>
        /// <param name="source">The object that the property exists on.</param>
        private static void OnPathValueChanged(DependencyObject source)
        {
            ((RsPathIcon)source).InvalidateIconResources();
        }

        /// <summary>
        /// Creates the icon resource.
        /// </summary>
        /// <returns>The icon resource for this instance.</returns>
        private IconResource CreateIconResource()
        {
            // A new resource is built each time from a snapshot of the current property values;
            // later property changes reach it only through InvalidateIconResources.
            PathIconResource resource = new PathIconResource();
            resource.Data = this.Data;
            resource.Fill = this.Fill;
            resource.Stretch = this.Stretch;
            resource.Stroke = this.Stroke;
            resource.StrokeThickness = this.StrokeThickness;
            return resource;
        }
        #endregion // Methods
    } // LORVIVIO.Editor.UI.Controls.PathIcon {Class}
} // LORVIVIO.Editor.UI.Controls {Namespace}
