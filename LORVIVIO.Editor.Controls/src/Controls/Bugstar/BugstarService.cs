using System;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;
using LORVIVIO.Configuration.Bugstar;
using LORVIVIO.Interop.Bugstar;

namespace LORVIVIO.Editor.Controls.Bugstar
{
    /// <summary>
    /// The bug tracker service of a desktop application: connects to the servers the project's
    /// Bugstar configuration names and asks the user to log in through the login window.
    /// </summary>
    public class BugstarService : BugstarServiceBase
    {
        #region Fields
        /// <summary>
        /// The log that failed logins are written to.
        /// </summary>
        private readonly ILog _log;

        /// <summary>
        /// The domain users are authenticated against.
        /// </summary>
        private readonly string _userDomain;
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="BugstarService"/> class for the project.
        /// </summary>
        public BugstarService(ILog log, IProject project)
            : this(log, ConfigFactory.CreateBugstarConfig(log, project))
        {
        }

        private BugstarService(ILog log, IBugstarConfig config)
            : base(log, config.RESTService, config.AttachmentService, config.AuthenticationService, config.ProjectId, config.CookieTimeout)
        {
            _log = log;
            _userDomain = config.UserDomain;
        }
        #endregion // Constructors

        #region Methods
        /// <summary>
        /// Shows the login window until the user logs in or cancels.
        /// </summary>
        protected override bool PasswordLogin(BugstarConnection connection)
        {
            return RsLoginWindow.Show("Bugstar Login", data =>
            {
                try
                {
                    connection.Login(data.Username, data.Password, _userDomain);
                    return true;
                }
                catch (BugstarException ex)
                {
                    _log.ToolException(ex, "Bugstar login failed.");
                    data.ErrorMessage = ex.Message;
                    return false;
                }
            });
        }
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.Bugstar.BugstarService {Class}
} // LORVIVIO.Editor.Controls.Bugstar {Namespace}
