using System;
using System.Windows;
using LORVIVIO.Editor.UI.Input;
using LORVIVIO.Editor.UI.Native;

namespace LORVIVIO.Editor.UI.Controls.Actions
{
    /// <summary>
    /// The action bound to the <see cref="WindowCommands.ShowWindowHelpCmd"/> command: it puts the window into context help mode.
    /// </summary>
    public class ShowWindowHelpAction : UI.Input.CommandAction<UIElement>
    {
        #region Constants
        /// <summary>
        /// The system command sent to the window.
        /// </summary>
        private const int SystemCommand = 0xF180;

        /// <summary>
        /// The WM_SYSCOMMAND message.
        /// </summary>
        private const uint SystemCommandMessage = 0x0112;
        #endregion Constants

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="ShowWindowHelpAction"/> class.
        /// </summary>
        public ShowWindowHelpAction()
            : base(WindowCommands.ShowWindowHelpCmd)
        {
        }
        #endregion Constructors

        #region Methods
        /// <summary>
        /// Binds this action to the specified element.
        /// </summary>
        /// <param name="element">
        /// The element the action is bound to.
        /// </param>
        public static void Bind(UIElement element)
        {
            UI.Input.CommandAction<UIElement>.Bind<ShowWindowHelpAction>(element);
        }

        /// <summary>
        /// Sends the system command to the window of the element.
        /// </summary>
        /// <param name="e">
        /// The arguments of the command.
        /// </param>
        protected override void OnExecutedOverride(CommandActionBase<UIElement>.ICommandRoutedArgs e)
        {
            IntPtr handle = GetHandle(e);
            if (handle == IntPtr.Zero)
            {
                return;
            }

            NativeMethods.SendMessage(handle, SystemCommandMessage, new IntPtr(SystemCommand), IntPtr.Zero);
        }

        /// <summary>
        /// Determines whether the command can run on the window of the element.
        /// </summary>
        /// <param name="e">
        /// The arguments of the command.
        /// </param>
        /// <returns>
        /// True when the command can run; otherwise, false.
        /// </returns>
        protected override bool QueryCanExecuteOverride(CommandActionBase<UIElement>.ICommandRoutedArgs e)
        {
            IntPtr handle = GetHandle(e);
            if (handle == IntPtr.Zero)
            {
                return false;
            }

            // Help is offered only when the window has the context help extended style.
            return NativeMethods.GetWindowExStyle(handle).HasFlag(WindowExStyles.WS_EX_CONTEXTHELP);
        }

        private static IntPtr GetHandle(CommandActionBase<UIElement>.ICommandRoutedArgs e)
        {
            UIElement sender = CommandActionBase<UIElement>.GetSender(e);
            Window window = Window.GetWindow(sender);
            return NativeMethods.GetHandle(window);
        }
        #endregion Methods
    } // LORVIVIO.Editor.UI.Controls.Actions.ShowWindowHelpAction {Class}
} // LORVIVIO.Editor.UI.Controls.Actions {Namespace}
