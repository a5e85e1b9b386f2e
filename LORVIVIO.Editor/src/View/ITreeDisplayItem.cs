using System.Windows;

namespace LORVIVIO.Editor.View
{
    /// <summary>
    /// An item shown in a tree that can mark itself as modified through its font.
    /// </summary>
    public interface ITreeDisplayItem : IHieraricalDisplayItem
    {
        /// <summary>
        /// Gets a value indicating whether the item has unsaved changes.
        /// </summary>
        bool IsModified { get; }

        /// <summary>
        /// Gets the font style the item's text is shown in.
        /// </summary>
        FontStyle FontStyle { get; }

        /// <summary>
        /// Gets the font weight the item's text is shown in.
        /// </summary>
        FontWeight FontWeight { get; }
    } // LORVIVIO.Editor.View.ITreeDisplayItem {Interface}
} // LORVIVIO.Editor.View namespace
