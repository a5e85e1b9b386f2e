using System.Windows;

namespace LORVIVIO.Editor.UI.Shell
{
    /// <summary>
    /// Defines a class that contains attached properties used to control the behaviour of the
    /// different window command handlers.
    /// </summary>
    internal static class CommandProperties
    {
        #region Public Properties

        /// <summary>
        /// Gets the value that indicates whether the commands should be redirected.
        /// </summary>
        public static bool Redirect { get; private set; }

        /// <summary>
        /// Gets the value that defines the taget of the redirection
        /// </summary>
        public static DependencyObject RedirectScope { get; private set; }
        #endregion Public Properties

        #region Public Methods Setup

        /// <summary>
        /// Clears the redirection so later commands route normally; called after a redirected
        /// command runs, on Escape, and when a window is destroyed.
        /// </summary>
        public static void ResetValues()
        {
            Redirect = false;
            RedirectScope = null;
        }

        /// <summary>
        /// A null scope still sets Redirect; GetRedirectTarget then returns null and the command
        /// routes normally.
        /// </summary>
        public static void SetupRedirection(DependencyObject scope)
        {
            Redirect = true;
            RedirectScope = scope;
        }
        #endregion Public Methods Setup
    }
}
