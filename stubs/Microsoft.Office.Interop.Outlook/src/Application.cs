// Stand-in for the Outlook host program's interop (Microsoft.Office.Interop.Outlook): the application object
// that the code reaches through COM by Outlook's class ID.
using System;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// Outlook's application object.
    /// </summary>
    public interface Application
    {
        /// <summary>
        /// Creates a new item of the given type (a <see cref="MailItem"/> for
        /// <see cref="OlItemType.olMailItem"/>).
        /// </summary>
        Object CreateItem(OlItemType ItemType);
    }
}
