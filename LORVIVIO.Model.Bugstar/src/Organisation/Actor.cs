/*
 * Abstract base for project members. It holds the owning project, whose connection it passes to
 * BugstarObject, and a Name that only the class and its subclasses can set. Its Deserialise reads
 * only the base fields.
 */
using System.Xml;
using LORVIVIO.Base.Net;
using LORVIVIO.Base.Logging;
using LORVIVIO.Model.Bugstar.Common;

namespace LORVIVIO.Model.Bugstar.Organisation
{
    public abstract class Actor : BugstarObject
    {
        #region Properties
        public Project Project
        {
            get;
            protected set;
        }

        public string Name
        {
            get;
            protected set;
        }
        #endregion // Properties

        #region Constructor(s)
        public Actor(Project project)
            : base(project.Connection)
        {
            this.Project = project;
        }
        #endregion // Constructor(s)

        #region Methods
        public override void Deserialise(XmlNode node)
        {
            base.Deserialise(node);
        }
        #endregion // Methods
    }
} // LORVIVIO.Model.Bugstar.Organisation namespace
