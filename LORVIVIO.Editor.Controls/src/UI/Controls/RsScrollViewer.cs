using System.Windows.Controls;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// The default scroll viewer control.
    /// </summary>
    public class RsScrollViewer : ScrollViewer
    {
    }
}
