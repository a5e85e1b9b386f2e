/*
 * Writes a fixed sequence of descriptive lines about one assembly to an ILog: the command line,
 * working directory, version, product, configuration, build time, debug-build facts and platform.
 * The constructor stores the assembly and a private copy of the arguments. LogApplicationInfo
 * gathers everything at call time, using GetBuildTime for the timestamp and GetDebugInformation
 * for the facts drawn from DebuggableAttribute, which come back bundled in the private
 * DebugInformation struct. For a dynamic assembly it writes fixed placeholder text for product,
 * configuration and build time instead of querying them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Reflection;
using LORVIVIO.Editor.Controls.Helpers;

namespace LORVIVIO.Editor.Controls
{

    internal class ApplicationInfoLogger
    {
        #region Structs

        /// <summary>
        /// Immutable bundle of the four debug-related values that GetDebugInformation returns to
        /// LogApplicationInfo.
        /// </summary>
        private struct DebugInformation
        {
            #region Constructors

            /// <summary>
            /// Chaining to this() zero-initialises the struct first, which earlier C# rules require
            /// before auto-property setters may run inside a struct constructor.
            /// </summary>
            internal DebugInformation(bool hasDebuggableAttribute, bool isJitOptimized, String buildType, String debugOutput)
                : this()
            {
                this.HasDebuggableAttribute = hasDebuggableAttribute;
                this.IsJitOptimized = isJitOptimized;
                this.BuildType = buildType;
                this.DebugOutput = debugOutput;
            }

            #endregion Constructors

            #region Properties

            public bool HasDebuggableAttribute { get; private set; }

            public bool IsJitOptimized { get; private set; }

            public String BuildType { get; private set; }

            public String DebugOutput { get; private set; }

            #endregion Properties
        }

        #endregion Structs

        #region Constants

        /// <summary>
        /// Windows time zone identifier handed to GetBuildTime; if it cannot be used there, the UTC
        /// build time is logged instead.
        /// </summary>
        private const string AssemblyBuildTimeZoneCode = "GMT Standard Time";

        #endregion Constants

        #region Fields

        private readonly IList<String> _commandLineArgs;
        private readonly Assembly _assembly;

        #endregion Fields

        #region Constructors

        public ApplicationInfoLogger(Assembly assembly, IEnumerable<String> commandLineArgs)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException("assembly");
            }
            if (commandLineArgs == null)
            {
                throw new ArgumentNullException("commandLineArgs");
            }

            _assembly = assembly;
            // Copying into a new list enumerates a lazy sequence once, here, and keeps later
            // changes to the caller's collection out of the log.
            _commandLineArgs = new List<String>(commandLineArgs);
        }

        #endregion Constructors

        #region Public Methods

        public virtual void LogApplicationInfo(ILog log)
        {
            // With no arguments this joins to an empty string, so the Commandline line is still
            // written.
            string commandLineArgStr = String.Join(" ", _commandLineArgs);
            String workingDir = Directory.GetCurrentDirectory();
            String version = AssemblyInfo.GetVersion(_assembly);
            String configuration = String.Empty;
            DateTime buildTime;
            // Debug information is read whether or not the assembly is dynamic, so those four
            // lines always appear.
            DebugInformation debugInfo = GetDebugInformation(_assembly);

            log.Message("Commandline: {0}", commandLineArgStr);
            log.Message("Current Directory: {0}", workingDir);
            log.Message("Version: {0}", version);

            // A dynamic assembly gets the constant placeholder lines in the else branch rather
            // than any product, configuration or build-time lookup.
            if (!_assembly.IsDynamic)
            {
                string app = AssemblyInfo.GetProductName(_assembly, "Unknown Product");
                configuration = AssemblyInfo.GetConfiguration(_assembly, "Unknown");
                buildTime = GetBuildTime(_assembly);

                log.Message("Application: {0}", app);
                log.Message("Configuration: {0}", configuration);
                log.Message("Build Time: {0} (GMT)", buildTime);
            }
            else
            {
                log.Message("Application: Dynamic Product");
                log.Message("Configuration: Unknown");
                log.Message("Build Time: Unknown");
            }
            log.Message("Has Debuggable Attribute: {0}", debugInfo.HasDebuggableAttribute);
            log.Message("Is JIT Optimized: {0}", debugInfo.IsJitOptimized);
            log.Message("Build Type: {0}", debugInfo.BuildType);
            log.Message("Debug Output: {0}", debugInfo.DebugOutput);

            // Platform is queried and logged last, for dynamic and non-dynamic assemblies alike.
            string platform = AssemblyInfo.GetEdition(_assembly);
            log.Message("Platform: {0}", platform);
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Asks for the build time converted to the configured zone; only InvalidTimeZoneException
        /// triggers the UTC fallback, and any other exception reaches the caller.
        /// </summary>
        private DateTime GetBuildTime(Assembly assembly)
        {
            try
            {
                return assembly.GetBuildTime(AssemblyBuildTimeZoneCode);
            }
            catch (InvalidTimeZoneException)
            {
                // Debug.Assert only fires in builds that define DEBUG; elsewhere the fallback to
                // UTC happens silently.
                Debug.Assert(false, "Unable to retrieve the GMT version of the build time.");
                return assembly.GetUtcBuildTime();
            }
        }

        /// <summary>
        /// Starts from defaults and overrides them from the first DebuggableAttribute on the
        /// assembly. Example: an attribute with the JIT optimizer disabled and the Default flag set
        /// yields true, false, "Debug", "Full".
        /// </summary>
        private DebugInformation GetDebugInformation(Assembly assembly)
        {
            bool hasDebuggableAttribute = false;
            bool isJitOptimized = false;
            String buildType = "";
            String debugOutput = "None";

            // Passing false limits the lookup to attributes declared directly on the assembly.
            object[] customAttributes = assembly.GetCustomAttributes(typeof(System.Diagnostics.DebuggableAttribute), false);
            if (customAttributes.Length > 0)
            {
                System.Diagnostics.DebuggableAttribute debuggableAttribute = customAttributes[0] as System.Diagnostics.DebuggableAttribute;
                // If the cast fails, the defaults remain: no attribute, not optimized, an empty
                // build type and "None".
                if (debuggableAttribute != null)
                {
                    hasDebuggableAttribute = true;
                    isJitOptimized = !debuggableAttribute.IsJITOptimizerDisabled;
                    buildType = debuggableAttribute.IsJITOptimizerDisabled ? "Debug" : "Release";
                    // Only the Default bit of DebuggingFlags is tested; when it is clear, the
                    // output is reported as "pdb-only" whatever other flags are set.
                    debugOutput = (debuggableAttribute.DebuggingFlags & System.Diagnostics.DebuggableAttribute.DebuggingModes.Default) != 0 ? "Full" : "pdb-only";
                }
            }
            else
            {
                // No Debuggable Attribute - must be Release.
                isJitOptimized = true;
                buildType = "Release";
            }

            return new DebugInformation(hasDebuggableAttribute, isJitOptimized, buildType, debugOutput);
        }

        #endregion Private Methods
    } // LORVIVIO.Editor.Controls.ApplicationInfoLogger {Class}
} // LORVIVIO.Editor.Controls {Namespace}
