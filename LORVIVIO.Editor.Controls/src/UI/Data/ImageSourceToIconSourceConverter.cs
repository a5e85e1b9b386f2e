using System.Windows.Media;
using LORVIVIO.Editor.UI.Controls.Primitives;

namespace LORVIVIO.Editor.UI.Data
{
    /// <summary>
    /// Provides the value converter that can be used to convert a <see cref="ImageSource"/>
    /// instance to a <see cref="IconSource"/> implementation.
    /// </summary>
    public class ImageSourceToIconSourceConverter : BindingConverter<ImageSource, IconSource>
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ImageSourceToIconSourceConverter"/> class.
        /// </summary>
        public ImageSourceToIconSourceConverter()
        {
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets or sets a value indicating whether the <see cref="BindingConverter{TSource, TTarget}.ConvertOverride(TSource)"/>
        /// should allow theme inversion on the resulting <see cref="IconSource"/> instance.
        /// </summary>
        public bool AllowThemeInversion { get; set; }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Converts the supplied value to the <see cref="IconSource"/> representation.
        /// </summary>
        /// <param name="value">
        /// The value that is to be converted.
        /// </param>
        /// <returns>
        /// The value converted from the supplied top a <see cref="IconSource"/> value.
        /// </returns>
        protected override IconSource ConvertOverride(ImageSource value)
        {
            // The flag is read on each conversion, so changing it affects only later conversions.
            // A null image is passed on to IconSource.Create unchanged.
            return IconSource.Create(value, AllowThemeInversion);
        }
        #endregion Methods
    } // LORVIVIO.Editor.UI.Data.ImageSourceToIconSourceConverter {Class}
} // LORVIVIO.Editor.UI.Data {Namespace}
