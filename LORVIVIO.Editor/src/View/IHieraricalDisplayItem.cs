using System.Windows.Media.Imaging;

namespace LORVIVIO.Editor.View
{
    /// <summary>
    /// Heirarchical view model, used when we have an hierarchical display item root collection.
    /// </summary>
    public interface IHieraricalDisplayItem : IDisplayItem
    {
        /// <summary>
        /// Is this item able to expand to show sub-items?
        /// </summary>
        bool IsExpandable { get; }

        /// <summary>
        /// Image when expanded.
        /// </summary>
        BitmapSource ExpandedIcon { get; }
    } // IHeirarchicalDisplayItem

} // LORVIVIO.Editor.View namespace
