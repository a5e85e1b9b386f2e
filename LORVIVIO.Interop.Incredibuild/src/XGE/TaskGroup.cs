using System;
using System.Collections.Generic;
using LORVIVIO.Base.Command;

namespace LORVIVIO.Interop.Incredibuild.XGE
{
    public class TaskGroup : ITaskJobGroup
    {
        #region Constructor
        /// <summary>
        /// Every optional argument may be null; only the sub-task sequence is defaulted, so
        /// Environment, Tool and WorkingDirectory stay null unless given.
        /// </summary>
        public TaskGroup(String name, IEnumerable<ICommandLineTask> tasks = null, Environment env = null, Tool tool = null, String wd = null)
        {
            this.Name = name;
            // The argument is typed as Tool, but the property accepts any ICommandLineTool once
            // the group exists.
            this.Tool = tool;
            // Dependency and sub-group collections always start empty and cannot be replaced, only
            // filled.
            this.TaskDependencies = new List<ICommandLineTask>();
            this.TaskGroupDependencies = new List<TaskGroup>();
            this.WorkingDirectory = wd;
            this.Environment = env;
            // Errors in one task do not stop the rest of the group unless this is set to true.
            this.StopOnErrors = false;
            // The given tasks are copied into a new list, so adding to the source afterwards does
            // not change this group.
            this.SubTasks = (null == tasks) ? new List<ICommandLineTask>() : new List<ICommandLineTask>(tasks);
            this.SubTaskGroups = new List<TaskGroup>();
        }
        #endregion // Constructor

        #region Properties
        /// <summary>
        /// Task environment.
        /// </summary>
        public Environment Environment { get; set; }

        /// <summary>
        /// Task group name.
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// Flag whether to stop all group tasks on errors or not.
        /// </summary>
        public bool StopOnErrors { get; set; }

        /// <summary>
        /// Task group sub-tasks.
        /// </summary>
        public ICollection<ICommandLineTask> SubTasks { get; private set; }

        /// <summary>
        /// Task group sub-groups.
        /// </summary>
        public ICollection<TaskGroup> SubTaskGroups { get; private set; }

        /// <summary>
        /// Task group dependencies (all subtask groups must complete before this group runs).
        /// </summary>
        public ICollection<TaskGroup> TaskGroupDependencies { get; private set; }

        /// <summary>
        /// Task group task dependencies (given tasks must complete before group runs).
        /// </summary>
        public ICollection<ICommandLineTask> TaskDependencies { get; private set; }

        /// <summary>
        /// Task group command line tool.
        /// </summary>
        public ICommandLineTool Tool { get; set; }

        /// <summary>
        /// Per-tool working directory.
        /// </summary>
        public String WorkingDirectory { get; set; }

        #endregion // Properties

        #region ITaskJobGroup Interface
        /// <summary>
        /// The group's sub-tasks.
        /// </summary>
        ICollection<ICommandLineTask> ITaskJobGroup.Tasks
        {
            get { return (this.SubTasks); }
        }

        /// <summary>
        /// A group depends on the tasks given in TaskDependencies.
        /// </summary>
        ICollection<ICommandLineTask> ICommandLineTask.Dependencies
        {
            get { return (this.TaskDependencies); }
        }

        String ICommandLineTask.SourceFile
        {
            get { return (String.Empty); }
        }

        String ICommandLineTask.FriendlyName
        {
            get { return (this.Name); }
        }

        IEnumerable<String> ICommandLineTask.InputFiles
        {
            get { return (new String[0]); }
        }

        IEnumerable<String> ICommandLineTask.OutputFiles
        {
            get { return (new String[0]); }
        }

        String ICommandLineTask.Parameters
        {
            get { return (String.Empty); }
        }

        bool ICommandLineTask.SkipIfProjectFailed
        {
            get { return (false); }
        }
        #endregion // ITaskJobGroup Interface
    }
}
