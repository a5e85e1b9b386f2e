using LORVIVIO.Editor;

namespace LORVIVIO.Editor.Controls.Perforce
{
    /// <summary>
    /// Represents the parameter passed to callback functions after a perforce login attempt has
    /// been made.
    /// </summary>
    public class PerforceLoginAttemptData : LoginAttemptData
    {
        #region Fields
        /// <summary>
        /// The private field used for the <see cref="PerforceObject"/> property.
        /// </summary>
        private LORVIVIO.Interop.Perforce.P4 _perforceObject;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="PerforceLoginAttemptData"/> class.
        /// </summary>
        /// <param name="username">
        /// The username used in the attempted login.
        /// </param>
        /// <param name="password">
        /// The password used in the attempted login.
        /// </param>
        /// <param name="retry">
        /// The value indicating whether the user should be prompted to retry after an unsuccessful
        /// login.
        /// </param>
        /// <param name="attempts">
        /// The number of times login has been attempted already.
        /// </param>
        /// <param name="perforceObject">
        /// The perforce object that is being used for the attempted login.
        /// </param>
        public PerforceLoginAttemptData(
            string username,
            string password,
            bool retry,
            int attempts,
            LORVIVIO.Interop.Perforce.P4 perforceObject)
            : base(username, password, retry, attempts)
        {
            // Every login attempt carries the wrapper it ran against, so a null one is rejected
            // here rather than failing later inside the login delegate.
            if (perforceObject == null)
            {
                throw new SmartArgumentNullException(() => perforceObject);
            }
            // The reference is stored as given and is never replaced, so handlers receive the same
            // P4 instance the window was configured with.
            _perforceObject = perforceObject;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the object that is being used during the login process.
        /// </summary>
        public LORVIVIO.Interop.Perforce.P4 PerforceObject
        {
            // Read-only: a login handler can use this object to connect but cannot swap it for
            // another for later attempts.
            get { return _perforceObject; }
        }
        #endregion
    } // LORVIVIO.Editor.Controls.Perforce.PerforceLoginAttemptData {Class}
} // LORVIVIO.Editor.Controls.Perforce {Namespace}
