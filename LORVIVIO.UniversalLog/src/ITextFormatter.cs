/*
 * Declares a contract that reads a FlowDocument's content as text and writes text back into it.
 */
using System.Windows.Documents;

namespace LORVIVIO.UniversalLog
{
    public interface ITextFormatter
    {
        string GetText(FlowDocument document);
        void SetText(FlowDocument document, string text);
    }

} // LORVIVIO.UniversalLog namespace
