using System;
using LORVIVIO.Editor.UI.Controls;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives.Operators
{
    /// <summary>
    /// Represents an operator that defines the behaviour when the 'IsActive'
    /// dependency property is changed on a <see cref="RsDockingView"/> object.
    /// </summary>
    internal class IsActiveValueChangedOperator : ScopedViewOperator
    {
        #region Fields
        /// <summary>
        /// The <see cref="RsDockingView"/> object whose 'IsActive' property changed.
        /// </summary>
        public readonly RsDockingView _view;
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="IsActiveValueChangedOperator"/> class.
        /// </summary>
        /// <param name="manager">
        /// The manager which owns the changed tool window.
        /// </param>
        /// <param name="view">
        /// The <see cref="RsDockingView"/> that represents the element that is to be
        /// manipulated by this operator.
        /// </param>
        public IsActiveValueChangedOperator(RsDockingManager manager, RsDockingView view) :
            base(manager)
        {
            _view = view;
        }
        #endregion // Constructors

        #region Methods
        /// <summary>
        /// Method that contains the actual code of the operator.
        /// </summary>
        protected override void ExecuteOverride()
        {
            // When the view becomes active it is shown first, creating a container if there is
            // none, so the group can then be selected and activated.
            if (_view.IsActive)
            {
                // Ensure that the view is visible and if it's current position is not
                // going to be taken care of we've finished here.
                IViewLocation location = ShowView(_view);
                if (location.Item != null)
                {
                    location.Group.SelectedItem = location.Item;
                    Activator.Activate(Manager, location.Group);
                }
            }
            else if (VisualTree.FindView(Manager, _view) != null &&
                Manager.InternalActiveView == _view)
            {
                Manager.ClearActiveView();
            }
        }
        #endregion // Methods
    } // LORVIVIO.Editor.UI.Docking.Controls.Primitives.Operators.IsActiveValueChangedOperator {Class}
} // LORVIVIO.Editor.UI.Docking.Controls.Primitives.Operators {Namespace}
