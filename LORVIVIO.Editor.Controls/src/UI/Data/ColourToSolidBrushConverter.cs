using System.Windows.Media;

namespace LORVIVIO.Editor.UI.Data
{
    /// <summary>
    /// Provides a converter that can be used to convert between a <see cref="Color"/> and a
    /// <see cref="SolidColorBrush"/>.
    /// </summary>
    public class ColourToSolidBrushConverter : BindingConverter<Color, SolidColorBrush>
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ColourToSolidBrushConverter"/> class.
        /// </summary>
        public ColourToSolidBrushConverter()
        {
        }
        #endregion Constructors

        #region Methods
        /// <summary>
        /// Converts the supplied value to the <see cref="SolidColorBrush"/> representation.
        /// </summary>
        /// <param name="value">
        /// The value that is to be converted.
        /// </param>
        /// <returns>
        /// The converted <see cref="SolidColorBrush"/>.
        /// </returns>
        protected override SolidColorBrush ConvertOverride(Color value)
        {
            // A new brush is created on every conversion, so nothing is cached between calls.
            SolidColorBrush brush = new SolidColorBrush(value);
            // A frozen brush is read-only and can be used across threads and shared by many
            // elements without change tracking.
            if (brush.CanFreeze)
            {
                brush.Freeze();
            }

            return brush;
        }
        #endregion Methods
    } // LORVIVIO.Editor.UI.Data.ColourToSolidBrushConverter {Class}
} // LORVIVIO.Editor.UI.Data {Namespace}
