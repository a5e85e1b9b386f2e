using System;
using LORVIVIO.Configuration;

namespace LORVIVIO.SourceControl.Perforce
{
    /// <summary>
    /// Source control for a project.
    /// </summary>
    public static class ProjectExtensions
    {
        /// <summary>
        /// Connects to Perforce with the version control settings of the project's tools
        /// configuration (server, user name, workspace); a setting left empty is taken from
        /// P4CONFIG, the environment or the registry. Connect prompts for a login when needed.
        /// </summary>
        public static P4 SCMConnect(this IProject project)
        {
            if (null == project)
                throw new ArgumentNullException("project");

            P4 p4 = new P4();
            IVersionControlSettings settings = project.Config.VersionControlSettings;
            if (null != settings)
            {
                p4.Port = String.IsNullOrEmpty(settings.Server) ? null : settings.Server;
                p4.User = String.IsNullOrEmpty(settings.Username) ? null : settings.Username;
                p4.Client = String.IsNullOrEmpty(settings.Workspace) ? null : settings.Workspace;
            }
            p4.Connect();
            return (p4);
        }
    }

} // LORVIVIO.SourceControl.Perforce namespace
