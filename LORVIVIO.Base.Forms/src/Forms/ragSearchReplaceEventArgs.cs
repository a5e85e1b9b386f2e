using System;
using System.Windows.Forms;

namespace LORVIVIO.Base.Forms
{
    /// <summary>
    /// Arguments of a search request: what to find, what to put in its place and the kind of
    /// search.
    /// </summary>
    public class rageSearchReplaceEventArgs : EventArgs
    {
        public rageSearchReplaceType SearchType { get; private set; }
        public String FindText { get; private set; }
        public String ReplaceText { get; private set; }

        public rageSearchReplaceEventArgs(rageSearchReplaceType searchType, String findText, String replaceText)
        {
            this.SearchType = searchType;
            this.FindText = findText;
            this.ReplaceText = replaceText;
        }
    }

    /// <summary>
    /// Arguments of a finished search: its outcome.
    /// </summary>
    public class rageSearchCompleteEventArgs : EventArgs
    {
        public rageSearchReplaceResult Result { get; private set; }

        public rageSearchCompleteEventArgs(rageSearchReplaceResult result)
        {
            this.Result = result;
        }
    }

    /// <summary>
    /// Arguments of a search over a rich text box: the box searched.
    /// </summary>
    public class rageSearchReplaceRichTextBoxEventArgs : EventArgs
    {
        public RichTextBox RichTextBox { get; private set; }

        public rageSearchReplaceRichTextBoxEventArgs(RichTextBox richTextBox)
        {
            this.RichTextBox = richTextBox;
        }
    }
}
