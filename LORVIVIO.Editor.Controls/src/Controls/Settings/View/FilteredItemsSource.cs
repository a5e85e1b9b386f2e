using System;
using System.Collections.ObjectModel;
using LORVIVIO.Editor.View;

namespace LORVIVIO.Editor.Controls.Settings.View
{
    /// <summary>
    /// An observable collection of items that can be used as the source of a filtered view.
    /// </summary>
    internal class FilteredItemsSource : ObservableCollection<Object>, IFilteredItemsSource
    {
        #region Methods

        /// <summary>
        /// Gets the behavior to apply to a descendants when the specified parent isn't part
        /// of the current filtered result set.
        /// </summary>
        /// <param name="item">
        /// The parent item whose descendants are being filtered.
        /// </param>
        /// <returns>
        /// The behaviour that includes all of the descendants.
        /// </returns>
        public FilterDescendantBehaviour GetFilterDescendantsBehavior(Object item)
        {
            // Every item keeps all of its descendants whatever the filter result for the item
            // itself.
            return FilterDescendantBehaviour.IncludeAllDescendants;
        }
        #endregion Methods
    }
}
