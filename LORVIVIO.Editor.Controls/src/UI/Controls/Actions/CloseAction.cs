using System.Linq;
using System.Windows;
using LORVIVIO.Editor.SharedCommands;
using LORVIVIO.Editor.UI;
using LORVIVIO.Editor.UI.Input;

namespace LORVIVIO.Editor.UI.Controls.Actions
{
    /// <summary>
    /// Provides an action that is triggered when the command <see cref="SolvitraCommands.Close"/>
    /// is called from some source; will close the window the command was sent to.
    /// </summary>
    public class CloseAction : UI.Input.CommandAction<Window>
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="CloseAction"/> class.
        /// </summary>
        public CloseAction()
            : base(SolvitraCommands.Close)
        {
        }
        #endregion Constructors

        #region Methods
        /// <summary>
        /// Attaches this action instance to the given <see cref="Window"/> object
        /// if it hasn't already been attached before. Once the action has been bound it will
        /// be executed when the action is triggered on the source window.
        /// </summary>
        /// <param name="window">
        /// The window instance this action is to be bound to.
        /// </param>
        public static void Bind(Window window)
        {
            UI.Input.CommandAction<Window>.Bind<CloseAction>(window);
        }

        /// <summary>
        /// Called when the <see cref="SolvitraCommands.Close"/> command is
        /// invoked and the action is to be executed. This closes the window the command was
        /// sent to.
        /// </summary>
        /// <param name="e">
        /// The <see cref="CommandActionBase{T}.ICommandRoutedArgs"/> object defining the state.
        /// </param>
        protected override void OnExecutedOverride(
            CommandActionBase<Window>.ICommandRoutedArgs e)
        {
            Window window = CommandActionBase<Window>.GetSender(e);
            // If the sender is null, nothing is closed.
            window?.Close();
        }
        #endregion Methods
    } // LORVIVIO.Editor.UI.Controls.Actions.CloseAction {Class}
} // LORVIVIO.Editor.UI.Controls.Actions {Namespace}
