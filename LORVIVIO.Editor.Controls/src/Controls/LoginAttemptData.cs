using System;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Holds the details of one sign-in attempt made through the login window.
    /// </summary>
    public class LoginAttemptData : EventArgs
    {
        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="LoginAttemptData"/> class.
        /// </summary>
        /// <param name="username">
        /// The user name that was entered.
        /// </param>
        /// <param name="password">
        /// The password that was entered.
        /// </param>
        /// <param name="retry">
        /// A value indicating whether this attempt follows a failed one.
        /// </param>
        /// <param name="attempts">
        /// The number of attempts made so far, this one included.
        /// </param>
        public LoginAttemptData(string username, string password, bool retry, int attempts)
        {
            this.Username = username;
            this.Password = password;
            this.Retry = retry;
            this.Attempts = attempts;
        }
        #endregion // Constructors

        #region Properties
        /// <summary>
        /// Gets the user name that was entered.
        /// </summary>
        public string Username { get; }

        /// <summary>
        /// Gets the password that was entered.
        /// </summary>
        public string Password { get; }

        /// <summary>
        /// Gets a value indicating whether this attempt follows a failed one.
        /// </summary>
        public bool Retry { get; set; }

        /// <summary>
        /// Gets the number of attempts made so far, this one included.
        /// </summary>
        public int Attempts { get; }

        /// <summary>
        /// The message a login window shows when the attempt failed; set by the login handler.
        /// </summary>
        public string ErrorMessage { get; set; }
        #endregion // Properties
    } // LORVIVIO.Editor.Controls.LoginAttemptData {Class}
} // LORVIVIO.Editor.Controls {Namespace}
