using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using LORVIVIO.Editor;
using LORVIVIO.Editor.Controls.Converters;
using LORVIVIO.Editor.Controls.Helpers;
using LORVIVIO.Editor.Imaging;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Defines a converter that converts a number of different values into one, used for calling
    /// the ConvertCore method.
    /// </summary>
    internal class CrispImageSourceConverter : IMultiValueConverter
    {
        #region Methods
        /// <param name="values">
        /// An System.Array of values from the binding sources that is produced by the source
        /// binding.
        /// </param>
        /// <param name="targetType">
        /// The type of binding target property.
        /// </param>
        /// <param name="parameter">
        /// The converter parameter to use.
        /// </param>
        /// <param name="culture">
        /// The culture to use in the converter.
        /// </param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object Convert(
            object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null)
            {
                throw new SmartArgumentNullException(() => values);
            }

            // The binding must supply nine values in this order; every cast except the first
            // throws if a value has the wrong type or is missing.
            ImageLibrary library = values[0] as ImageLibrary;
            ImageMoniker moniker = (ImageMoniker)values[1];
            double width = (double)values[2];
            double height = (double)values[3];
            Brush background = (Brush)values[4];
            bool greyscale = (bool)values[5];
            Color bias = (Color)values[6];
            // The dpi value is read here but sizing uses the device DPI from DpiHelper.
            double dpi = (double)values[7];
            double scale = (double)values[8];
            return ConvertCore(library, moniker, width, height, background, greyscale, bias, dpi, scale);
        }

        public object[] ConvertBack(
            object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Converts the element specified by the id to an image source to be used.
        /// </summary>
        /// <param name="library">
        /// The library attached to the crisp image that requested this conversion.
        /// </param>
        /// <param name="moniker">
        /// The image moniker that represents the image to convert.
        /// </param>
        /// <param name="width">The width of the image to return.</param>
        /// <param name="height">The height of the image to return.</param>
        /// <param name="background">
        /// The background colour the image source returned uses.
        /// </param>
        /// <param name="greyscale">
        /// A value indicating whether the image source returned should be greyscaled.
        /// </param>
        /// <param name="bias">
        /// The colour the image source returned should be biased towards.
        /// </param>
        /// <param name="dpi">
        /// A value indicating whether the image source returned should use the systems dpi
        /// settings.
        /// </param>
        /// <returns>
        /// The image source for the specified element at the given dimensions.
        /// </returns>
        private static ImageSource ConvertCore(
            ImageLibrary library,
            ImageMoniker moniker,
            double width,
            double height,
            Brush background,
            bool greyscale,
            Color bias,
            double dpi,
            double scale)
        {
            // With no library on the requesting image, the main window's library is used, and a
            // new empty one if that is also missing.
            if (library == null)
            {
                Window window = Application.Current?.MainWindow;
                if (window != null)
                {
                    library = RsCrispImage.GetImageLibrary(window);
                }

                if (library == null)
                {
                    library = new ImageLibrary();
                }
            }

            BrushToColourConverter converter = new BrushToColourConverter();
            Color colour = converter.Convert(background);
            // Scales logical units against 96 DPI; 16 units at 144 DPI and scale 1 give 24 device
            // pixels.
            width = width * (DpiHelper.DeviceDpiX / 96.0) * scale;
            height = height * (DpiHelper.DeviceDpiY / 96.0) * scale;
            DeviceSize size =
                new DeviceSize((short)Math.Round(width), (short)Math.Round(height));
            // A transparent background counts as no background colour.
            Color? nullable = colour != Colors.Transparent ? colour : (Color?)null;
            ImageAttributes attributes =
                new ImageAttributes(size, nullable, greyscale, bias);

            return library.GetImage(moniker, attributes);
        }
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.CrispImageSourceConverter {Class}
} // LORVIVIO.Editor.Controls {Namespace}
