// Stand-in for the tools portal's role provider: a role is a bug tracker project id and its members are the users the
// bug tracker lists for that project, asked with the service account of the bug tracker configuration
// (RS_TOOLSROOT/etc/bugstar.xml). Only what the portal asks is answered.
using System;
using System.Linq;
using System.Web.Security;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;
using LORVIVIO.Configuration.Bugstar;
using LORVIVIO.Interop.Bugstar;
using LORVIVIO.Interop.Bugstar.Organisation;

namespace PortalSignIn
{
    public class BugstarRoleProvider : RoleProvider
    {
        public override string ApplicationName { get; set; }

        public override bool RoleExists(string roleName)
        {
            return (null != GetProject(roleName));
        }

        public override bool IsUserInRole(string username, string roleName)
        {
            Project project = GetProject(roleName);
            return (null != project && project.Users.Any(user => String.Equals(user.UserName, username, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// The bug tracker project of the id, or null when the id is none or the tracker does not know it.
        /// </summary>
        private static Project GetProject(string roleName)
        {
            uint id;
            if (!UInt32.TryParse(roleName, out id))
                return (null);
            IConfig config = ConfigFactory.CreateConfig();
            IBugstarConfig bugstar = ConfigFactory.CreateBugstarConfig(LogFactory.ApplicationLog, config.Project);
            BugstarConnection connection = new BugstarConnection(bugstar.RESTService, bugstar.AttachmentService,
                bugstar.AuthenticationService, bugstar.CookieTimeout);
            connection.Login(bugstar.ReadOnlyUsername, bugstar.ReadOnlyPassword, bugstar.UserDomain);
            return (Project.GetProjectById(connection, id));
        }

        public override void AddUsersToRoles(string[] usernames, string[] roleNames) { throw new NotSupportedException(); }
        public override void CreateRole(string roleName) { throw new NotSupportedException(); }
        public override bool DeleteRole(string roleName, bool throwOnPopulatedRole) { throw new NotSupportedException(); }
        public override string[] FindUsersInRole(string roleName, string usernameToMatch) { throw new NotSupportedException(); }
        public override string[] GetAllRoles() { throw new NotSupportedException(); }
        public override string[] GetRolesForUser(string username) { throw new NotSupportedException(); }
        public override string[] GetUsersInRole(string roleName) { throw new NotSupportedException(); }
        public override void RemoveUsersFromRoles(string[] usernames, string[] roleNames) { throw new NotSupportedException(); }
    }
}
