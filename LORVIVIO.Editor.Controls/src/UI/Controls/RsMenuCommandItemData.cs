using System;
using System.Windows.Input;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// A menu flyout command item whose command and command parameter come from the class that
    /// derives from it; they are put on the item when it is initialised.
    /// </summary>
    public abstract class RsMenuCommandItemData : RsMenuFlyoutCommandItem
    {
        #region Properties
        /// <summary>
        /// Gets the command the item executes.
        /// </summary>
        public new virtual ICommand Command
        {
            get { return null; }
        }

        /// <summary>
        /// Gets the parameter passed to the command.
        /// </summary>
        public new virtual object CommandParameter
        {
            get { return null; }
        }
        #endregion // Properties

        #region Methods
        /// <inheritdoc />
        protected override void OnInitialized(EventArgs e)
        {
            this.ApplyCommand();
            base.OnInitialized(e);
        }

        /// <inheritdoc />
        protected override void OnVisualParentChanged(System.Windows.DependencyObject oldParent)
        {
            this.ApplyCommand();
            base.OnVisualParentChanged(oldParent);
        }

        /// <summary>
        /// Puts the command and parameter of the derived class on the item, once they differ.
        /// </summary>
        private void ApplyCommand()
        {
            if (!ReferenceEquals(base.CommandParameter, this.CommandParameter))
            {
                base.CommandParameter = this.CommandParameter;
            }

            if (!ReferenceEquals(base.Command, this.Command))
            {
                base.Command = this.Command;
            }
        }
        #endregion // Methods
    } // LORVIVIO.Editor.UI.Controls.RsMenuCommandItemData {Class}
} // LORVIVIO.Editor.UI.Controls {Namespace}
