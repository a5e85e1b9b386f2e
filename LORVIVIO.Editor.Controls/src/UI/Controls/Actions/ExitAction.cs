using System;
using System.Linq;
using System.Windows;
using LORVIVIO.Editor.SharedCommands;
using LORVIVIO.Editor.UI;
using LORVIVIO.Editor.UI.Input;
using LORVIVIO.Editor.UI.Native;
using LORVIVIO.Editor.UI.Shell;

namespace LORVIVIO.Editor.UI.Controls.Actions
{
    /// <summary>
    /// Provides an action that is triggered when the command
    /// <see cref="SolvitraCommands.Exit"/> is called from some source; will close the
    /// current application.
    /// </summary>
    public class ExitAction : UI.Input.CommandAction<Window>
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ExitAction"/> class.
        /// </summary>
        public ExitAction()
            : base(SolvitraCommands.Exit)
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
            UI.Input.CommandAction<Window>.Bind<ExitAction>(window);
        }

        /// <summary>
        /// Called when the <see cref="SolvitraCommands.Exit"/> command is
        /// invoked and the action is to be executed. This starts the process of exiting the
        /// application.
        /// </summary>
        /// <param name="e">
        /// The <see cref="CommandActionBase{T}.ICommandRoutedArgs"/> object defining the state.
        /// </param>
        protected override void OnExecutedOverride(CommandActionBase<Window>.ICommandRoutedArgs e)
        {
            // The WPF Application is preferred. The UI environment is used only when there is
            // none, and if neither exists the open presentation sources are just closed.
            Application application = Application.Current;
            if (application != null)
            {
                Exit(application);
                return;
            }

            UIEnvironment environment = UIEnvironment.Current;
            if (environment != null)
            {
                Exit(environment);
                return;
            }

            Exit();
        }

        /// <summary>
        /// Closes any additional windows that stayed open.
        /// </summary>
        private static void CloseRemainingWindows()
        {
            // Goes through every current presentation source. Roots that are not windows are
            // skipped.
            foreach (PresentationSource source in UIEnvironment.GetCurrentSources())
            {
                CloseRootVisualOfSource(source);
            }
        }

        /// <summary>
        /// Closes the root visual of the given presentation source if it is a window.
        /// </summary>
        /// <param name="source">
        /// The presentation source whose root should be closed.
        /// </param>
        private static void CloseRootVisualOfSource(PresentationSource source)
        {
            Window window = source.RootVisual as Window;
            if (window != null)
            {
                CloseWindow(window);
            }
        }

        /// <summary>
        /// Closes the given window by sending it the window the win32 close message.
        /// </summary>
        /// <param name="window">
        /// The window to be closed.
        /// </param>
        private static void CloseWindow(Window window)
        {
            IntPtr handle = NativeMethods.GetHandle(window);
            if (handle != IntPtr.Zero)
            {
                // Sending a close message lets each window's normal closing logic run, so a window
                // may still cancel.
                NativeMethods.SendCloseMessage(handle);
            }
        }

        /// <summary>
        /// Closes the window if it is not null.
        /// </summary>
        /// <param name="window">
        /// The window to be closed.
        /// </param>
        private static void CloseWindowIfAlive(Window window)
        {
            if (window != null)
            {
                CloseWindow(window);
            }
        }

        /// <summary>
        /// Performs an exit on the current application without tracking its state of the
        /// application environment, etc. Simply closes all open presentation roots.
        /// </summary>
        private static void Exit()
        {
            CloseRemainingWindows();
        }

        /// <summary>
        /// Performs an exit on the given current application. This makes sure the main window
        /// is closed, closes any remaining windows and then finally gracefully shutdowns the
        /// application.
        /// </summary>
        private static void Exit(Application app)
        {
            // The main window is closed first, then any others.
            CloseWindowIfAlive(app.MainWindow);
            CloseRemainingWindows();
            ShutdownApplicationExplicitly(app);
        }

        /// <summary>
        /// Performs an exit on the specified environment. This makes sure the main window is
        /// closed and then closes any remaining windows.
        /// </summary>
        private static void Exit(UIEnvironment environment)
        {
            CloseWindowIfAlive(environment.MainWindow);
            CloseRemainingWindows();
        }

        /// <summary>
        /// Gets a value indicating whether the given application instance is in explicit
        /// shutdown mode.
        /// </summary>
        /// <param name="app">
        /// The application whose shutdown mode is to be checked.
        /// </param>
        /// <returns>
        /// True if the application is in explicit shutdown mode; otherwise false.
        /// </returns>
        private static bool IsExplicitShutdown(Application app)
        {
            return app.ShutdownMode == ShutdownMode.OnExplicitShutdown;
        }

        /// <summary>
        /// Gets a value indicating whether the sepcified application needs to be shutdown
        /// explicitly because its using the explicit shutdown mode and doesnt have any open
        /// windows.
        /// </summary>
        /// <param name="app">
        /// The application whose shutdown mode is to be checked.
        /// </param>
        /// <returns>
        /// True if the application is needs to be explicitly shutdown; otherwise false.
        /// </returns>
        private static bool ShouldShutdownExplicitly(Application app)
        {
            // Only in explicit-shutdown mode and only when every window really closed. A window
            // that cancelled its close stops the shutdown.
            return IsExplicitShutdown(app) && app.Windows.Count == 0;
        }

        /// <summary>
        /// Shutdowns the specified application if it is using the explicit shutdown mode
        /// and doesn't have any open windows.
        /// </summary>
        /// <param name="app">
        /// The application to be shutdown.
        /// </param>
        private static void ShutdownApplicationExplicitly(Application app)
        {
            if (ShouldShutdownExplicitly(app))
            {
                app.Shutdown();
            }
        }
        #endregion Methods
    } // LORVIVIO.Editor.UI.Controls.Actions.ExitAction {Class}
} // LORVIVIO.Editor.UI.Controls.Actions {Namespace}
