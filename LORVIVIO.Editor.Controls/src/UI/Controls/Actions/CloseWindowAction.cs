using System;
using System.Windows;
using LORVIVIO.Editor.UI.Input;
using LORVIVIO.Editor.UI.Native;

namespace LORVIVIO.Editor.UI.Controls.Actions
{
    /// <summary>
    /// Represents a command action that can be used to close the window for which this action
    /// has been attached.
    /// </summary>
    public class CloseWindowAction : UI.Input.CommandAction<UIElement>
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="CloseWindowAction"/> class.
        /// </summary>
        public CloseWindowAction()
            : base(WindowCommands.CloseWindowCmd)
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// Binds an instance of this action to the given window.
        /// </summary>
        /// <param name="element">
        /// The element whose parent window will have this action bound to.
        /// </param>
        public static void Bind(UIElement element)
        {
            UI.Input.CommandAction<UIElement>.Bind<CloseWindowAction>(element);
        }

        /// <summary>
        /// Called when the <see cref="CommandAction{T}.Command"/> is invoked and the action
        /// is to be executed. This will close the window that contains the sender.
        /// </summary>
        /// <param name="e">
        /// The <see cref="CommandActionBase{T}.ICommandRoutedArgs"/> object defining the state.
        /// </param>
        protected override void OnExecutedOverride(CommandActionBase<UIElement>.ICommandRoutedArgs e)
        {
            IntPtr handle = GetHandle(e);
            // The close message is sent only when the window exists and its close item is enabled.
            // This matches the can-execute check.
            if (handle != IntPtr.Zero && NativeMethods.IsCloseEnabled(handle))
            {
                NativeMethods.SendCloseMessage(handle);
            }
        }

        /// <summary>
        /// Called when the <see cref="CommandAction{T}.Command"/> is invoked and the owner
        /// of this action is checking to see if the command is allowed to be performed.
        /// </summary>
        /// <param name="e">
        /// The <see cref="CommandActionBase{T}.ICommandRoutedArgs"/> that defines the state
        /// when the action was invoked.
        /// </param>
        /// <returns>
        /// A value indicating whether this action instance handles the action execute request
        /// for the given window.
        /// </returns>
        protected override bool QueryCanExecuteOverride(CommandActionBase<UIElement>.ICommandRoutedArgs e)
        {
            IntPtr handle = GetHandle(e);
            return handle != IntPtr.Zero && NativeMethods.IsCloseEnabled(handle);
        }

        private static IntPtr GetHandle(CommandActionBase<UIElement>.ICommandRoutedArgs e)
        {
            UIElement sender = CommandActionBase<UIElement>.GetSender(e);
            DependencyObject dependent = sender as DependencyObject;
            // Uses the window that contains the sender. The sender does not have to be a window
            // itself.
            Window window = Window.GetWindow(dependent);
            return NativeMethods.GetHandle(window);
        }
        #endregion
    } // LORVIVIO.Editor.UI.Controls.Actions.CloseWindowAction {Class}
} // LORVIVIO.Editor.UI.Controls.Actions {Namespace}
