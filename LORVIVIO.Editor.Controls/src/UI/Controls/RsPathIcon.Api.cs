using System.Windows.Markup;
using System.Windows.Media;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// Represents a path based icon.
    /// </summary>
    public partial class RsPathIcon : Primitives.RsIconElement
    {
        #region Dependency Properties
        /// <summary>
        /// Identifies the <see cref="AllowThemeInversion"/> dependency property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty AllowThemeInversionProperty;

        /// <summary>
        /// Identifies the <see cref="Data"/> dependency property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty DataProperty;

        /// <summary>
        /// Identifies the <see cref="Fill"/> dependency property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty FillProperty;

        /// <summary>
        /// Identifies the <see cref="Stretch"/> dependency property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty StretchProperty;

        /// <summary>
        /// Identifies the <see cref="Stroke"/> dependency property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty StrokeProperty;

        /// <summary>
        /// Identifies the <see cref="StrokeThickness"/> dependency property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty StrokeThicknessProperty;
        #endregion // Dependency Properties

        #region Constructors
        /// <summary>
        /// Static constructor responsible for constructing all of the dependency properties that
        /// are a part of this element.
        /// </summary>
        static RsPathIcon()
        {
            // AllowThemeInversion defaults to true; a change goes to the base class through
            // OnThemeInversionAllowedChanged rather than rebuilding resources.
            UI.Data.DependencyPropertyInitialiseExtensions.Initialise(
                ref _allowThemeInversion, "AllowThemeInversion", true, OnAllowThemeInversionChanged);

            AllowThemeInversionProperty = _allowThemeInversion.Property;

            // Data, Stretch, Stroke and StrokeThickness all share one callback that rebuilds the
            // icon resources, because each is copied into the generated PathIconResource.
            UI.Data.DependencyPropertyInitialiseExtensions.Initialise(
                ref _data, "Data", OnPathValueChanged);

            DataProperty = _data.Property;

            // Fill has its own callback, but it also only rebuilds the icon resources.
            UI.Data.DependencyPropertyInitialiseExtensions.Initialise(
                ref _fill, "Fill", OnFillChanged);

            FillProperty = _fill.Property;

            // Stretch defaults to None, so the geometry is drawn at its own coordinates unless a
            // different Stretch is set.
            UI.Data.DependencyPropertyInitialiseExtensions.Initialise(
                ref _stretch, "Stretch", System.Windows.Media.Stretch.None, OnPathValueChanged);

            StretchProperty = _stretch.Property;

            UI.Data.DependencyPropertyInitialiseExtensions.Initialise(
                ref _stroke, "Stroke", OnPathValueChanged);

            StrokeProperty = _stroke.Property;

            UI.Data.DependencyPropertyInitialiseExtensions.Initialise(
                ref _strokeThickness, "StrokeThickness", OnPathValueChanged);

            StrokeThicknessProperty = _strokeThickness.Property;
        }
        #endregion // Constructors
    } // LORVIVIO.Editor.UI.Controls.PathIcon {Class}
} // LORVIVIO.Editor.UI.Controls {Namespace}
