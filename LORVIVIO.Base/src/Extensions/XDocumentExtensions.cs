using System.IO;
using System.Xml.Linq;

namespace LORVIVIO.Base.Extensions
{
    /// <summary>
    /// Extension methods on <see cref="XDocument"/> instances.
    /// </summary>
    public static class XDocumentExtensions
    {
        /// <summary>
        /// Saves the XDocument to the given filename.
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <param name="filename"></param>
        public static void SaveToFile(this XDocument xmlDoc, string filename)
        {
            // FileMode.Create truncates an existing file; FileShare.Read lets other readers open
            // it while the write is in progress.
            using (FileStream fs = File.Open(filename, FileMode.Create, FileAccess.Write, FileShare.Read))
            using (TextWriter tw = new StreamWriter(fs))
            {
                // The writer is disposed before the stream, so the buffered text is flushed to the
                // file.
                xmlDoc.Save(tw);
            }
        }
    }
} // LORVIVIO.Base.Extensions namespace
