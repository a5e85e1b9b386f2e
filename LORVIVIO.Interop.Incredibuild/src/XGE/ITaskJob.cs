using System;
using System.Collections.Generic;

namespace LORVIVIO.Interop.Incredibuild.XGE
{
    /// <summary>
    /// XGE task job: one run of a tool.
    /// </summary>
    public interface ITaskJob : ITask
    {
        #region Properties
        /// <summary>
        /// Task caption (shown in the monitor).
        /// </summary>
        String Caption { get; set; }

        /// <summary>
        /// Source file.
        /// </summary>
        new String SourceFile { get; set; }

        /// <summary>
        /// Tool parameters for this task.
        /// </summary>
        new String Parameters { get; set; }

        /// <summary>
        /// Input files.
        /// </summary>
        new List<String> InputFiles { get; }

        /// <summary>
        /// Output files.
        /// </summary>
        new List<String> OutputFiles { get; }

        /// <summary>
        /// Whether the task's parameters follow the tool's own parameters.
        /// </summary>
        bool InheritParams { get; set; }
        #endregion // Properties
    }

} // LORVIVIO.Interop.Incredibuild.XGE namespace
