using System;
using LORVIVIO.Base.Command;

namespace LORVIVIO.Interop.Incredibuild.XGE
{
    /// <summary>
    /// XGE tool: a command line tool with the XGE interface's output, grouping and remote
    /// execution settings.
    /// </summary>
    public interface ITool : ICommandLineTool
    {
        #region Properties
        /// <summary>
        /// Standard Output line prefix for progress.
        /// </summary>
        String OutputPrefix { get; set; }

        /// <summary>
        /// Custom grouping prefix for progress.
        /// </summary>
        String GroupPrefix { get; set; }

        /// <summary>
        /// Output matching masks used with GroupPrefix.
        /// </summary>
        String Masks { get; set; }

        /// <summary>
        /// Allow remote execution.
        /// </summary>
        bool AllowRemote { get; set; }

        /// <summary>
        /// Allow a single instance of this tool to run on an agent.
        /// </summary>
        bool SingleInstancePerAgent { get; set; }

        /// <summary>
        /// Allow process to restart on the local machine in case of failure.
        /// </summary>
        bool AllowRestartOnLocal { get; set; }
        #endregion // Properties
    }

} // LORVIVIO.Interop.Incredibuild.XGE namespace
