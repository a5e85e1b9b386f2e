using System;
using LORVIVIO.Editor.UI.Controls;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives.Operators
{
    /// <summary>
    /// Represents an operator that defines the behaviour when the 'IsSelected'
    /// dependency property is changed on a <see cref="RsDockingView"/> object.
    /// </summary>
    internal class IsSelectedValueChangedOperator : ScopedViewOperator
    {
        #region Fields
        /// <summary>
        /// The <see cref="RsDockingView"/> object whose 'IsSelected' property changed.
        /// </summary>
        public readonly RsDockingView _view;
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="IsSelectedValueChangedOperator"/>
        /// class.
        /// </summary>
        /// <param name="manager">
        /// The manager which owns the changed view.
        /// </param>
        /// <param name="view">
        /// The view object that is being changed.
        /// </param>
        public IsSelectedValueChangedOperator(RsDockingManager manager, RsDockingView view)
            : base(manager)
        {
            this._view = view;
        }
        #endregion // Constructors

        #region Methods
        /// <summary>
        /// Method that contains the actual code of the operator.
        /// </summary>
        protected override void ExecuteOverride()
        {
            if (_view.IsSelected)
            {
                IViewLocation location = VisualTree.FindView(Manager, _view);
                // Nothing happens when the view has no container or is already selected.
                if (location.Item != null && location.Item.IsSelected == false)
                {
                    RsViewGroupItemControl currentItem =
                        VisualTree.FindView(Manager, Manager.InternalActiveView).Item;
                    // The current active item's selection state is read before selecting the new
                    // item, because selecting it can deselect the active one.
                    bool setActiveIfChanged = currentItem?.IsSelected == true;
                    location.Item.IsSelected = true;
                    // Activation moves to the newly selected group only when the active item was
                    // selected before and has lost its selection.
                    if (setActiveIfChanged && Manager.InternalActiveView.IsSelected != true)
                    {
                        Activator.Activate(Manager, location.Group);
                        return;
                    }
                }
            }
            else
            {
                IViewLocation location = VisualTree.FindView(Manager, _view);
                if (location.Item != null && location.Item.IsSelected)
                {
                    // IsActive is read before deselecting, since deselecting may change it.
                    bool setActiveIfChanged = location.Item.IsActive == true;
                    location.Item.IsSelected = false;
                    if (setActiveIfChanged)
                    {
                        // Activation moves to the next candidate only when the deselected item
                        // held activation.
                        Activator.ActivateFromRemovedView(Manager, location.Group);
                    }
                }
            }
        }
        #endregion // Methods
    } // LORVIVIO.Editor.UI.Docking.Controls.Primitives.Operators.IsSelectedValueChangedOperator {Class}
} // LORVIVIO.Editor.UI.Docking.Controls.Primitives.Operators {Namespace}
