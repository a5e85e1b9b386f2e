using System;
using System.Windows;
using LORVIVIO.Editor.UI.Input;
using LORVIVIO.Editor.UI.Native;

namespace LORVIVIO.Editor.UI.Controls.Actions
{
    /// <summary>
    /// Represents a command action that can be used to maximize the window for which this
    /// action has been attached.
    /// </summary>
    public class MaximizeWindowAction : UI.Input.CommandAction<UIElement>
    {
        #region Constants
        /// <summary>
        /// The system command identifier for maximizing a window.
        /// </summary>
        private const int MaximizeCommand = 0xF030;

        /// <summary>
        /// The window message used to send a system command.
        /// </summary>
        private const uint SystemCommandMessage = 0x0112;
        #endregion Constants

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="MaximizeWindowAction"/> class.
        /// </summary>
        public MaximizeWindowAction()
            : base(Input.WindowCommands.MaximizeWindowCmd)
        {
        }
        #endregion Constructors

        #region Methods
        /// <summary>
        /// Binds an instance of this action to the given window.
        /// </summary>
        /// <param name="element">
        /// The element whose parent window will have this action bound to.
        /// </param>
        public static void Bind(UIElement element)
        {
            UI.Input.CommandAction<UIElement>.Bind<MaximizeWindowAction>(element);
        }

        /// <summary>
        /// Called when the <see cref="CommandAction{T}.Command"/> is invoked and the action
        /// is to be executed. This will maximize the specified window.
        /// </summary>
        /// <param name="e">
        /// The <see cref="CommandActionBase{T}.ICommandRoutedArgs"/> object defining the state.
        /// </param>
        protected override void OnExecutedOverride(CommandActionBase<UIElement>.ICommandRoutedArgs e)
        {
            IntPtr handle = GetHandle(e);
            if (handle == IntPtr.Zero)
            {
                return;
            }

            // Sent synchronously, unlike the posted system-menu commands. Execution finishes only
            // after the window has handled it.
            IntPtr wParam = new IntPtr(MaximizeCommand);
            NativeMethods.SendMessage(
                handle,
                SystemCommandMessage,
                wParam,
                IntPtr.Zero);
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
        /// True if this command can be executed by the action handler; otherwise false.
        /// </returns>
        protected override bool QueryCanExecuteOverride(
            CommandActionBase<UIElement>.ICommandRoutedArgs e)
        {
            IntPtr handle = GetHandle(e);
            if (handle == IntPtr.Zero)
            {
                return false;
            }

            WindowStyles style = NativeMethods.GetWindowStyle(handle);
            // Maximize is offered only when the window has the maximize box style, even if the
            // window is already maximized.
            return (style & WindowStyles.WS_MAXIMIZEBOX) == WindowStyles.WS_MAXIMIZEBOX;
        }

        private static IntPtr GetHandle(CommandActionBase<UIElement>.ICommandRoutedArgs e)
        {
            UIElement sender = CommandActionBase<UIElement>.GetSender(e);
            DependencyObject dependent = sender as DependencyObject;
            Window window = Window.GetWindow(dependent);
            return NativeMethods.GetHandle(window);
        }
        #endregion Methods
    } // LORVIVIO.Editor.UI.Controls.Actions.MaximizeWindowAction {Class}
} // LORVIVIO.Editor.UI.Controls.Actions {Namespace}
