using System;
using System.IO;
using System.Windows.Media.Imaging;
using System.Globalization;

namespace LORVIVIO.Editor.Controls.Converters
{
    /// <summary>
    /// Converts from a filepath to a image on disk to a BitmapSource object that uses
    /// cache to keep it in memory.
    /// </summary>
    public class FilepathToCachedBitmapSourceConverter : ValueConverter<String, BitmapSource>
    {
        #region Methods
        /// <summary>
        /// When overridden in a derived class, converts a given value to the specified type.
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="param">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value.
        /// </returns>
        protected override BitmapSource Convert(String value, Object param, CultureInfo culture)
        {
            // File.Exists returns false, not an exception, for null, empty or invalid paths and
            // for unreadable locations.
            if (!File.Exists(value))
            {
                return null;
            }

            BitmapImage bitmap = null;
            // An IOException from opening or decoding is absorbed; any other exception reaches the
            // caller.
            try
            {
                bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.StreamSource = new FileStream(value, FileMode.Open, FileAccess.Read);
                // OnLoad must be set before EndInit. It reads the whole image during EndInit, so
                // the stream can be disposed straight after and the file is not left open.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.EndInit();
                // A frozen bitmap can be used from any thread.
                bitmap.Freeze();
                bitmap.StreamSource.Dispose();
            }
            catch (IOException) { bitmap = null; }

            return bitmap;
        }
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.Converters.FilepathToCachedBitmapSourceConverter {Class}
} // LORVIVIO.Editor.Controls.Converters {Namespace}
