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
    public class DataGridSelectedItemsBindBehaviour
        : SelectedItemsBindBehaviour<DataGrid>
    {
        /// <summary>
        /// Determines the list of items in the specified selector that are currently selected.
        /// </summary>
        /// <param name="target">
        /// The <see cref="System.Windows.Controls.DataGrid"/> to target.
        /// </param>
        /// <returns>
        /// The list in the specified selector that stores the currently selected items.
        /// </returns>
        protected override IList GetTargetSelectedItems(DataGrid target)
        {
            // A single-selection grid exposes no list to write into, so returning null makes every
            // sync step skip the grid.
            if (target.SelectionMode == DataGridSelectionMode.Single)
            {
                return null;
            }

            return target.SelectedItems;
        }
    }
}
