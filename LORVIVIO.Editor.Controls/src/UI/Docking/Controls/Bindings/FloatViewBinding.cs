using LORVIVIO.Editor.UI.Input;
using LORVIVIO.Editor.UI.Docking.Controls.Primitives;

namespace LORVIVIO.Editor.UI.Docking.Controls.Bindings
{
    /// <summary>
    /// Represents an implementation of the <see cref="CommandAction{T}"/> class that allows
    /// the content of the <see cref="Input.DockingCommands.FloatViewCmd"/> command to be
    /// redirected to the visual tree defined by a docking manager and its visual child.
    /// </summary>
    public class FloatViewBinding : UI.Input.CommandAction<RsDockingManager>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="FloatViewBinding"/> class.
        /// </summary>
        public FloatViewBinding()
            : base(Input.DockingCommands.FloatViewCmd)
        {
        }
        #endregion Constructors

        #region Methods

        /// <summary>
        /// Binds the <see cref="Input.DockingCommands.FloatViewCmd"/> command with the default
        /// implementation to the specified docking manager.
        /// </summary>
        public static void Bind()
        {
            Bind<FloatViewBinding>();
        }

        /// <summary>
        /// Invokes the <see cref="RsDockingManager.Float(RsViewGroupItemControl)"/> method for the
        /// item specified inside the args.
        /// </summary>
        /// <param name="e">
        /// The event arguments containing the command information.
        /// </param>
        protected override void OnExecutedOverride(ICommandRoutedArgs e)
        {
            RsDockingManager manager = GetSender(e);
            RsViewGroupItemControl item = GetParameter<RsViewGroupItemControl>(e);
            if (item != null && manager.CanFloat(item))
            {
                manager.Float(item);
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
            // A tool window that forbids floating is refused here before the manager is asked.
            if (item?.View is RsToolWindow toolWindow && !toolWindow.CanFloat)
            {
                return false;
            }

            // Other view types are left entirely to the manager's CanFloat.
            return item != null && manager.CanFloat(item);
        }
        #endregion Methods
    }
}
