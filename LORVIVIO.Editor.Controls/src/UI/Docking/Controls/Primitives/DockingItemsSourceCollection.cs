using System.Windows;
using LORVIVIO.Editor.UI.Controls;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives
{
    /// <summary>
    /// Provides a collection type for the items control that can resolve a docking view instance
    /// for an item within the collection.
    /// </summary>
    public abstract class DockingItemsSourceCollection : ItemsSourceCollection
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DockingItemsSourceCollection"/> class.
        /// </summary>
        internal DockingItemsSourceCollection()
        {
        }

        /// <summary>
        /// Adds a new content presenter to this collection.
        /// </summary>
        /// <returns>
        /// The content presenter that actually got put into this collection.
        /// </returns>
        internal abstract RsViewContentPresenter CreateContentPresenterForItem();

        /// <summary>
        /// Creates a new docking view instance for the item within this collection.
        /// </summary>
        /// <returns>
        /// The newly created View instance.
        /// </returns>
        internal abstract RsDockingView GetDockingViewForItem();

        /// <summary>
        /// Gets the template that is applied to the given item instance.
        /// </summary>
        /// <param name="item">
        /// The item whose corresponding template should be returned.
        /// </param>
        /// <returns>
        /// The template that is applied to the given item.
        /// </returns>
        internal abstract IDockingViewTemplate GetTemplate(object item);
    }
}
