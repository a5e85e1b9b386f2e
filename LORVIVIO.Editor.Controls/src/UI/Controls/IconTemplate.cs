using System.Windows;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// Describes the visual tree of an icon; <see cref="FrameworkTemplate.LoadContent"/> creates
    /// a new <see cref="Primitives.RsIconElement"/> each time it is loaded, so several controls can
    /// show the same icon.
    /// </summary>
    public class IconTemplate : DataTemplate
    {
    } // LORVIVIO.Editor.UI.Controls.IconTemplate {Class}
} // LORVIVIO.Editor.UI.Controls {Namespace}
