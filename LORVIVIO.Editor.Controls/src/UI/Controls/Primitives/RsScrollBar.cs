using System.Windows.Controls.Primitives;

namespace LORVIVIO.Editor.UI.Controls.Primitives
{
    /// <summary>
    /// The <see cref="ScrollBar"/> for the <see cref="RsScrollViewer"/> control.
    /// </summary>
    public class RsScrollBar : ScrollBar
    {
    } // LORVIVIO.Editor.UI.Controls.Primitives.RsScrollBar {Class}
} // LORVIVIO.Editor.UI.Controls.Primitives {Namespace}
