using LORVIVIO.Editor.UI.Input;
using LORVIVIO.Editor.UI.Docking.Controls.Primitives;

namespace LORVIVIO.Editor.UI.Docking.Controls.Bindings
{
    /// <summary>
    /// Represents an implementation of the <see cref="CommandAction{T}"/> class that allows
    /// the content of the <see cref="Input.DockingCommands.HideTabCmd"/> command to be
    /// executed.
    /// </summary>
    internal class HideTabBinding : ViewBindingBase
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="HideTabBinding"/> class.
        /// </summary>
        public HideTabBinding()
            : base(Input.DockingCommands.HideTabCmd)
        {
        }
        #endregion Constructors

        #region Methods

        /// <summary>
        /// Binds the <see cref="Input.DockingCommands.HideTabCmd"/> command with the default
        /// implementation to the specified docking manager.
        /// </summary>
        public static void Bind()
        {
            Bind<HideTabBinding>();
        }

        /// <summary>
        /// Hides the tab of the targeted view when it is the only visible item in its group.
        /// </summary>
        /// <param name="e">
        /// The event arguments containing the command information.
        /// </param>
        protected override void OnExecutedOverride(ICommandRoutedArgs e)
        {
            RsViewGroupItemControl item = GetTargetView(e);
            // Hiding is only allowed when the item is the sole visible one in its group, so a
            // group never shows several items without tabs.
            if (item != null && item.Owner.VisibleItemCount == 1)
            {
                item.HideTab = true;
            }
        }

        /// <summary>
        /// Determines whether the command to hide the tab can be invoked at this moment in time.
        /// </summary>
        /// <param name="e">
        /// The event arguments containing the command information.
        /// </param>
        /// <returns>
        /// True if a targeted view is the only visible item in its group; otherwise, false.
        /// </returns>
        protected override bool QueryCanExecuteOverride(ICommandRoutedArgs e)
        {
            RsViewGroupItemControl item = GetTargetView(e);
            // Must match the execute check so the command is enabled only when executing would
            // change something.
            return item != null && item.Owner.VisibleItemCount == 1;
        }
        #endregion Methods
    }
}
