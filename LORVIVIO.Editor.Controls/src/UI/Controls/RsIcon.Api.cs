using System.Windows.Markup;
using LORVIVIO.Editor.UI.Controls.Primitives;
using LORVIVIO.Editor.UI.Data;
using LORVIVIO.Editor.UI.Media.Imaging;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// Represents an icon.
    /// </summary>
    [ContentProperty("Source")]
    public partial class RsIcon : RsIconElement
    {
        #region Dependency Properties
        /// <summary>
        /// Identifies the <see cref="Source"/> dependency property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty SourceProperty;
        #endregion // Dependency Properties

        #region Constructors
        /// <summary>
        /// Static constructor responsible for constructing all of the dependency properties that
        /// are a part of this element.
        /// </summary>
        static RsIcon()
        {
            // A foreground change rebuilds the icon resources, because GetResource fills the icon
            // with the current foreground.
            System.Windows.Documents.TextElement.ForegroundProperty.OverrideMetadata<RsIcon>(
                new UI.Data.PropertyChangedDelegate(OnForegroundChanged));

            UI.Data.DependencyPropertyInitialiseExtensions.Initialise(
                ref _source, "Source", OnSourceChanged);

            SourceProperty = _source.Property;

            // Visibility is coerced so that an icon with no Source is always Collapsed, whatever
            // value is set or bound.
            System.Windows.UIElement.VisibilityProperty.OverrideMetadata<RsIcon, System.Windows.Visibility>(
                new UI.Data.PropertyCoerceDelegate<System.Windows.Visibility>(CoerceVisibility));
        }
        #endregion // Constructors
    } // LORVIVIO.Editor.UI.Controls.Icons {Class}
} // LORVIVIO.Editor.UI.Controls {Namespace}
