using LORVIVIO.Editor.UI.Controls;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives.Operators
{
    /// <summary>
    /// Represents an operator that defines the behaviour when the 'IsHidden'
    /// dependency property is changed on a <see cref="RsToolWindow"/> object.
    /// </summary>
    internal class IsHiddenValueChangedOperator : ScopedViewOperator
    {
        #region Fields
        /// <summary>
        /// The <see cref="RsToolWindow"/> whose hidden state is going to be changed.
        /// </summary>
        public readonly RsToolWindow _toolWindow;
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="IsHiddenValueChangedOperator"/> class.
        /// </summary>
        /// <param name="manager">
        /// The manager which owns the changed tool window.
        /// </param>
        /// <param name="toolWindow">
        /// The tool window object that is being changed.
        /// </param>
        public IsHiddenValueChangedOperator(RsDockingManager manager, RsToolWindow toolWindow)
            : base(manager)
        {
            _toolWindow = toolWindow;
        }
        #endregion // Constructors

        #region Methods
        /// <summary>
        /// Method that contains the actual code of the operator.
        /// </summary>
        protected override void ExecuteOverride()
        {
            // Hiding returns at once; the selection fix below applies only when showing.
            if (_toolWindow.IsHidden)
            {
                HideToolWindow(_toolWindow);
                return;
            }

            IViewLocation location = ShowView(_toolWindow);
            // The shown item is selected only when it is the group's only visible item; otherwise
            // the current selection is kept.
            if (location.Group.VisibleItemCount == 1)
            {
                location.Group.SelectedItem = location.Item;
            }
        }
        #endregion // Methods
    } // LORVIVIO.Editor.UI.Docking.Controls.Primitives.Operators.IsHiddenValueChangedOperator {Class}
} // LORVIVIO.Editor.UI.Docking.Controls.Primitives.Operators {Namespace}
