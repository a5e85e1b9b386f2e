using System.Windows.Controls;

namespace LORVIVIO.Editor.UI.Docking.Controls
{
    /// <summary>
    /// Represents a container that displays a item contained within the
    /// <see cref="RsDockGroup"/> class.
    /// </summary>
    public class RsDockGroupItem : ContentPresenter
    {
    } // LORVIVIO.Editor.UI.Docking.Controls.RsDockGroupItem {Class}
} // LORVIVIO.Editor.UI.Docking.Controls {Namespace}
