using System;
using System.Linq;
using LORVIVIO.Configuration;

namespace LORVIVIO.SceneXml.MapExport.Framework
{
    /// <summary>
    /// Serialiser base class.
    /// </summary>
    public abstract class SceneSerialiserBase
    {
        #region Properties

        /// <summary>
        /// Branch used for serialiser; used for project configuration data.
        /// </summary>
        public IBranch Branch
        {
            get;
            private set;
        }

        /// <summary>
        /// Project the Branch is from.
        /// </summary>
        public IProject Project
        {
            // This throws no null error of its own, because the constructor rejects a null branch.
            get { return (this.Branch.Project); }
        }

        /// <summary>
        /// Asks the project on every read, so it follows any change to Project.IsDLC.
        /// </summary>
        public Boolean IsDLC
        {
            get { return (this.Project.IsDLC); }
        }

        #endregion
        #region Constructor(s)

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="branch">Valid project branch reference.</param>
        public SceneSerialiserBase(IBranch branch)
        {
            if (null == branch)
                throw(new ArgumentNullException("branch"));

            this.Branch = branch;
        }

        #endregion Constructor(s)
    } // SceneSerialiserBase
} // LORVIVIO.SceneXml.MapExport.Framework
