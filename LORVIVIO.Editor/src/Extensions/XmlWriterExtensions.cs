using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Xml;

namespace LORVIVIO.Editor.Extensions
{
    /// <summary>
    /// Provides extension methods for the <see cref="XmlWriter"/> class.
    /// </summary>
    public static class XmlWriterExtensions
    {
        public static async Task WriteElementContentAsColorAsync(this XmlWriter writer, Color colour, String xmlColourName = "Colour")
        {
            // The colour is written as a decimal ARGB integer, which the reader parses back with
            // XmlConvert.ToInt64.
            await writer.WriteElementStringAsync(null, xmlColourName, null, colour.ToArgb().ToString()).ConfigureAwait(false);
        }
    } // LORVIVIO.Editor.Extensions.XmlWriterExtensions {Class}
} // LORVIVIO.Editor.Extensions {Namespace}
