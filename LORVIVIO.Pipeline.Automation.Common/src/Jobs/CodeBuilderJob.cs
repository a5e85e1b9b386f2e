/*
 * Describes a code-build job: the solution to build, its configuration, build system and command,
 * what to sync to (a changelist number or a label), optional pre- and post-build commands, files
 * to check out before building and files to upload afterwards. A job is filled in one of four
 * ways: the parameterless constructor with defaults, a constructor that reads a job-definition XML
 * element, two programmatic constructors, or Deserialise after construction. Serialise writes the
 * fields back under names that Deserialise reads. Every constructor shares one static set of known
 * configuration names. InitializeBuildConfigurations loads that set from a file on disk whenever a
 * constructor finds it null or empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Runtime.Serialization;
using System.ServiceModel;

using LORVIVIO.Configuration;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.SourceControl.Perforce;
namespace LORVIVIO.Pipeline.Automation.Common.Jobs
{
    /// <summary>
    /// Only DataMember properties travel through data-contract serialisation. The static
    /// BuildConfigurations set is not among them, so each process loads its own copy from the file.
    /// </summary>
    [DataContract]
    public class CodeBuilderJob : Job, IJob
    {
        #region Member Data
        /// <summary>
        /// Path to local SLN file to build
        /// </summary>
        [DataMember]
        public string SolutionPath { get; set; }

        /// <summary>
        /// Defaults to a member of BuildConfigurations, but a value given by a caller or by XML is
        /// never checked against that set.
        /// </summary>
        [DataMember]
        public string Configuration { get; set; }

        /// <summary>
        /// Force a certain buildsystem.
        /// </summary>
        [DataMember]
        public BuildSystemType BuildSystem { get; set; }

        /// <summary>
        /// What changelist to sync to before building
        /// </summary>
        [DataMember]
        public uint Changelist { get; set; }

        /// <summary>
        /// The name of the label which should be syced if set.
        /// </summary>
        [DataMember]
        public string LabelName { get; set; }

        /// <summary>
        /// command to run when compilation is completed either successfully or otherwise
        /// </summary>
        [DataMember]
        public BuildCommand BuildCodeCommand { get; set; }

        /// <summary>
        /// Null means there is no pre-build command. Serialise then omits the element. The XML
        /// constructor and Deserialise expand environment variables in it.
        /// </summary>
        [DataMember]
        public string PreBuildCommand { get; set; }

        [DataMember]
        public string PreBuildArguments { get; set; }

        /// <summary>
        /// Follows the same rules as the pre-build pair: null means absent, and the value is
        /// expanded when it is read from XML.
        /// </summary>
        [DataMember]
        public string PostBuildCommand { get; set; }

        [DataMember]
        public string PostBuildArguments { get; set; }

        /// <summary>
        /// Prior to building, this job CodeBuilderJob will use this list to attempt
        /// to grab a file-write-lock (i.e. check it out in perforce) to ensure
        /// exclusive access to the files. The build will not proceed if this they
        /// can't be checked out.
        /// </summary>
        [DataMember]
        public List<String> CheckoutDepotFilepaths { get; set; }

        /// <summary>
        /// List of files to copy to the designated monitor path when done.
        /// </summary>
        [DataMember]
        public List<String> UploadFiles { get; set; }

        /// <summary>
        /// Do we checkin the outputted UploadFiles after the job is completed.
        /// </summary>
        [DataMember]
        public bool SubmitFiles { get; set; }

        /// <summary>
        /// Set of known build configuration names.
        /// </summary>
        static public HashSet<string> BuildConfigurations { get; set; }
        #endregion // Member Data

        #region Constructor(s)
        /// <summary>
        /// Default Constructor
        /// </summary>
        public CodeBuilderJob()
        {
            // SolutionPath starts null and is filled only by a later assignment or by Deserialise.
            this.SolutionPath = null;

            // The shared set is loaded only when it is null or empty, so later constructions reuse
            // it without reading the file. A missing file leaves the set null, so every
            // construction checks for the file again.
            if ((null == BuildConfigurations) || (0 == BuildConfigurations.Count()))
            {
                InitializeBuildConfigurations();
            }
            // Configuration is left null when the configurations file was missing or had no
            // configuration entries, because the set is then null or empty. HashSet order
            // is not guaranteed, so "first" is not necessarily the first entry in the file.
            this.Configuration = (null != BuildConfigurations) ? BuildConfigurations.FirstOrDefault() : null;
            this.BuildSystem = BuildSystemType.Incredibuild;

            this.BuildCodeCommand = BuildCommand.Build;
            this.PreBuildCommand = null;
            this.PreBuildArguments = null;
            this.PostBuildCommand = null;
            this.PostBuildArguments = null;
            this.LabelName = "";

            // UploadFiles starts empty so that Deserialise can append to it.
            // CheckoutDepotFilepaths stays unset here; Serialise handles that by writing an empty
            // CheckoutFiles element.
            this.UploadFiles = new List<string>();
            this.SubmitFiles = false;
            // Role is assigned here because this overload passes no role to a base constructor.
            this.Role = CapabilityType.CodeBuilder;
        }

        /// <summary>
        /// Builds a job from a job-definition element. A missing optional element is logged or
        /// leaves the field at its default. An unknown BuildSystemType name makes Enum.Parse throw
        /// out of the constructor, since nothing here catches it.
        /// </summary>
        public CodeBuilderJob(XElement xmlJobElement, CapabilityType role, IBranch branch)
            : base(branch, role)
        {
            if ((null == BuildConfigurations) || (0 == BuildConfigurations.Count()))
            {
                InitializeBuildConfigurations();
            }

            // Solution Path
            XElement xmlSolutionPath = xmlJobElement.Element("SolutionPath");
            // Without SolutionPath, only an error is logged. The job is still created, with
            // SolutionPath null.
            if (null != xmlSolutionPath)
            {
                this.SolutionPath = Environment.ExpandEnvironmentVariables(xmlSolutionPath.Value);
            }
            else
            {
                Log.Log__Error("Error creating CodeBuilderJob from XML. Missing Solution Path");
            }

            // Build Configuration
            XElement xmlConfiguration = xmlJobElement.Element("Configuration");
            // A missing Configuration falls back to a member of the shared set, or to null when
            // that set is null or empty.
            if (null != xmlConfiguration)
            {
                this.Configuration = xmlConfiguration.Value;
            }
            else
            {
                Log.Log__Error("Error creating CodeBuilderJob from XML. Missing Build Configuration");
                this.Configuration = (null != BuildConfigurations) ? BuildConfigurations.FirstOrDefault() : null;
            }

            // Build Platform
            XElement xmlPlatform = xmlJobElement.Element("Platform");
            // Platform is only checked for presence; its value is not stored on the job.
            if (null == xmlPlatform)
            {
                Log.Log__Error("Error creating CodeBuilderJob from XML. Missing Build Platform");
            }

            // Build Command
            XElement xmlBuildCommand = xmlJobElement.Element("BuildComamnd");
            // When the element is absent, no branch runs and BuildCodeCommand keeps whatever value
            // it already had.
            if (xmlBuildCommand != null)
            {
                // Matching is exact and case-sensitive. For example, "rebuild" reaches the default
                // branch, logs a warning and selects Rebuild.
                switch (xmlBuildCommand.Value)
                {
                    case "Build":
                        this.BuildCodeCommand = BuildCommand.Build;
                        break;
                    case "Rebuild":
                        this.BuildCodeCommand = BuildCommand.Rebuild;
                        break;
                    case "Clean":
                        this.BuildCodeCommand = BuildCommand.Clean;
                        break;
                    default:
                        Log.Log__Warning("Bad BuildCommand given. Expecting: Build, Rebuild, or Clean. Got: {0}.", xmlBuildCommand.Value);
                        this.BuildCodeCommand = BuildCommand.Rebuild;
                        break;
                }
            }

            XElement xmlBuildSystemType = xmlJobElement.Element("BuildSystemType");
            // Enum.Parse here is case-sensitive and throws ArgumentException for a name that
            // BuildSystemType does not define.
            if (xmlBuildSystemType != null)
            {
                this.BuildSystem = (BuildSystemType)Enum.Parse(typeof(BuildSystemType),
                xmlBuildSystemType.Value);
            }
            else
            {
                Log.Log__Warning("No BuildSystemType specified in CodeBuilderJob definition .xml. Setting to Incredibuild.");
                this.BuildSystem = (BuildSystemType)Enum.Parse(typeof(BuildSystemType), "Incredibuild");
            }
            // Changelist Number
            XElement xmlChangelistNumber = xmlJobElement.Element("ChangelistNumToSync");
            uint changelist = 0;
            // A missing or non-numeric value leaves Changelist untouched. For example, "12a" and
            // "-5" both fail uint.TryParse.
            if (xmlChangelistNumber != null && uint.TryParse(xmlChangelistNumber.Value, out changelist))
            {
                this.Changelist = changelist;
            }

            XElement xmlLabel = xmlJobElement.Element("LabelToSync");
            // A label made only of whitespace is ignored, so LabelName is set only from non-blank
            // text.
            if (xmlLabel != null && !String.IsNullOrWhiteSpace(xmlLabel.Value))
            {
                this.LabelName = xmlLabel.Value;
            }

            // Prebuild Command
            XElement xmlPreCommand = xmlJobElement.Element("PreBuildCommand");
            // Commands and arguments are stored with environment variables expanded; for example,
            // %TEMP% is replaced by its value. An absent element leaves the property unset.
            if (xmlPreCommand != null)
            {
                this.PreBuildCommand = Environment.ExpandEnvironmentVariables(xmlPreCommand.Value);
            }

            // Prebuild Arguments
            XElement xmlPreArguments = xmlJobElement.Element("PreBuildArguments");
            if (xmlPreArguments != null)
            {
                this.PreBuildArguments = Environment.ExpandEnvironmentVariables(xmlPreArguments.Value);
            }

            // Postbuild Command
            XElement xmlPostCommand = xmlJobElement.Element("PostBuildCommand");
            if (xmlPostCommand != null)
            {
                this.PostBuildCommand = Environment.ExpandEnvironmentVariables(xmlPostCommand.Value);
            }

            // Postbuild Arguments
            XElement xmlPostArguments = xmlJobElement.Element("PostBuildArguments");
            if (xmlPostArguments != null)
            {
                this.PostBuildArguments = Environment.ExpandEnvironmentVariables(xmlPostArguments.Value);
            }

            this.UploadFiles = new List<string>();
            // UploadFile elements are matched at any depth below the job element, so both a flat
            // list and a list nested in UploadFiles are read.
            IEnumerable<XElement> xmlUploadFiles = xmlJobElement.Descendants("UploadFile");
            if (xmlUploadFiles != null)
            {
                xmlUploadFiles.ForEach(f => this.UploadFiles.Add(Environment.ExpandEnvironmentVariables(f.Value)));
            }

            // Source files
            IEnumerable<XElement> xmlFiles = xmlJobElement.XPathSelectElements("CheckoutFiles/CheckoutFile");
            // CheckoutFile elements are read only as direct children of a CheckoutFiles child. A
            // CheckoutFile placed directly under the job element is not picked up.
            this.CheckoutDepotFilepaths = new List<String>();
            if (xmlFiles != null)
            {
                xmlFiles.ForEach(cf => this.CheckoutDepotFilepaths.Add(Environment.ExpandEnvironmentVariables(cf.Value)));
            }

            // An XML definition never turns submission on. SubmitFiles can become true only
            // through the property or through Deserialise.
            this.SubmitFiles = false;
        }

        /// <summary>
        /// Constructor programatically with code load syncing.
        /// </summary>
        /// <param name="solutionPath"></param>
        /// <param name="configuration"></param>
        /// <param name="buildSystemType"></param>
        /// <param name="buildCommand"></param>
        /// <param name="change"></param>
        /// <param name="branch"></param>
        public CodeBuilderJob(String solutionPath, String configuration, String buildSystemType, BuildCommand buildCommand,
                              Changelist change, IBranch branch)
            : base(branch, CapabilityType.CodeBuilder, change, new Guid())
        {
            // The path is kept only if the file exists on this machine. Otherwise an error is
            // logged, SolutionPath is left unassigned and the job is still created.
            if (System.IO.File.Exists(solutionPath))
            {
                this.SolutionPath = solutionPath;
            }
            else
            {
                Log.Log__Error("Solution path given to CodeBuilder doesn't exist locally!");
            }

            if ((null == BuildConfigurations) || (0 == BuildConfigurations.Count()))
            {
                InitializeBuildConfigurations();
            }
            // The configuration is taken as given, without being checked against
            // BuildConfigurations.
            this.Configuration = configuration;
            // buildSystemType must be an exact BuildSystemType name, for example "Incredibuild";
            // any other text throws from Enum.Parse.
            this.BuildSystem = (BuildSystemType)Enum.Parse(typeof(BuildSystemType), buildSystemType);

            this.BuildCodeCommand = buildCommand;
            this.PreBuildCommand = null;
            this.PreBuildArguments = null;
            this.PostBuildCommand = null;
            this.PostBuildArguments = null;

            this.UploadFiles = new List<string>();
            // Both lists start empty so that callers can add entries to them.
            this.CheckoutDepotFilepaths = new List<String>();
            this.Role = CapabilityType.CodeBuilder;
        }

        /// <summary>
        /// Constructor programatically with label syncing.
        /// </summary>
        /// <param name="solutionPath"></param>
        /// <param name="configuration"></param>
        /// <param name="buildSystemType"></param>
        /// <param name="buildCommand"></param>
        /// <param name="label"></param>
        /// <param name="branch"></param>
        public CodeBuilderJob(String solutionPath, String configuration, String buildSystemType, BuildCommand buildCommand,
                              String label, IBranch branch)
            : base(branch, CapabilityType.CodeBuilder)
        {
            // Uses the same existence check as the changelist overload: a path missing on this
            // machine is logged and not stored.
            if (System.IO.File.Exists(solutionPath))
            {
                this.SolutionPath = solutionPath;
            }
            else
            {
                Log.Log__Error("Solution path given to CodeBuilder doesn't exist locally!");
            }

            if ((null == BuildConfigurations) || (0 == BuildConfigurations.Count()))
            {
                InitializeBuildConfigurations();
            }
            this.Configuration = configuration;
            this.BuildSystem = (BuildSystemType)Enum.Parse(typeof(BuildSystemType), buildSystemType);

            this.BuildCodeCommand = buildCommand;
            // This overload sets LabelName but not Changelist, while the changelist overload
            // passes its change to the base constructor instead.
            this.LabelName = label;
            this.PreBuildCommand = null;
            this.PreBuildArguments = null;
            this.PostBuildCommand = null;
            this.PostBuildArguments = null;

            this.UploadFiles = new List<string>();
            this.CheckoutDepotFilepaths = new List<String>();
            this.Role = CapabilityType.CodeBuilder;
        }
        #endregion // Constructor(s)

        #region Public Methods
        /// <summary>
        /// Loads configuration names into the shared static set and returns that set. Each
        /// configuration element at any depth contributes the value of its last attribute; for
        /// example, &lt;configuration name="Release"/&gt; adds "Release". An element without
        /// attributes leaves LastAttribute null, and the call throws. Names are added to any
        /// existing set, and duplicates collapse because it is a HashSet. When the file is absent,
        /// the method logs and returns the current set, which is null if it was never created.
        /// </summary>
        public static HashSet<string> InitializeBuildConfigurations()
        {
            // An undefined variable is left as written by ExpandEnvironmentVariables, so
            // File.Exists then fails and the error branch runs.
            String compilerConfigsPath = Environment.ExpandEnvironmentVariables(COMPILER_CONFIGS_PATH);
            if (System.IO.File.Exists(compilerConfigsPath))
            {
                // Malformed XML makes XDocument.Load throw, both out of this method and out of any
                // constructor that called it.
                XDocument configuration = XDocument.Load(compilerConfigsPath);
                IEnumerable<XElement> xmlConfigs = configuration.Descendants("configuration");
                if (null == BuildConfigurations)
                {
                    BuildConfigurations = new HashSet<string>();
                }
                xmlConfigs.ForEach(xmlConfig =>
                {
                    BuildConfigurations.Add(xmlConfig.LastAttribute.Value);
                });
                return (BuildConfigurations);
            }
            else
            {
                Log.Log__Error("Could not find compiler confiugration file at: {0}. Check to have it locally.", compilerConfigsPath);
                return (BuildConfigurations);
            }
        }

        /// <summary>
        /// Appends this job's fields to the base element. Deserialise reads the same element names,
        /// so the two methods must change together.
        /// </summary>
        public override XElement Serialise()
        {
            XElement xmlElem = base.Serialise();
            xmlElem.Add(new XElement("SolutionPath", SolutionPath));
            xmlElem.Add(new XElement("Configuration", this.Configuration));
            // Written as the enum name, for example Rebuild, which Deserialise parses back.
            xmlElem.Add(new XElement("BuildCommand", this.BuildCodeCommand.ToString()));
            // LabelName is written even when it is empty or null, which gives an empty element;
            // Deserialise treats an empty value as no label.
            xmlElem.Add(new XElement("LabelToSync", this.LabelName));
            // Written as "Changelist", which Deserialise reads back; the XML-definition constructor
            // reads "ChangelistNumToSync" instead.
            xmlElem.Add(new XElement("Changelist", this.Changelist));
            xmlElem.Add(new XElement("BuildSystemType", this.BuildSystem.ToString()));

            // Optional commands are written only when set, so a null value round-trips as an
            // absent element.
            if (null != PreBuildCommand)
            {
                xmlElem.Add(new XElement("PreBuildCommand", PreBuildCommand));
            }

            if (null != PreBuildArguments)
            {
                xmlElem.Add(new XElement("PreBuildArguments", PreBuildArguments));
            }

            if (null != PostBuildCommand)
            {
                xmlElem.Add(new XElement("PostBuildCommand", PostBuildCommand));
            }

            if (null != this.PostBuildArguments)
            {
                xmlElem.Add(new XElement("PostBuildArguments", PostBuildArguments));
            }

            // CheckoutFiles is always written, holding no children when the list is null.
            xmlElem.Add(new XElement("CheckoutFiles", (this.CheckoutDepotFilepaths ?? Enumerable.Empty<String>()).Select(f => new XElement("CheckoutFile", f))));
            // Each path becomes an UploadFile child of a single UploadFiles element.
            if (null != UploadFiles)
            {   
                // Upload Files
                List<XElement> uploadFiles = new List<XElement>();
                foreach (String pathname in UploadFiles)
                {
                    uploadFiles.Add(new XElement("UploadFile", pathname));
                }
                xmlElem.Add(new XElement("UploadFiles", uploadFiles.ToArray()));
            }

            // The bool is written as "true" or "false", which Boolean.TryParse in Deserialise
            // reads back.
            xmlElem.Add(new XElement("SubmitFiles", this.SubmitFiles));
            return (xmlElem);
        }

        /// <summary>
        /// Reads the fields written by Serialise after the base fields. Any exception, such as a
        /// missing SolutionPath or Configuration element or a non-numeric Changelist, is logged and
        /// makes the result false. Fields set before the failure keep their new values.
        /// </summary>
        public override bool Deserialise(XElement xmlJobElem)
        {
            bool success = true;
            try
            {
                // A false result from the base is kept, but it does not stop the fields below from
                // being read.
                success &= base.Deserialise(xmlJobElem);
                this.SolutionPath = Environment.ExpandEnvironmentVariables(xmlJobElem.XPathSelectElement("SolutionPath").Value);
                this.Configuration = xmlJobElem.XPathSelectElement("Configuration").Value;
                this.CheckoutDepotFilepaths = ReadList(xmlJobElem, "CheckoutFiles");

                if (xmlJobElem.XPathSelectElement("BuildSystemType") != null)
                {
                    this.BuildSystem = (BuildSystemType)Enum.Parse(typeof(BuildSystemType),
                    xmlJobElem.XPathSelectElement("BuildSystemType").Value);
                }

                if ((xmlJobElem.XPathSelectElement("LabelToSync") != null) && (!String.IsNullOrEmpty(xmlJobElem.XPathSelectElement("LabelToSync").Value)))
                {
                    this.LabelName = xmlJobElem.XPathSelectElement("LabelToSync").Value;
                }

                if (xmlJobElem.XPathSelectElement("Changelist") != null)
                {
                    // uint.Parse throws on a negative or non-numeric value, which ends
                    // deserialisation through the catch below.
                    this.Changelist = uint.Parse(xmlJobElem.XPathSelectElement("Changelist").Value);
                }

                // Build is used when no BuildCommand element exists. If the element exists but
                // does not parse, TryParse sets the out value to default(BuildCommand) rather than
                // keeping Build.
                BuildCommand parsedBuildCommand = BuildCommand.Build;

                if (xmlJobElem.XPathSelectElement("BuildCommand") != null)
                {
                    BuildCommand.TryParse(xmlJobElem.XPathSelectElement("BuildCommand").Value,
                        out parsedBuildCommand);
                }
                this.BuildCodeCommand = parsedBuildCommand;

                if (xmlJobElem.XPathSelectElement("PreBuildCommand") != null)
                {
                    this.PreBuildCommand =
                        Environment.ExpandEnvironmentVariables(xmlJobElem.XPathSelectElement("PreBuildCommand").Value);
                }

                if (xmlJobElem.XPathSelectElement("PreBuildArguments") != null)
                {
                    this.PreBuildArguments =
                        Environment.ExpandEnvironmentVariables(xmlJobElem.XPathSelectElement("PreBuildArguments").Value);
                }

                if (xmlJobElem.XPathSelectElement("PostBuildCommand") != null)
                {
                    this.PostBuildCommand =
                        Environment.ExpandEnvironmentVariables(xmlJobElem.XPathSelectElement("PostBuildCommand").Value);
                }

                if (xmlJobElem.XPathSelectElement("PostBuildArguments") != null)
                {
                    this.PostBuildArguments =
                        Environment.ExpandEnvironmentVariables(xmlJobElem.XPathSelectElement("PostBuildArguments").Value);
                }
                

                // Serialise nests these elements under UploadFiles, so they are matched at any
                // depth.
                if (xmlJobElem.Descendants("UploadFile").Any())
                {
                    // Upload Files
                    IEnumerable<XElement> xmlUploadFiles = xmlJobElem.Descendants("UploadFile");
                    foreach (XElement xmlUploadFile in xmlUploadFiles)
                    {
                        // Entries are appended to the existing list without expanding environment
                        // variables, unlike in the XML constructor, and any entries already in the
                        // list are kept.
                        UploadFiles.Add(xmlUploadFile.Value);
                    }
                }
                // A missing or unparsable SubmitFiles element leaves submission off.
                // Boolean.TryParse ignores case, so "True" also works.
                bool submit = false;
                if (null != xmlJobElem.XPathSelectElement("SubmitFiles"))
                {
                    Boolean.TryParse(xmlJobElem.XPathSelectElement("SubmitFiles").Value, out submit);
                }
                this.SubmitFiles = submit;
            }
            catch (Exception ex)
            {
                Log.Log__Exception(ex, "Error deserialising Code Builder Job.");
                success = false;
            }
            return (success);
        }
        #endregion // Public Methods

        #region Private Constants
        /// <summary>
        /// Expanded on each InitializeBuildConfigurations call, so RS_TOOLSROOT must be set in the
        /// environment for the file to be found.
        /// </summary>
        private static readonly String COMPILER_CONFIGS_PATH = "%RS_TOOLSROOT%/etc/automation/tasks/CodebuilderCompilerConfigurations.xml";
        #endregion // Private Constants
    }

} // namespace LORVIVIO.Pipeline.Automation.Common.Jobs
