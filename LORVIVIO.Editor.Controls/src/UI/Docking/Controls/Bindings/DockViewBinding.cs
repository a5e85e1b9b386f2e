using LORVIVIO.Editor.UI.Input;
using LORVIVIO.Editor.UI.Docking.Controls.Primitives;

namespace LORVIVIO.Editor.UI.Docking.Controls.Bindings
{
    /// <summary>
    /// Represents an implementation of the <see cref="CommandAction{T}"/> class that allows
    /// the content of the <see cref="Input.DockingCommands.DockViewCmd"/> command to be
    /// redirected to the visual tree defined by a docking manager and its visual child.
    /// </summary>
    public class DockViewBinding : UI.Input.CommandAction<RsDockingManager>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DockViewBinding"/> class.
        /// </summary>
        public DockViewBinding()
            : base(Input.DockingCommands.DockViewCmd)
        {
        }
        #endregion Constructors

        #region Methods

        /// <summary>
        /// Binds the <see cref="Input.DockingCommands.DockViewCmd"/> command with the default
        /// implementation to the specified docking manager.
        /// </summary>
        public static void Bind()
        {
            Bind<DockViewBinding>();
        }

        /// <summary>
        /// Invokes the <see cref="RsDockingManager.Dock(RsViewGroupItemControl)"/>
        /// method for the item specified inside the args.
        /// </summary>
        /// <param name="e">
        /// The event arguments containing the command information.
        /// </param>
        protected override void OnExecutedOverride(ICommandRoutedArgs e)
        {
            RsDockingManager manager = GetSender(e);
            RsViewGroupItemControl item = GetParameter<RsViewGroupItemControl>(e);
            // CanDock is checked again because Execute can be invoked without an earlier
            // can-execute query.
            if (item != null && manager.CanDock(item))
            {
                manager.Dock(item);
            }
        }

        /// <summary>
        /// Determines whether the command can be invoked at this moment in time.
        /// </summary>
        /// <param name="e">
        /// The event arguments containing the command information.
        /// </param>
        /// <returns>
        /// True if the command can be invoked; otherwise, false.
        /// </returns>
        protected override bool QueryCanExecuteOverride(ICommandRoutedArgs e)
        {
            RsDockingManager manager = GetSender(e);
            RsViewGroupItemControl item = GetParameter<RsViewGroupItemControl>(e);
            // A missing or wrongly typed parameter disables the command.
            return item != null && manager.CanDock(item);
        }
        #endregion Methods
    }
}
