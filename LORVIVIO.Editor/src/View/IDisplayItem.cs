using System.Windows.Media.Imaging;

namespace LORVIVIO.Editor.View
{
    /// <summary>
    /// When implemented represents an item shown with a text and an icon.
    /// </summary>
    public interface IDisplayItem
    {
        /// <summary>Gets the icon of the item, or null.</summary>
        BitmapSource Icon { get; }

        /// <summary>Gets the text of the item.</summary>
        string Text { get; }
    } // LORVIVIO.Editor.View.IDisplayItem {Interface}
} // LORVIVIO.Editor.View namespace
