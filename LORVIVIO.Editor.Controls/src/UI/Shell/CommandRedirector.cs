using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using LORVIVIO.Editor.UI.Native;

namespace LORVIVIO.Editor.UI.Shell
{
    /// <summary>
    /// Handles the redirection of commands into the last focused control in the menu (or toolbar)
    /// when the window is activated again due to a click of a button in the menu or toolbar.
    /// </summary>
    internal class CommandRedirector : WindowMessageHandler
    {
        #region Fields
        /// <summary>
        /// The cache of the command redirectors.
        /// </summary>
        private static readonly Dictionary<Window, CommandRedirector> Cache =
            new Dictionary<Window, CommandRedirector>();

        /// <summary>
        /// The window this class is attached to.
        /// </summary>
        private readonly Window _window;

        /// <summary>
        /// Whether the application wide class handlers for command sources have been registered.
        /// </summary>
        private static bool _classHandlersRegistered;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the CommandRedirector class.
        /// </summary>
        private CommandRedirector(Window window)
            : base(window)
        {
            _window = window;

            // Preview handlers on the window run before the command reaches its source, so a
            // command from the menu or toolbar can be rerouted to the element that had focus
            // before.
            CommandManager.AddPreviewCanExecuteHandler(
                window, OnPreviewCanExecuteRoutedEvent);
            CommandManager.AddPreviewExecutedHandler(
                window, OnPreviewExecutedRoutedEvent);

            // Class handlers are registered for every ButtonBase and MenuItem in the application,
            // once for all redirectors; handledEventsToo is false, so already handled keys
            // are ignored.
            if (!_classHandlersRegistered)
            {
                _classHandlersRegistered = true;
                EventManager.RegisterClassHandler(
                    typeof(ButtonBase),
                    Keyboard.PreviewKeyDownEvent,
                    new KeyEventHandler(OnAnyCommandSourcePreviewKeyDown), false);

                EventManager.RegisterClassHandler(
                    typeof(global::System.Windows.Controls.MenuItem), Keyboard.PreviewKeyDownEvent,
                    new KeyEventHandler(OnAnyCommandSourcePreviewKeyDown), false);
            }

            // Global input hook used to drop redirection as soon as keyboard focus leaves the
            // command bar.
            InputManager.Current.PostProcessInput += OnPostProcessInput;
        }
        #endregion Constructors

        #region Public Methods
        public static void SetupRedirection(Window window)
        {
            EnsureInCache(window);
        }

        /// <summary>
        /// Raises the window destroyed message.
        /// </summary>
        /// <returns>
        /// Always null.
        /// </returns>
        protected override IntPtr OnWindowDestoryedOverride()
        {
            OnWindowDestoryed();
            return IntPtr.Zero;
        }
        #endregion Public Methods

        #region Private Methods
        /// <summary>
        /// Checks to see if the action points to an instance in the cache and if it doesn't
        /// it creates the item, adds it to the cache and returns it.
        /// </summary>
        /// <param name="window">
        /// The window that will have focus redirection setup on it.
        /// </param>
        private static void EnsureInCache(Window window)
        {
            if (!Cache.TryGetValue(window, out CommandRedirector redirector))
            {
                redirector = new CommandRedirector(window);
                Cache.Add(window, redirector);
            }
        }

        private static Window GetParentWindow(IInputElement root)
        {
            DependencyObject rootAsDependencyObject = root as DependencyObject;
            if (rootAsDependencyObject == null)
            {
                return null;
            }

            return Window.GetWindow(rootAsDependencyObject);
        }

        private static void OnAnyCommandSourcePreviewKeyDown(object sender, KeyEventArgs e)
        {
            foreach (CommandRedirector redirector in new List<CommandRedirector>(Cache.Values))
            {
                if (e.Handled)
                {
                    return;
                }

                redirector.OnCommandSourcePreviewKeyDown(sender, e);
            }
        }

        private static bool IsInMainMenu(object source)
        {
            return TreeNavigation.IsInsideCommandBar(source);
        }

        private static void OnPostProcessInput(object sender, ProcessInputEventArgs e)
        {
            if (e.StagingItem.Input.RoutedEvent != Keyboard.GotKeyboardFocusEvent)
                return;

            // The cast is valid because only GotKeyboardFocus staging items get past the check
            // above.
            ResetRedirectionIfMovingAwayFromMainCommandBar((KeyboardFocusChangedEventArgs)e.StagingItem.Input);
        }

        private static void Redirect(
            RoutedCommand command, IInputElement target, ExecutedRoutedEventArgs e)
        {
            command.Execute(e.Parameter, target);
            e.Handled = true;
        }

        private static void Redirect(
            RoutedCommand command, IInputElement target, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = command.CanExecute(e.Parameter, target);
            e.Handled = true;
        }

        private static void Redirect(
            RoutedCommand command, object parameter, IInputElement target, KeyEventArgs e)
        {
            command.Execute(parameter, target);
            e.Handled = true;
        }

        /// <summary>
        /// Resets the redirection if the user has moves away from the main command bar.
        /// </summary>
        /// <param name="e">
        /// The arguments used to determine whether the focus has moved away from the
        /// command bar.
        /// </param>
        private static void ResetRedirectionIfMovingAwayFromMainCommandBar(
            KeyboardFocusChangedEventArgs e)
        {
            // Only a move out of the command bar clears redirection; moves within it keep the
            // remembered target.
            if (IsInMainMenu(e.OldFocus) && !IsInMainMenu(e.NewFocus))
            {
                CommandProperties.ResetValues();
            }
        }

