using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Documents;

namespace LORVIVIO.UniversalLog
{

    /// <summary>
    /// RTF TextFormatter class, used to get the string from
    /// an RTF document in a FlowDocument as well as setting one.
    /// </summary>
    public class RtfFormatter : ITextFormatter
    {

        /// <summary>
        /// Get the text from an RTF document in a FlowDocument
        /// </summary>
        /// <param name="document">The FlowDocument</param>
        /// <returns>The contents of the FlowDocument, RTF formatted</returns>
        public string GetText(FlowDocument document)
        {
            TextRange range = new TextRange(document.ContentStart, document.ContentEnd);
            // Saving to a memory stream keeps the RTF in memory; the stream is disposed once its
            // bytes are copied out.
            using (MemoryStream stream = new MemoryStream())
            {
                range.Save(stream, DataFormats.Rtf);
                // The saved bytes are decoded with the system ANSI code page, so the returned
                // string is what SetText expects to read back.
                return Encoding.Default.GetString(stream.ToArray());
            }
        }

        /// <summary>
        /// Set a FlowDocument with some text in the RTF format
        /// </summary>
        /// <param name="document">The FlowDocument in which to set the text</param>
        /// <param name="text">RTF formatted text to load into the FlowDocument</param>
        public void SetText(FlowDocument document, string text)
        {
            try
            {
                // Null or empty text empties the document instead of being passed to the RTF
                // parser.
                if (String.IsNullOrEmpty(text))
                {
                    document.Blocks.Clear();
                    return;
                }

                TextRange range = new TextRange(document.ContentStart, document.ContentEnd);
                // The text is encoded as ASCII, so any character above 127 becomes '?' before it
                // is loaded.
                using (MemoryStream stream = new MemoryStream(Encoding.ASCII.GetBytes(text)))
                {
                    // Load replaces the whole range, so the old contents are overwritten rather
                    // than added to.
                    range.Load(stream, DataFormats.Rtf);
                }
            }
            catch
            {
                // Any failure, whether in parsing or in the document, is reported as
                // InvalidDataException and the inner exception is lost.
                throw new InvalidDataException("Data provided is not in the correct RTF format.");
            }
        }

    } // RtfFormatter
} // LORVIVIO.UniversalLog
