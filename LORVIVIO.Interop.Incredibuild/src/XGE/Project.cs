using System;
using System.Collections.Generic;
using LORVIVIO.Base.Command;

namespace LORVIVIO.Interop.Incredibuild.XGE
{
    public class Project : IProject
    {
        #region Constructors
        /// <summary>
        /// An unnamed project gets an empty name, not null.
        /// </summary>
        public Project()
            : this(String.Empty, null)
        {
        }
        
        public Project(String name)
            : this(name, null)
        {
        }

        /// <summary>
        /// DefaultEnvironment may stay null; WorkingDirectory starts empty rather than null, so
        /// callers can test its length without a null check.
        /// </summary>
        public Project(String name, Environment env)
        {
            this.Name = name;
            this.DefaultEnvironment = env;
            this.WorkingDirectory = String.Empty;
            // Tasks and TaskGroups are never null and cannot be reassigned; add to them in place.
            this.Tasks = new List<ICommandLineTask>();
            this.TaskGroups = new List<TaskGroup>();
        }
        #endregion // Constructors

        #region Properties
        /// <summary>
        /// Project name.
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// Default environment.
        /// </summary>
        public Environment DefaultEnvironment { get; set; }

        /// <summary>
        /// Per-project working directory.
        /// </summary>
        public String WorkingDirectory { get; set; }

        /// <summary>
        /// Toplevel tasks.
        /// </summary>
        public List<ICommandLineTask> Tasks { get; private set; }

        /// <summary>
        /// Toplevel task groups.
        /// </summary>
        public ICollection<TaskGroup> TaskGroups { get; private set; }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Write the project to an XGE XML interface file.
        /// </summary>
        public void Write(String filename)
        {
            new XmlInterfaceWriter().Save(this, filename);
        }
        #endregion // Methods
    }
}