        private static bool ShouldHandleKeyDown(object sender, KeyEventArgs e)
        {
            // Return on a menu or toolbar item is handled here because keyboard activation does
            // not go through the mouse activation path that sets up redirection.
            return e.Key == Key.Return && IsInMainMenu(sender);
        }

        private static bool ShouldRedirectToPreviousScope(object source)
        {
            return CommandProperties.Redirect && IsInMainMenu(source);
        }

        /// <summary>
        /// Redirection scope takes priority; otherwise a command source outside this window, or in
        /// a command bar, is sent to the current keyboard focus when that focus is in another
        /// window. Null means route normally.
        /// </summary>
        private IInputElement GetRedirectTarget(object originalSource)
        {
            if (ShouldRedirectToPreviousScope(originalSource))
            {
                if (CommandProperties.RedirectScope == null)
                {
                    return null;
                }

                // Returns the element that last had logical focus inside the recorded scope, which
                // can differ from current keyboard focus while the menu holds it.
                return FocusManager.GetFocusedElement(CommandProperties.RedirectScope);
            }

            if (ShouldRedirectToFocusedElement(originalSource))
            {
                return Keyboard.FocusedElement;
            }

            return null;
        }

        private void OnCommandSourcePreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Window activeWindow = UIEnvironment.Current?.ActiveWindow;
                if (activeWindow != null)
                {
                    // Escape returns keyboard focus to the logically focused element of the active
                    // window before redirection is cleared.
                    Keyboard.Focus(FocusManager.GetFocusedElement(activeWindow));
                }
                CommandProperties.ResetValues();
            }
            else if (ShouldHandleKeyDown(sender, e) && sender == e.OriginalSource)
            {
                RedirectExecuteIfNecessary((ICommandSource)sender, sender, e);
            }
        }

        private void OnPreviewCanExecuteRoutedEvent(object sender, CanExecuteRoutedEventArgs e)
        {
            RedirectCanExecute(e);
        }

        private void OnPreviewExecutedRoutedEvent(object sender, ExecutedRoutedEventArgs e)
        {
            RedirectExecuted(e);
        }

        private void OnWindowDestoryed()
        {
            RemoveFromCache();
        }

        private void RedirectCanExecute(CanExecuteRoutedEventArgs e)
        {
            RoutedCommand command = e.Command as RoutedCommand;
            if (command != null)
            {
                RedirectCanExecuteIfNecessary(command, e);
            }
        }

        private void RedirectCanExecuteIfNecessary(
            RoutedCommand command, CanExecuteRoutedEventArgs e)
        {
            IInputElement target = GetRedirectTarget(e.OriginalSource);
            if (target != null)
            {
                Redirect(command, target, e);
            }
        }

        private void RedirectExecuted(ExecutedRoutedEventArgs e)
        {
            RoutedCommand command = e.Command as RoutedCommand;
            if (command != null)
            {
                RedirectExecutedIfNecessary(command, e);
                // Redirection is used for one command only; it is cleared even when no target was
                // found.
                CommandProperties.ResetValues();
            }
        }

        private void RedirectExecutedIfNecessary(
            RoutedCommand command, ExecutedRoutedEventArgs e)
        {
            IInputElement target = GetRedirectTarget(e.OriginalSource);
            if (target != null)
            {
                Redirect(command, target, e);
            }
        }

        private void RedirectExecuteIfNecessary(
            ICommandSource commandSource, object source, KeyEventArgs e)
        {
            RoutedCommand command = commandSource.Command as RoutedCommand;
            if (command != null)
            {
                RedirectExecuteIfNecessary(command, commandSource, source, e);
                CommandProperties.ResetValues();
            }
        }

        private void RedirectExecuteIfNecessary(
            RoutedCommand command, ICommandSource commandSource, object source, KeyEventArgs e)
        {
            IInputElement target = GetRedirectTarget(source);
            if (target != null)
            {
                // The command's own preview handler resets the redirection values, so the scope
                // is read before it runs.
                DependencyObject scope = CommandProperties.RedirectScope;
                Redirect(command, commandSource.CommandParameter, target, e);
                // After running the command, keyboard focus is returned to the element inside the
                // redirection scope so typing continues there.
                if (scope != null)
                {
                    Keyboard.Focus(FocusManager.GetFocusedElement(scope));
                }
            }
        }

        private void RemoveFromCache()
        {
            Cache.Remove(_window);
        }

        private bool ShouldRedirectToFocusedElement(object source)
        {
            // Sources inside this window but outside a command bar route normally.
            if (WindowContainsSource(source) && !TreeNavigation.IsInsideCommandBar(source))
            {
                return false;
            }

            return WindowDoesNotContainFocus();
        }

        private bool WindowContainsSource(object source)
        {
            return GetParentWindow(source as IInputElement) == _window;
        }

        private bool WindowDoesNotContainFocus()
        {
            Window hasFocus = GetParentWindow(Keyboard.FocusedElement);
            // False when nothing has focus or focus is already in this window.
            return hasFocus != null && hasFocus != _window;
        }
        #endregion Private Methods
    }
}
