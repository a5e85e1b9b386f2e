using System.Collections;
using System.Windows.Controls;

namespace LORVIVIO.Editor.UI.Behaviours
{
    /// <summary>
    /// Defines the behaviour that coerces the list of items selected within the specified
    /// control to the specified
    /// <see cref="LORVIVIO.Editor.UI.Behaviours.SelectedItemsBindBehaviour{T}.SelectedItems"/>
    /// property value.
    /// </summary>
    public class ListBoxSelectedItemsBindBehaviour : SelectedItemsBindBehaviour<ListBox>
    {
        /// <summary>
        /// Determines the list of items in the specified selector that are currently selected.
        /// </summary>
        /// <param name="target">
        /// The <see cref="System.Windows.Controls.ListBox"/> to target.
        /// </param>
        /// <returns>
        /// The list in the specified selector that stores the currently selected items.
        /// </returns>
        protected override IList GetTargetSelectedItems(ListBox target)
        {
            // Single selection mode returns null so the sync steps skip the list box; Multiple and
            // Extended both expose SelectedItems.
            if (target.SelectionMode == SelectionMode.Single)
            {
                return null;
            }

            return target.SelectedItems;
        }
    }
}
