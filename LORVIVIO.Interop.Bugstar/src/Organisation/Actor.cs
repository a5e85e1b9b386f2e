using System;
using LORVIVIO.Interop.Bugstar.Common;

namespace LORVIVIO.Interop.Bugstar.Organisation
{
    /// <summary>
    /// Bugstar Actor - a single actor within a Bugstar project.
    /// </summary>
    public abstract class Actor : BugstarObject
    {
        /// <summary>
        /// Actor constructor.
        /// </summary>
        /// <param name="project"></param>
        protected Actor(Project project)
            : base(project.Connection)
        {
            // The actor shares the project's connection through the base constructor; project must
            // not be null, because its Connection is read before this line.
            this.Project = project;
        }

        #region Properties

        /// <summary>
        /// Name (user identifier) of the current item.
        /// </summary>
        public String Name
        {
            get;
            protected set;
        }

        /// <summary>
        /// The Bugstar project the current actor falls under.
        /// </summary>
        public Project Project
        {
            get;
            private set;
        }
        #endregion // Properties
    }
}
