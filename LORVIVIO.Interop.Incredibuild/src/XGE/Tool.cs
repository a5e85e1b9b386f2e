using System;
using System.Collections.Generic;
using LORVIVIO.Base.Command;

namespace LORVIVIO.Interop.Incredibuild.XGE
{
    /// <summary>
    /// Holds per-tool settings for progress output, exit-code handling and remote execution, and
    /// maps them onto the generic ICommandLineTool view.
    /// </summary>
    public class Tool : ITool, ICommandLineTool
    {
        #region Constructor(s)
        public Tool()
        {
            this.Name = String.Empty;
            this.OutputPrefix = String.Empty;
            this.GroupPrefix = String.Empty;
            // Matches every file name by default, so grouped progress counts all outputs until
            // Masks is narrowed.
            this.Masks = "*.*";
            // Tools are distributable by default; set AllowRemote to false to force local runs,
            // which ExecutionMode then reports as LocalOnly.
            this.AllowRemote = true;

            this.Path = String.Empty;
            this.Parameters = String.Empty;
            // Only exit code zero counts as success by default; warning and auto-recover lists
            // start empty, so no code is treated as a warning or retried.
            this.SuccessExitCodes = "0";
            this.WarningExitCodes = String.Empty;
            this.AutoRecover = String.Empty;
            this.SingleInstancePerAgent = false;
            this.AllowRestartOnLocal = false;
            // Zero is the default and is the smallest value the unsigned type can hold.
            this.TimeLimit = 0;
        }

        /// <summary>
        /// All other settings keep the defaults set by the parameterless constructor.
        /// </summary>
        public Tool(String name)
            : this()
        {
            this.Name = name;
        }

        /// <summary>
        /// Path and Parameters are stored as given; a null argument replaces the empty default with
        /// null.
        /// </summary>
        public Tool(String name, String path, String parameters)
            : this()
        {
            this.Name = name;
            this.Path = path;
            this.Parameters = parameters;
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// Tool name.
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// Standard Output line prefix for progress.
        /// 
        /// Character % is replaced during execution with the number of completed 
        /// tasks out of total number of tasks using this and Masks properties.
        /// </summary>
        public String OutputPrefix { get; set; }

        /// <summary>
        /// Custom grouping prefix for progress of usually more than one file output.
        /// 
        /// In this case the OutputPrefix is ignored. Use the Masks property to set the
        /// matching file names output masks.
        /// </summary>
        public String GroupPrefix { get; set; }

        /// <summary>
        /// Output matching masks when custom grouping with GroupPrefix is used for progress output.
        /// </summary>
        public String Masks { get; set; }
        
        /// <summary>
        /// Allow remote execution
        /// </summary>
        public bool AllowRemote { get; set; }

        /// <summary>
        /// Allow a single instance of this tool to run on an agent.
        /// By default the number of instances depends on number of cores and load on agent.
        /// </summary>
        public bool SingleInstancePerAgent { get; set; }

        /// <summary>
        /// Path of command line tool.
        /// </summary>
        public String Path { get; set; }

        /// <summary>
        /// Command line tool arguments.
        /// </summary>
        public String Parameters { get; set; }

        /// <summary>
        /// List of success exit codes separated by commas, or a range using hyphen.
        /// </summary>
        public String SuccessExitCodes { get; set; }
        
        /// <summary>
        /// List of warning exit codes separated by commas, or a range using hyphen.
        /// </summary>
        public String WarningExitCodes { get; set; }

        /// <summary>
        /// List of fatal exit codes separated by commas, or a range using hyphen, for which to try to auto-recover
        /// </summary>
        public String AutoRecover { get; set; }

        /// <summary>
        /// Allow process to restart on the local machine in case of failure (default = false)
        /// </summary>
        public bool AllowRestartOnLocal { get; set; }

        /// <summary>
        /// Maximum runtime (in seconds) if process does not exit gracefully
        /// </summary>
        public UInt32 TimeLimit { get; set; }
        
        /// <summary>
        /// Whether we're permitted to distribute this tool.
        /// </summary>
        public CommandLineToolExecutionMode ExecutionMode 
        { 
            get
            {
                // Derived on every read from AllowRemote; there is no separate stored mode to keep
                // in sync.
                return this.AllowRemote ?
                    CommandLineToolExecutionMode.AllowDistributed :
                    CommandLineToolExecutionMode.LocalOnly;
            }
        }

        /// <summary>
        /// Whether only a single instance of this tool can be run per host.
        /// </summary>
        public CommandLineToolSingleInstancePerHost SingleInstancePerHost
        {
            get
            {
                // Derived from SingleInstancePerAgent; true gives Yes, false gives No.
                return this.SingleInstancePerAgent ? 
                    CommandLineToolSingleInstancePerHost.Yes :
                    CommandLineToolSingleInstancePerHost.No;
            }
        }
        #endregion // Properties       
    }
}
