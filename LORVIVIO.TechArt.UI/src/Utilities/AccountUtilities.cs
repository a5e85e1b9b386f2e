using System;
using System.DirectoryServices.AccountManagement;
using System.Security;
using System.Security.Authentication;
using JetBrains.Annotations;
using LORVIVIO.Configuration;
using LORVIVIO.TechArt.Extensions;
using LORVIVIO.TechArt.Interop.Microsoft.Utilities;
using LORVIVIO.TechArt.UI.Windows;

namespace LORVIVIO.TechArt.UI.Utilities
{
    /// <summary>
    /// Utility methods for account login
    /// </summary>
    [UsedImplicitly]
    public static class AccountUtilities
    {
        #region Methods

        /// <summary>
        /// Ensures that the logged in user for the current console is logon.
        /// </summary>
        /// <param name="configProvider">
        /// The configuration provider used by the login window.
        /// </param>
        /// <param name="message">
        /// The optional log in message to display to the user.
        /// </param>
        /// <param name="attempts">
        /// The number of password entry attempts to allow the user to make before
        /// declaring the login a failure. The default is 3.
        /// </param>
        /// <exception cref="AuthenticationException">
        /// This exception gets thrown when the user isn't able to login within the attempts
        /// given.
        /// </exception>
        public static void Login(IConfigProvider configProvider, string message = null, int attempts = 3)
        {
            // Uses <= so the loop runs attempts+1 times, which is 4 with the default. A cancelled
            // prompt (null) still uses up one pass.
            for (int i = 0; i <= attempts; i++)
            {
                // A stored password is tried first, without prompting. If it fails, it is cleared
                // below so the next pass prompts the user.
                using (SecureString password = CurrentUserUtilities.RetrievePassword() ?? AccountLoginWindow.GetPassword(configProvider, message))
                {
                    if (password == null)
                    {
                        continue;
                    }

                    // This checks against the domain of the current Windows user, and only for the
                    // current user name. The context is not disposed.
                    PrincipalContext context = new PrincipalContext(ContextType.Domain, Environment.UserDomainName);
                    // Extract turns the SecureString into a plain string for the check.
                    if (context.ValidateCredentials(Environment.UserName, password.Extract()))
                    {
                        // Stored only after it validates, so later calls skip the prompt.
                        CurrentUserUtilities.StorePassword(password);
                        return;
                    }

                    CurrentUserUtilities.ClearPassword();
                }
            }

            throw new AuthenticationException("Account login was unsuccessful.");
        }
        #endregion Methods
    }
}
