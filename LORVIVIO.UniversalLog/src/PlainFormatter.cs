using System.IO;
using System.Windows.Documents;

namespace LORVIVIO.UniversalLog
{
    /**
     * Plain text message formatter; which correctly consumes unknown paragraphs
     * including multiple paragraphs in the new document.
     */
    public class PlainFormatter : ITextFormatter
    {
        #region ITextFormatter Implemenation

        /**
        * FlowDocument Content to Plain Text.
        */
        public string GetText(FlowDocument document)
        {
            TextRange textRange = new TextRange(document.ContentStart, document.ContentEnd);
            return (textRange.Text);
        }

        /**
         * Plain Text to FlowDocument Content.
         */
        public void SetText(FlowDocument document, string text)
        {
            // Any failure while rebuilding the blocks is rethrown as InvalidDataException, and the
            // original exception is not kept.
            try
            {
                if (string.IsNullOrEmpty(text))
                {
                    // Attempting to set to empty, clear the FlowDocument.
                    document.Blocks.Clear();
                }
                else
                {
                    // The whole text becomes one paragraph; line breaks inside it stay in the Run
                    // rather than making new paragraphs.
                    document.Blocks.Clear();
                    document.Blocks.Add(new Paragraph(new Run(text)));
                }
            }
            catch
            {
                throw new InvalidDataException("Data provided is not in the correct RTF format.");
            }
        }
        #endregion // ITextFormatter Implemenation
    }

} // LORVIVIO.UniversalLog namespace
