using System;
using System.Windows;
using LORVIVIO.Editor.UI.Input;
using LORVIVIO.Editor.UI.Native;

namespace LORVIVIO.Editor.UI.Controls.Actions
{
    /// <summary>
    /// Defines a command action that will be used to link the minimise window standard editor
    /// command to the shell to enable it to be performed.
    /// </summary>
    public class MinimizeWindowAction : UI.Input.CommandAction<UIElement>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MinimizeWindowAction"/> class.
        /// </summary>
        public MinimizeWindowAction()
            : base(WindowCommands.MinimiseWindowCmd)
        {
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Binds the static event handlers that will be used to update this command action when an
        /// instance of a dependency object of the specified type casts the bubbled up Command.Execute
        /// command to a event and vice versa.
        /// </summary>
        /// <param name="element">
        /// The element that should have this action bound to it.
        /// </param>
        public static void Bind(UIElement element)
        {
            UI.Input.CommandAction<UIElement>.Bind<MinimizeWindowAction>(element);
        }

        /// <summary>
        /// When overridden in a derived class performs the command when executed.
        /// </summary>
        /// <param name="e">
        /// The routed event data used for executed command that this action has been registered
        /// for.
        /// </param>
        protected override void OnExecutedOverride(CommandActionBase<UIElement>.ICommandRoutedArgs e)
        {
            // A zero handle means the sender is not hosted in a window or the window has no native
            // handle yet, so there is nothing to minimise.
            IntPtr handle = GetHandle(e);
            if (handle == IntPtr.Zero)
            {
                return;
            }

            // This is the system command value passed as the wParam of the system command message,
            // asking the window to minimise as if its caption button had been pressed.
            IntPtr SC_MINIMIZE = new IntPtr(61472);
            // The message is sent synchronously, so the window has finished handling the request
            // before this method returns.
            NativeMethods.SendMessage(handle, 274u, SC_MINIMIZE, IntPtr.Zero);
        }

        /// <summary>
        /// When overridden in a derived class query if this command can execute or not.
        /// </summary>
        /// <param name="e">
        /// The routed event data for the query command that this action has been registered for.
        /// </param>
        /// <returns>
        /// True if this command can execute; otherwise false.
        /// </returns>
        protected override bool QueryCanExecuteOverride(CommandActionBase<UIElement>.ICommandRoutedArgs e)
        {
            IntPtr handle = GetHandle(e);
            if (handle == IntPtr.Zero)
            {
                return false;
            }

            // Availability is decided by the WS_GROUP style bit of the native window.
            return NativeMethods.GetWindowStyle(handle).HasFlag(WindowStyles.WS_GROUP);
        }

        /// <summary>
        /// Gets the handle to the window that contains the object that raised the event.
        /// </summary>
        /// <param name="e">
        /// The command action event arguments that contains the object that raised the event.
        /// </param>
        /// <returns>
        /// The handle of the window that contains the object that raised the event.
        /// </returns>
        private static IntPtr GetHandle(CommandActionBase<UIElement>.ICommandRoutedArgs e)
        {
            DependencyObject sender = GetSender(e);
            Window window = Window.GetWindow(sender);
            if (window != null)
            {
                // The handle stays zero until the window has been shown, which the callers treat
                // as "cannot execute".
                return new System.Windows.Interop.WindowInteropHelper(window).Handle;
            }

            return IntPtr.Zero;
        }
        #endregion Methods
    }
} // LORVIVIO.Editor.UI.Controls.Actions namespace
