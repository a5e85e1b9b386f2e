/*
 * Parses a tool's command line against its own long options plus a shared default set, then
 * resolves which configured project, DLC project and content branch the tool should work on. Init
 * must run first: it builds the Getopt parser that every lookup goes through and applies the
 * debug, verbose and popup switches at once. Setup then uses the parsed options together with an
 * IConfig to pick the core project, an optional DLC project and the branch, and throws
 * NotSupportedException when a requested or default name cannot be resolved. Results are exposed
 * as read-only properties, with raw option access through the indexer and GetCurrentOptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using LORVIVIO.Base;
using LORVIVIO.Base.OS;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.Configuration
{
    /// <summary>
    /// General command arguments parser; this implements the base functionality
    /// for our tools; parsing the configuration and handling some common 
    /// tool arguments.  This class can be extended to add additional options
    /// where required.
    /// </summary>
    [DebuggerDisplay("CommandOptions CoreProject: {CoreProject.Name}; Project: {Project.Name}")]
    public class
    CommandOptions : 
        ICommandLineArgumentProvider
    {
        #region Constants
        /// <summary>
        /// Public, unlike the other option names, so callers can look up the automation branch
        /// value through the indexer; this class reads no value for it itself.
        /// </summary>
        public const String OptionAutomationBranch = "automationbranch";

        private const String OptionDebug = "debug";
        private const String OptionNoPopups = "nopopups";
        private const String OptionHelp = "help";
        private const String OptionProject = "project";
        private const String OptionBranch = "branch";
        private const String OptionDlc = "dlc";
        private const String OptionVerbose = "verbose";
        private const String OptionTaskname = "taskname";
        #endregion // Constants

        #region Member Data
        /// <summary>
        /// Parser built by Init and read by every option query; it is unset until Init runs, so
        /// anything calling ContainsOption or the indexer must run after it.
        /// </summary>
        private Getopt _options;
        #endregion // Member Data

        #region Properties
        /// <summary>
        /// Config object; contains all information about both Program bits and
        /// our Content.
        /// </summary>
        public IConfig Config { get; private set; }

        /// <summary>
        /// Core project used; either as defined from the command line via -project or
        /// the first configured project.
        /// </summary>
        public IProjectCore CoreProject { get; private set; }
        /// <summary>
        /// Starts as the core project and is replaced by the matching DLC project when -dlc is
        /// given, so it can differ from CoreProject; Branch is always looked up in this project.
        /// </summary>
        public IProject Project { get; private set; }

        /// <summary>
        /// Content branch to use; either as defined from the command line via
        /// -branch or our configured branch.
        /// </summary>
        public IBranch Branch { get; private set; }

        /// <summary>
        /// Indicates whether help should be displayed.
        /// </summary>
        public bool ShowHelp { get; private set; }

        /// <summary>
        /// Indicates whether dialogs can be automatically dismissed
        /// </summary>
        public bool NoPopups { get; set; }

        /// <summary>
        /// Set when -verbose is present; Init also raises the global log level to Debug in that
        /// case.
        /// </summary>
        public bool Verbose { get; private set; }

        /// <summary>
        /// Trailing arguments.
        /// </summary>
        public IReadOnlyList<String> TrailingArguments
        {
            // Arguments left over after option parsing, as kept by the parser.
            get { return _options.TrailingOptions; }
        }

        /// <summary>
        /// Enumerable of all default argument constants.
        /// </summary>
        public static IEnumerable<LongOption> DefaultArguments
        {
            // Gives callers the same shared option set that Init appends, for example to build
            // usage text or pass defaults to another parser.
            get { return (defaultArgumentConstants); }
        }

        /// <summary>
        /// Indexer for command-line option value.
        /// </summary>
        /// <param name="opt"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException">If an option is queried that
        /// does not exist.  Users should check whether an option exists first.</exception>
        public Object this[String opt]
        {
            // Returns the parsed value boxed as Object; Setup casts the values of options declared
            // with a Required argument to String.
            get { return (_options[opt]); }
        }
        #endregion // Properties
        
        #region Constructor(s)
        /// <summary>
        /// Creates an instance based on the command line arguments passed
        /// and a list of LongOptions; assumes that we pass our default 
        /// arguments (Project and Branch) as we will try to load the project
        /// configuration parameters.
        /// </summary>
        /// <param name="options"></param>
        public CommandOptions(String[] arguments, LongOption[] options, bool throwIfArgNotSupported = true, bool addDefaultArgs = true)
		{
            // Parsing comes first because Setup reads -taskname, -project, -dlc and -branch from
            // the parsed options.
            Init(arguments, options, throwIfArgNotSupported, addDefaultArgs);

			// Config comes from the factory using the application log; the other constructor takes
			// a config from the caller instead.
			IConfig config = ConfigFactory.CreateConfig( LogFactory.ApplicationLog );
			Setup( config );
		}

        public CommandOptions(IConfig config, String[] arguments, LongOption[] options, bool throwIfArgNotSupported = true)
        {
            // addDefaultArgs is left at its default of true, so this overload always adds the
            // shared default options.
            Init(arguments, options, throwIfArgNotSupported);
            Setup(config);
        }
        #endregion // Constructor(s)

        #region Controller Methods
        /// <summary>
        /// Checks if a particular option exists.
        /// </summary>
        /// <param name="opt"></param>
        /// <returns></returns>
        public bool
        ContainsOption(String opt)
        {
            // Only checks that the option was given on the command line, which makes it the guard
            // to use before the indexer.
            return _options.HasOption(opt);
        }

        public ReadOnlyDictionary<String, Object>
        GetCurrentOptions()
        {
            // Wraps the parser's options dictionary in a read-only view so callers cannot add or
            // remove entries.
            return new ReadOnlyDictionary<String, Object>(_options.Options);
        }

        public IEnumerable<String>
        ShowCurrentlyInUseOptions()
        {
            // Yields one "name : value" string per parsed option; for example "-branch dev" gives
            // "branch : dev".
            return (_options.Options.Select(x => String.Format("{0} : {1}", x.Key, x.Value)));
        }

        /// <summary>
        /// Returns textual usage (ala --help command line option).
        /// </summary>
        public String 
        GetUsage()
        {
            // Usage text is built by the parser from the registered long options, including the
            // defaults when they were added.
            return (_options.Usage());
        }

        public String
        GetUsage(String trailingArgName, String trailingArgDescription)
        {
            return (_options.Usage(trailingArgName, trailingArgDescription));
        }

        public void
        RegisterTrailingArguments(TrailingArgument[] trailingArgument)
        {
            // Hands trailing argument definitions to the parser, from which the usage overloads
            // can describe them.
            _options.RegisterTrailingArgumentsDefinition(trailingArgument);
        }
		#endregion // Controller Methods

		#region Private Methods
		/// <summary>
        /// Shared code for both constructors.
        /// </summary>
        /// <param name="args"></param>
        /// <param name="options"></param>
        private void 
        Init(String[] arguments, LongOption[] options, bool throwIfArgNotSupported = true, bool addDefaultArgs = true)
        {
            // The caller's options are added before the defaults, so the parser receives them
            // first in the merged array.
            List<LongOption> longOptions = new List<LongOption>();
            longOptions.AddRange(options);
            // With addDefaultArgs false, -help, -verbose, -project and the other shared options
            // are not declared, and with throwIfArgNotSupported left true, supplying them may be
            // rejected by the parser.
            if (addDefaultArgs)
                longOptions.AddRange(defaultArgumentConstants);
            
            try
            {
                // throwIfArgNotSupported is passed through, so whether unknown arguments fail here
                // is up to the parser.
                _options = new Getopt(arguments, longOptions.ToArray(), throwIfArgNotSupported);
            }
            catch (ArgumentException ex)
            {
                // Records the parse error in the application log and then rethrows it unchanged,
                // so the constructor still fails.
                LogFactory.ApplicationLog.Error("Arguments: '{0}'", ex.Message);
                throw;
            }

            // Switch options take no argument, so their presence alone sets these flags.
            ShowHelp = ContainsOption(CommandOptions.OptionHelp);
            NoPopups = ContainsOption(CommandOptions.OptionNoPopups);
            Verbose = ContainsOption(CommandOptions.OptionVerbose);
			// With -debug, a debugger is launched when none is attached, or a break is triggered
			// in the one already attached.
			if ( ContainsOption( CommandOptions.OptionDebug ) )
			{
			    if (!System.Diagnostics.Debugger.IsAttached)
                {
                    System.Diagnostics.Debugger.Launch();
                }
                else
                {
                    System.Diagnostics.Debugger.Break();
                }               
			}
            // Raising the global log level here means verbose output applies to everything logged
            // after parsing, not just to this class.
            if (Verbose)
            {
                LogFactory.CurrentLogLevel = LogLevel.Debug;
            }
        }

        /// <summary>
        /// Common setup code.
        /// </summary>
        /// <param name="config"></param>
        private void
        Setup(IConfig config)
        {
            try
            {
                // Print the task name when given.
                if (ContainsOption(CommandOptions.OptionTaskname))
                {
                    // The task name is written to the console before any project resolution, so it
                    // appears even when Setup later throws.
                    Console.WriteLine("TASK: {0}", (String)this[CommandOptions.OptionTaskname]);
                }

                this.Config = config;
                // An empty project list fails before anything is resolved, because the core
                // project defaults to the first entry.
                if (!this.Config.Projects.Any())
                {
                    throw new NotSupportedException("No projects available.");
                }

                // Both CoreProject and Project default to the first configured project; later
                // steps may replace them.
                IProjectCore coreProject = this.Config.Projects.FirstOrDefault();
                this.CoreProject = coreProject;
                this.Project = coreProject;

                // A project named with -project replaces both properties and the local
                // coreProject, which the default-branch lookup below uses.
                if (ContainsOption(CommandOptions.OptionProject))
                {
                    String userCoreProjectName = (String)this[CommandOptions.OptionProject];
                    // Names are compared without regard to case, so "-project MyGame" matches a
                    // project named "mygame".
                    IProjectCore getProject = Config.Projects.FirstOrDefault(p => p.Name.Equals(userCoreProjectName, StringComparison.OrdinalIgnoreCase));
                    System.Diagnostics.Debug.Assert(getProject != null, "Core Project '" + userCoreProjectName + "' cannot be found.");
                    if (getProject == null)
                    {
                        throw new NotSupportedException("Core Project '" + userCoreProjectName + "' cannot be found.");
                    }

                    this.CoreProject = getProject;
                    coreProject = getProject;
                    this.Project = getProject;
                }

                // DLC lookup runs after the project override, so -dlc is searched among the DLC
                // projects of the chosen core project, not of the first one.
                if (ContainsOption(CommandOptions.OptionDlc))
                {
                    String dlcKey = (String)this[CommandOptions.OptionDlc];
                    // Only Project is replaced here; CoreProject stays the owning core project.
                    IProject getProject = this.CoreProject.DLCProjects.FirstOrDefault(p => p.Name.Equals(dlcKey, StringComparison.OrdinalIgnoreCase));
                    System.Diagnostics.Debug.Assert(getProject != null, "DLC Project '" + dlcKey + "' cannot be found.");
                    if (getProject == null)
                    {
                        throw new NotSupportedException("DLC Project '" + dlcKey + "' cannot be found.");
                    }
                    this.Project = getProject;
                }

                // The default branch name comes from the core project and requires it to be an
                // Implementation.ProjectCore; another IProjectCore implementation would make this
                // cast throw InvalidCastException.
                String defaultBranchName = ((Implementation.ProjectCore)coreProject).DefaultBranchName;                
                // For example, "-branch release" selects "release"; without -branch the core
                // project's default branch name is used.
                String branchName = (ContainsOption(CommandOptions.OptionBranch) ? (String)this[CommandOptions.OptionBranch] : defaultBranchName);
                System.Diagnostics.Debug.Assert(!String.IsNullOrEmpty(branchName), "Undefined branch key.");
                // A null or empty name, from an empty -branch value or an unset default, fails
                // here before any lookup.
                if (String.IsNullOrEmpty(branchName))
                {
                    throw new NotSupportedException("Undefined branch key.");
                }
                System.Diagnostics.Debug.Assert(this.Project.Branches.ContainsKey(branchName), 
                    string.Format("Branch key '{0}' not found; default branch {1} will be used.", branchName, defaultBranchName));
                // The branch must exist in Project, which is the DLC project when -dlc was given,
                // not necessarily the core project.
                if (!this.Project.Branches.ContainsKey(branchName))
                {
                    // Hmm; mis-configured program/branch combination.
                    System.Diagnostics.Debug.Assert(this.Project.Branches.ContainsKey(branchName), string.Format("Branch key '{0}' not found.  Aborting.", branchName));
                    throw new NotSupportedException(string.Format("Branch key '{0}' not found.  Aborting.", branchName));
                }

                // The core project's default branch must also exist, even when -branch named a
                // different branch.
                if (!coreProject.Branches.ContainsKey(defaultBranchName))
                {
                    System.Diagnostics.Debug.Assert(coreProject.Branches.ContainsKey(defaultBranchName), 
                        string.Format("Default branch key '{0}' not found.  Aborting.", defaultBranchName));
                    throw new NotSupportedException(string.Format("Default branch key '{0}' not found.  Aborting.", defaultBranchName));
                }

                // Reached only after both checks pass, so this dictionary lookup always finds the
                // key.
                this.Branch = Project.Branches[branchName];
            } 
            catch (ConfigurationVersionException) 
            {
                throw;
            }
            catch (ConfigurationException) 
            {
                throw;
            }
        }
		#endregion // Private Methods
		
        #region Private Static Data
        /// <summary>
        /// Shared option set that Init appends when addDefaultArgs is true; Required options take a
        /// value, while None options are presence-only switches.
        /// </summary>
        private static LongOption[] defaultArgumentConstants = new LongOption[] 
        {			
            new LongOption(OptionDebug, LongOption.ArgType.None, "Start debugger session; dialog prompts for debugger to use."),
            new LongOption(OptionNoPopups, LongOption.ArgType.None, "Hide all popup dialogs; taking default options."),
            new LongOption(OptionHelp, LongOption.ArgType.None, "Display help information and exit."),
            new LongOption(OptionProject, LongOption.ArgType.Required, "Project to use (e.g. gta5, gta5_companion). Default will always be the main core game."),
            new LongOption(OptionBranch, LongOption.ArgType.Required, "Project branch to use (e.g. dev, release)."),
            new LongOption(OptionDlc, LongOption.ArgType.Required, "Project DLC to use (e.g. dlc_w_ar_heavyrifle)."),
            new LongOption(OptionVerbose, LongOption.ArgType.None, "Enables verbose log message output in release builds."),
            new LongOption(OptionAutomationBranch, LongOption.ArgType.Required, "Sets the automation branch. (e.g. prod)"),
            new LongOption(OptionTaskname, LongOption.ArgType.Required, "Asset Pipeline 3 Task Name")
        };
        #endregion // Private Static Data
    } // CommandOptions
}
