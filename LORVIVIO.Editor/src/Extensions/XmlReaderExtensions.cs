/*
 * Reads typed values from XML element content: a point from separated numbers, an image from
 * base64 data, and a colour from an integer string. The point and colour readers take the
 * element's text through the base library's string reader. The image reader decodes the base64
 * content in chunks into memory. Each awaited call uses ConfigureAwait(false), so continuations
 * need not return to the calling thread.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;

namespace LORVIVIO.Editor.Extensions
{
    /// <summary>
    /// Provides extension methods for the <see cref="XmlReader"/> class.
    /// </summary>
    public static class XmlReaderExtensions
    {
        public static async Task<Point> ReadElementContentAsPointAsync(this XmlReader reader, string localName, char separator = ',')
        {
            string[] values = (await LORVIVIO.Base.Extensions.XmlReaderExtensions.ReadElementContentAsStringAsync(reader, localName, String.Empty).ConfigureAwait(false)).Split(separator);

            double x = 0;
            double y = 0;
            if (values.Any())
            {
                // A part that fails to parse leaves its coordinate at 0, and parts after the
                // second are ignored, so "3.5,abc,7" gives (3.5, 0).
                double.TryParse(values[0], out x);
                if (values.Length > 1)
                {
                    double.TryParse(values[1], out y);
                }
            }

            return new Point(x, y);
        }

        public static async Task<ImageSource> ReadElementContentAsImageSourceAsync(this XmlReader reader, string localName)
        {
            // Null is returned without reading when the reader is not at the start of the named
            // element.
            if (!reader.IsStartElement(localName))
            {
                return null;
            }

            using (MemoryStream ms = new MemoryStream())
            {
                int count = 0;
                byte[] buffer = new byte[1000];
                // Each call decodes at most 1000 bytes, and a return of 0 ends the loop at the end
                // of the element's content.
                while ((count = await reader.ReadElementContentAsBase64Async(buffer, 0, buffer.Length).ConfigureAwait(false)) > 0)
                {
                    ms.Write(buffer, 0, count);
                }

                if (ms.Length == 0)
                {
                    return null;
                }

                // The stream is rewound so decoding starts at its first byte, and OnLoad makes
                // EndInit read every byte before the using block disposes the stream.
                ms.Seek(0, SeekOrigin.Begin);
                BitmapImage imgsrc = new BitmapImage();
                imgsrc.BeginInit();
                imgsrc.CacheOption = BitmapCacheOption.OnLoad;
                imgsrc.StreamSource = ms;
                imgsrc.EndInit();
                imgsrc.Freeze();
                return imgsrc;
            }
        }

        public static async Task<Color> ReadElementContentAsColorAsync(this XmlReader reader, String colourName = "Colour")
        {
            // The text is parsed as a 64-bit integer and then cast to uint to form the colour.
            return ColorExtensions.FromArgb((uint)XmlConvert.ToInt64(await LORVIVIO.Base.Extensions.XmlReaderExtensions.ReadElementContentAsStringAsync(reader, colourName, String.Empty).ConfigureAwait(false)));
        }
    } // LORVIVIO.Editor.Extensions.XmlReaderExtensions {Class}
} // LORVIVIO.Editor.Extensions {Namespace}
