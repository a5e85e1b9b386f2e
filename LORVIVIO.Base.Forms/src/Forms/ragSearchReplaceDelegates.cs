/*
 * Handler signatures for the search begin, complete and rich-text-box events, each taking a sender
 * and its own args.
 */
using System;

namespace LORVIVIO.Base.Forms
{
    /// <summary>
    /// The begin event reuses the general search/replace args rather than a begin-specific type.
    /// </summary>
    public delegate void rageSearchBeginEventHandler( System.Object sender, rageSearchReplaceEventArgs e );
    public delegate void rageSearchCompleteEventHandler( System.Object sender, rageSearchCompleteEventArgs e );
    public delegate void rageSearchReplaceRichTextBoxEventHandler( System.Object sender, rageSearchReplaceRichTextBoxEventArgs e );
}
