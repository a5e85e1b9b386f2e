// Stand-in for the Outlook host program's interop (Microsoft.Office.Interop.Outlook): the item types that
// Application.CreateItem makes.
namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// Type of the item that Application.CreateItem makes.
    /// </summary>
    public enum OlItemType
    {
        olMailItem = 0,
    }
}
