using LORVIVIO.Editor.UI.Docking.Controls.Primitives;
using LORVIVIO.Editor.UI.Docking.Input;
using LORVIVIO.Editor.UI.Input;

namespace LORVIVIO.Editor.UI.Docking.Controls.Bindings
{
    /// <summary>
    /// Provides the bindings for the <see cref="DockingCommands.HideViewCmd"/> command.
    /// </summary>
    internal class HideViewBinding : ViewBindingBase
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="HideViewBinding"/> class.
        /// </summary>
        public HideViewBinding()
            : base(DockingCommands.HideViewCmd)
        {
        }
        #endregion Constructors

        #region Methods
        /// <summary>
        /// Binds the command to this markup extension instance.
        /// </summary>
        public static void Bind()
        {
            // Registers this binding against RsViewGroupItemControl, so the command is only routed
            // through that control type; call it once before the command is expected to work.
            UI.Input.CommandAction<RsViewGroupItemControl>.Bind<HideViewBinding>();
        }

        /// <summary>
        /// Hides the view inside the given view group item.
        /// </summary>
        /// <param name="e">
        /// Reference to the object containing the user defined information.
        /// </param>
        protected override void OnExecutedOverride(ICommandRoutedArgs e)
        {
            // A null view means the target is not a tool window, and the command then does
            // nothing. SetCurrentValue keeps any binding or style on IsHidden in place instead of
            // replacing it with a local value.
            GetViewToHide(e)?.SetCurrentValue(RsToolWindow.IsHiddenProperty, true);
        }

        /// <summary>
        /// When overridden in a derived class, gets a value indicating whether this command can
        /// execute with the current set of information.
        /// </summary>
        /// <param name="e">
        /// Reference to the object containing the user defined information.
        /// </param>
        /// <returns>
        /// True if this command can execute with the current set of information; otherwise,
        /// false.
        /// </returns>
        protected override bool QueryCanExecuteOverride(ICommandRoutedArgs e)
        {
            // Uses the same lookup as execution, so the command is enabled exactly when there is a
            // tool window to hide.
            return GetViewToHide(e) != null;
        }
        #endregion Methods

        #region Command Handling Methods
        /// <summary>
        /// Gets the tool window that should be hidden for the given command arguments.
        /// </summary>
        /// <param name="e">
        /// Reference to the object containing the user defined information.
        /// </param>
        /// <returns>
        /// The tool window to hide, or null if the target view is not a tool window.
        /// </returns>
        private static RsToolWindow GetViewToHide(ICommandRoutedArgs e)
        {
            // The "as" cast gives null both when there is no target view and when the view is some
            // other kind, and both callers treat null as "nothing to hide".
            return GetTargetView(e)?.View as RsToolWindow;
        }
        #endregion Command Handling Methods
    } // LORVIVIO.Editor.UI.Docking.Controls.Bindings.HideViewBinding {Class}
} // LORVIVIO.Editor.UI.Docking.Controls.Bindings {Namespace}
