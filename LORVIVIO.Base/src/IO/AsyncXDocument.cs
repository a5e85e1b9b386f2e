/*
 * Loads an XDocument without blocking by reading the whole file or stream into a string
 * asynchronously and then parsing that string in memory; each overload disposes its reader when
 * done.
 */
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace LORVIVIO.Base.IO
{
    public static class AsyncXDocument
    {
        public static async Task<XDocument> LoadAsync(string filePath)
        {
            using (var reader = File.OpenText(filePath))
            {
                // ConfigureAwait(false) lets parsing resume on any thread instead of the caller's
                // context; the parse itself is synchronous and starts only once the full text is
                // read.
                return XDocument.Parse(await reader.ReadToEndAsync().ConfigureAwait(false));
            }
        }

        public static async Task<XDocument> LoadAsync(string filePath, LoadOptions loadOptions)
        {
            using (var reader = File.OpenText(filePath))
            {
                return XDocument.Parse(await reader.ReadToEndAsync().ConfigureAwait(false), loadOptions);
            }
        }

        public static async Task<XDocument> LoadAsync(Stream stream)
        {
            // Disposing this reader also closes the caller's stream; the overload taking
            // leaveStreamOpen can keep it open.
            using (var reader = new StreamReader(stream))
            {
                return XDocument.Parse(await reader.ReadToEndAsync().ConfigureAwait(false));
            }
        }

        public static async Task<XDocument> LoadAsync(
            Stream stream,
            LoadOptions loadOptions,
            Encoding encoding,
            int bufferSize,
            bool leaveStreamOpen)
        {
            // Byte order mark detection is turned off, so the text is decoded with the given
            // encoding only.
            using (var reader = new StreamReader(stream, encoding, false, bufferSize, leaveStreamOpen))
            {
                return XDocument.Parse(await reader.ReadToEndAsync().ConfigureAwait(false), loadOptions);
            }
        }
    }
}
