using System.Collections;

namespace LORVIVIO.Editor.View
{
    /// <summary>
    /// The items that pass a filter over a tree, and for each, which of its descendants are
    /// shown with it.
    /// </summary>
    public interface IFilteredItemsSource : IEnumerable
    {
        /// <summary>
        /// Gets which descendants of the specified item are shown with it.
        /// </summary>
        /// <param name="item">
        /// An item that passed the filter.
        /// </param>
        /// <returns>
        /// The descendants shown with the item.
        /// </returns>
        FilterDescendantBehaviour GetFilterDescendantsBehavior(object item);
    } // LORVIVIO.Editor.View.IFilteredItemsSource {Interface}
} // LORVIVIO.Editor.View namespace
