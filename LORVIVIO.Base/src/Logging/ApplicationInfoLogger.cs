#region Imports
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using LORVIVIO.Base.Reflection;
#endregion // Imports
namespace LORVIVIO.Base.Logging
{
    /// <summary>
    /// Application information logger.
    /// </summary>
    public class ApplicationInfoLogger
    {
        #region Fields
        /// <summary>
        /// Private field for the <see cref="Assembly"/> property.
        /// </summary>
        private readonly Assembly _assembly;

        /// <summary>
        /// Private field for the <see cref="CommandLineArgs"/> property.
        /// </summary>
        private readonly IList<string> _commandLineArgs;
        #endregion // Fields
        
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationInfoLogger"/> class.
        /// </summary>
        /// <param name="assembly">
        /// Assembly of the executing application.
        /// </param>
        /// <param name="commandLineArgs">
        /// Command-line arguments passed to the executing application.
        /// </param>
        public ApplicationInfoLogger(
            Assembly assembly, IEnumerable<string> commandLineArgs)
        {
            // Both arguments are checked before any field is set, so a failed construction leaves
            // no partial instance.
            if (assembly == null)
            {
                throw new ArgumentNullException("assembly");
            }
            
            if (commandLineArgs == null)
            {
                throw new ArgumentNullException("commandLineArgs");
            }

            this._assembly = assembly;
            // The arguments are copied into a new list, so later changes to the caller's sequence
            // do not alter what gets logged.
            this._commandLineArgs = new List<string>(commandLineArgs);
        }
        #endregion // Constructor

        #region Public Method
        /// <summary>
        /// Logs application info to the specified log object.
        /// </summary>
        /// <param name="log">
        /// Log object to log the application's information to.
        /// </param>
        public virtual void LogApplicationInfo(ILog log)
        {
            // Arguments are joined with single spaces and no quoting, so an argument that contains
            // spaces cannot be told apart from two arguments in the output.
            string commandLineString = string.Join(" ", this._commandLineArgs);
            // Debug information is read before any message is written, so a reflection failure
            // here leaves nothing half logged.
            var debugInfo = this.GetDebugInformation(this._assembly);

            log.Message("Commandline: {0}", commandLineString);
            log.Message("Current Directory: {0}", Directory.GetCurrentDirectory());

            var version = AssemblyInfo.GetVersion(this._assembly);
            log.Message("Version: {0}", version);

            // Files from which to display attributes may be dynamically compiled.
            if (!this._assembly.IsDynamic)
            {
                string productName =
                    AssemblyInfo.GetProductName(this._assembly, "Unknown Product");
                log.Message("Application: {0}", productName);

                string configuration =
                    AssemblyInfo.GetConfiguration(this._assembly, "Unknown");
                log.Message("Configuration: {0}", configuration);
            }
            else
            {
                log.Message("Application: Dynamic Product");
                log.Message("Configuration: Unknown");
            }

            // The four debug values always come from GetDebugInformation, whether or not the
            // assembly is dynamic.
            log.Message("Has Debuggable Attribute: {0}", debugInfo.HasDebuggableAttribute);
            log.Message("Is JIT Optimized: {0}", debugInfo.IsJitOptimized);
            log.Message("Build Type: {0}", debugInfo.BuildType);
            log.Message("Debug Output: {0}", debugInfo.DebugOutput);

            var edition = AssemblyInfo.GetEdition(this._assembly);
            log.Message("Platform: {0}", edition);

            // The Process object is not disposed; only its Id is read.
            var process = Process.GetCurrentProcess();
            log.Message("Process Id: {0}", process.Id);
        }
        #endregion // Public Method
        
        #region Private Methods
        /// <summary>
        /// Reads the first DebuggableAttribute on the assembly to guess the build type. An assembly
        /// with no such attribute is reported as an optimised Release build without debug output.
        /// </summary>
        private DebugInformation GetDebugInformation(Assembly assembly)
        {
            bool hasDebuggableAttribute = false;
            bool isJitOptimized = false;
            string buildType = string.Empty;
            // Stays "None" only when the attribute is absent; if the attribute is present, it
            // becomes "Full" or "pdb-only".
            string debugOutput = "None";
            object[] attributes =
                assembly.GetCustomAttributes(typeof(DebuggableAttribute), false);
            if (attributes.Length != 0)
            {
                DebuggableAttribute debuggableAttrubute =
                    attributes[0] as DebuggableAttribute;
                if (debuggableAttrubute != null)
                {
                    hasDebuggableAttribute = true;

                    // The JIT counts as optimised exactly when the optimiser is not disabled, so
                    // Debug always pairs with IsJitOptimized false.
                    isJitOptimized = !debuggableAttrubute.IsJITOptimizerDisabled;
                    buildType =
                        debuggableAttrubute.IsJITOptimizerDisabled ? "Debug" : "Release";

                    // The Default debugging flag means full debug output; any other flag set,
                    // including None, is reported as pdb-only.
                    if ((debuggableAttrubute.DebuggingFlags &
                        DebuggableAttribute.DebuggingModes.Default) != 0)
                    {
                        debugOutput = "Full";
                    }
                    else
                    {
                        debugOutput = "pdb-only";
                    }
                }
            }
            else
            {
                // buildType stays empty only if the first attribute is not a DebuggableAttribute,
                // which the type filter above should exclude.
                isJitOptimized = true;
                buildType = "Release";
            }

            return
                new DebugInformation(
                    hasDebuggableAttribute, isJitOptimized, buildType, debugOutput);
        }
        #endregion // Private Methods

        #region Private Structures

        /// <summary>
        /// Structure that represents the debugging information of a program.
        /// </summary>
        private struct DebugInformation
        {
            #region Constructors
            /// <summary>
            /// Initializes a new instance of the <see cref="DebugInformation"/> structure.
            /// </summary>
            /// <param name="hasDebuggableAttribute">
            /// Whether the application contains the
            /// <see cref="DebuggableAttribute"/> attribute.
            /// </param>
            /// <param name="isJitOptimized">
            /// Whether the application was compiled with JIT optimizations enabled.
            /// </param>
            /// <param name="buildType">
            /// Build configuration of the program.
            /// </param>
            /// <param name="debugOutput">
            /// Level of debug output supported by the application.
            /// </param>
            internal DebugInformation(
                bool hasDebuggableAttribute,
                bool isJitOptimized, 
                string buildType,
                string debugOutput)
            {
                this.HasDebuggableAttribute = hasDebuggableAttribute;
                this.IsJitOptimized = isJitOptimized;
                this.BuildType = buildType;
                this.DebugOutput = debugOutput;
            }
            #endregion // Constructors

            #region Properties
            /// <summary>
            /// Gets whether the application contains the <see cref="DebuggableAttribute"/>
            /// attribute.
            /// </summary>
            public bool HasDebuggableAttribute { get; }

            /// <summary>
            /// Gets whether the application was compiled with JIT optimizations enabled.
            /// </summary>
            public bool IsJitOptimized { get; }

            /// <summary>
            /// Gets the build configuration of the program.
            /// </summary>
            public string BuildType { get; }

            /// <summary>
            /// Gets the level of debug output supported by the application.
            /// </summary>
            public string DebugOutput { get; }
            #endregion // Properties
        }
        #endregion // Private Structures
    } // ApplicationInfoLogger
} // LORVIVIO.Base.Logging
