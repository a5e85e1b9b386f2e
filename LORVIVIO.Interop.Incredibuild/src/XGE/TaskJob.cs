using System;
using System.Collections.Generic;
using LORVIVIO.Base.Command;

namespace LORVIVIO.Interop.Incredibuild.XGE
{
    /// <summary>
    /// XGE task job: one run of a tool on a source file.
    /// </summary>
    public class TaskJob : ITaskJob
    {
        #region Constructor(s)
        /// <summary>
        /// Constructor; the name must be unique within the project.
        /// </summary>
        public TaskJob(String name)
        {
            this.Name = name;
            this.Caption = String.Empty;
            this.SourceFile = String.Empty;
            this.Parameters = String.Empty;
            this.InputFiles = new List<String>();
            this.OutputFiles = new List<String>();
            this.Dependencies = new List<ICommandLineTask>();
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// Task name.
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// Task caption.
        /// </summary>
        public String Caption { get; set; }

        /// <summary>
        /// Tool this task runs.
        /// </summary>
        public ICommandLineTool Tool { get; set; }

        /// <summary>
        /// Working directory (empty for the group's or project's).
        /// </summary>
        public String WorkingDirectory { get; set; }

        /// <summary>
        /// Source file.
        /// </summary>
        public String SourceFile { get; set; }

        /// <summary>
        /// Tool parameters for this task.
        /// </summary>
        public String Parameters { get; set; }

        /// <summary>
        /// Input files.
        /// </summary>
        public List<String> InputFiles { get; private set; }

        /// <summary>
        /// Output files.
        /// </summary>
        public List<String> OutputFiles { get; private set; }

        /// <summary>
        /// Whether the task's parameters follow the tool's own parameters.
        /// </summary>
        public bool InheritParams { get; set; }

        /// <summary>
        /// Skip this task once the project has failed.
        /// </summary>
        public bool SkipIfProjectFailed { get; set; }

        /// <summary>
        /// Stop the build on an error in this task.
        /// </summary>
        public bool StopOnErrors { get; set; }

        /// <summary>
        /// Tasks that must complete before this one.
        /// </summary>
        public ICollection<ICommandLineTask> Dependencies { get; private set; }
        #endregion // Properties

        #region ICommandLineTask Interface
        String ICommandLineTask.FriendlyName
        {
            get { return (this.Caption); }
        }

        IEnumerable<String> ICommandLineTask.InputFiles
        {
            get { return (this.InputFiles); }
        }

        IEnumerable<String> ICommandLineTask.OutputFiles
        {
            get { return (this.OutputFiles); }
        }
        #endregion // ICommandLineTask Interface
    }

} // LORVIVIO.Interop.Incredibuild.XGE namespace
