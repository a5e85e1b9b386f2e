using System.Collections.Generic;
using LORVIVIO.Base.Command;

namespace LORVIVIO.Interop.Incredibuild.XGE
{
    /// <summary>
    /// XGE task group: tasks that share a tool, environment and working directory.
    /// </summary>
    public interface ITaskJobGroup : ITask
    {
        #region Properties
        /// <summary>
        /// Tasks within the group.
        /// </summary>
        ICollection<ICommandLineTask> Tasks { get; }
        #endregion // Properties
    }

} // LORVIVIO.Interop.Incredibuild.XGE namespace
