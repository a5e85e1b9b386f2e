namespace LORVIVIO.Editor.Controls.Dock.ViewModel
{
    /// <summary>
    /// The view model that owns the items of a docking pane whose items come from a bound
    /// collection; the pane asks it to remove and reorder them.
    /// </summary>
    public interface IDockingParent
    {
        /// <summary>
        /// Moves the item at the specified index one place to the left.
        /// </summary>
        /// <param name="index">
        /// The index of the item; greater than zero.
        /// </param>
        void MoveItemLeft(int index);

        /// <summary>
        /// Moves the item at the specified index one place to the right.
        /// </summary>
        /// <param name="index">
        /// The index of the item; less than the index of the last item.
        /// </param>
        void MoveItemRight(int index);

        /// <summary>
        /// Removes the specified item.
        /// </summary>
        /// <param name="item">
        /// The item to remove.
        /// </param>
        void RemoveItem(IDockingPaneItem item);
    } // LORVIVIO.Editor.Controls.Dock.ViewModel.IDockingParent {Interface}
} // LORVIVIO.Editor.Controls.Dock.ViewModel {Namespace}
