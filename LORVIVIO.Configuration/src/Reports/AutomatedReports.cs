/*
 * Builds the automated-reports settings from an XML element and exposes them as absolute paths
 * plus mission and cutscene report settings. The two-argument constructor first runs the
 * one-argument one, which stores the owning reports config and creates a fresh local environment,
 * and then parses the element. Parsing resolves the base directory through the branch environment
 * and stores it in the local environment under the "automated_dir" key. It then creates the
 * mission and cutscene report objects and reads the optional per-changelist and per-build file
 * paths. Those paths are substituted through the local environment, after the base directory has
 * been added to it.
 */
using System;
using System.Xml.Linq;
using System.IO;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration.Implementation;

namespace LORVIVIO.Configuration.Reports
{
    /// <summary>
    /// The mission and cutscene report objects are given this instance as their owner when they are
    /// created.
    /// </summary>
    internal class AutomatedReports : ConfigBase,
        IAutomatedReports
    {
        #region Constants
        internal const string ELEM_CUTSCENES = "cutscenes";
        internal const string ELEM_MISSIONS = "missions";
        internal const string ELEM_PER_CHANGELIST = "per_changelist";
        internal const string ELEM_PER_BUILD = "per_build";
        /// <summary>
        /// The same string is used both as the XML attribute name and as the key under which the
        /// resolved base directory is stored in the local environment.
        /// </summary>
        internal const string ATTR_BASE_DIR = "automated_dir";
        /// <summary>
        /// This attribute name is read from both the per_changelist and the per_build elements.
        /// </summary>
        internal const string ATTR_STATS_FILE = "stats_file";
        internal const string ATTR_MODS_FILE = "modifications_file";
        #endregion // Constants

        #region Private Members
        /// <summary>
        /// Private field for the <see cref="ReportsConfig"/> property.
        /// </summary>
        private IReportsConfig _reportsConfig;
        
        /// <summary>
        /// Private field for the <see cref="BaseDirectory"/> property.
        /// </summary>
        private String _baseDirectory;

        /// <summary>
        /// Private field for the <see cref="MissionReports"/> property.
        /// </summary>
        private IAutomatedMissionReports _missionReports;

        /// <summary>
        /// Private field for the <see cref="CutsceneReports"/> property.
        /// </summary>
        private IAutomatedCutsceneReports _cutsceneReports;

        /// <summary>
        /// Private field for the <see cref="PerChangelistStatsFile"/> property.
        /// </summary>
        private String _perChangelistStatsFilename;

        /// <summary>
        /// Private field for the <see cref="PerChangelistModificationsFile"/> property.
        /// </summary>
        private String _perChangelistModificationsFilename;

        /// <summary>
        /// Private field for the <see cref="PerBuildStatsFile"/> property.
        /// </summary>
        private String _perBuildStatsFilename;

        /// <summary>
        /// Each instance gets its own environment, separate from the branch environment. It holds
        /// the base directory so the report file paths can be substituted against it.
        /// </summary>
        private IEnvironment _environment;
        #endregion // Private Members

        #region Properties

        private IReportsConfig ReportsConfig
        {
            get { return _reportsConfig; }
            set { _reportsConfig = value; }
        }

        /// <summary>
        /// The root directory for all the automated reports.
        /// </summary>
        public String BaseDirectory
        {
            get { return _baseDirectory; }
            private set { _baseDirectory = value; }
        }

        /// <summary>
        /// Configuration for the per-mission reports.
        /// </summary>
        public IAutomatedMissionReports MissionReports
        {
            get { return _missionReports; }
            private set { _missionReports = value; }
        }

        /// <summary>
        /// Configuration for the per-cutscene reports.
        /// </summary>
        public IAutomatedCutsceneReports CutsceneReports
        {
            get { return _cutsceneReports; }
            private set { _cutsceneReports = value; }
        }

        /// <summary>
        /// Path to the per-changelist stats file.
        /// </summary>
        public String PerChangelistStatsFile
        {
            get { return _perChangelistStatsFilename; }
            private set { _perChangelistStatsFilename = value; }
        }

        /// <summary>
        /// Path to the per-changelist modifications file.
        /// </summary>
        public String PerChangelistModificationsFile
        {
            get { return _perChangelistModificationsFilename; }
            private set { _perChangelistModificationsFilename = value; }
        }

        /// <summary>
        /// Path to the per-build stats file.
        /// </summary>
        public String PerBuildStatsFile
        {
            get { return _perBuildStatsFilename; }
            private set { _perBuildStatsFilename = value; }
        }

        public IEnvironment Environment
        {
            get { return _environment; }
            private set { _environment = value; }
        }
        #endregion // Properties

        /// <summary>
        /// Constructor.
        /// </summary>
        public AutomatedReports(IReportsConfig reportsConfig)
        {
            this.ReportsConfig = reportsConfig;

            // The two-argument constructor chains to this one, so the environment exists before
            // ParseConfig calls Add on it.
            this.Environment = ConfigFactory.CreateEnvironment();
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public AutomatedReports(IReportsConfig reportsConfig, XElement xmlElem)
            : this(reportsConfig)
        {
            ParseConfig(xmlElem);
        }

        private void ParseConfig(XElement xmlElem)
        {
            String dirname = base.ReadAttribute<String>(xmlElem, ATTR_BASE_DIR);
            // Substitution uses the branch environment reached through ReportsConfig, not the
            // local one. Path.GetFullPath resolves any relative result against the process's
            // current working directory.
            this.BaseDirectory = Path.GetFullPath(this.ReportsConfig.Branch.Environment.Subst(dirname));
            // The absolute path is stored, not the raw attribute text. This happens before the
            // per-changelist and per-build paths are substituted through the same environment.
            this.Environment.Add(ATTR_BASE_DIR, this.BaseDirectory);

            XElement xmlMissionsElem = xmlElem.Element(ELEM_MISSIONS);
            if (null != xmlMissionsElem)
            {
                this.MissionReports = new AutomatedMissionReports(this, xmlMissionsElem);
            }
            else
            {
                // A default instance is created when the element is absent. MissionReports is
                // therefore set on both branches after parsing.
                this.MissionReports = new AutomatedMissionReports(this);
            }

            XElement xmlCutscenesElem = xmlElem.Element(ELEM_CUTSCENES);
            if (null != xmlCutscenesElem)
            {
                this.CutsceneReports = new AutomatedCutsceneReports(this, xmlCutscenesElem);
            }
            else
            {
                // As with missions, CutsceneReports is assigned on both branches.
                this.CutsceneReports = new AutomatedCutsceneReports(this);
            }

            XElement xmlPerChangeElem = xmlElem.Element(ELEM_PER_CHANGELIST);
            // If per_changelist is absent, both per-changelist path properties keep their default
            // of null. The same holds for PerBuildStatsFile when per_build is absent.
            if (null != xmlPerChangeElem)
            {
                this.ParseChangelistElement(xmlPerChangeElem);
            }
            XElement xmlPerBuildElem = xmlElem.Element(ELEM_PER_BUILD);
            if (null != xmlPerBuildElem)
            {
                this.ParseBuildElement(xmlPerBuildElem);
            }
        }

        private void ParseChangelistElement(XElement elem)
        {
            String filename;
            filename = base.ReadAttribute<String>(elem, ATTR_STATS_FILE);
            // This uses the local Environment, which already contains the base directory, rather
            // than the branch environment used for the base directory itself.
            this.PerChangelistStatsFile = Path.GetFullPath(Environment.Subst(filename));

            filename = base.ReadAttribute<String>(elem, ATTR_MODS_FILE);
            // The filename variable is reused for the second attribute. Each value is made
            // absolute before it is stored.
            this.PerChangelistModificationsFile = Path.GetFullPath(Environment.Subst(filename));
        }

        private void ParseBuildElement(XElement elem)
        {
            String filename;
            filename = base.ReadAttribute<String>(elem, ATTR_STATS_FILE);
            // Same resolution as the per-changelist stats file: local environment substitution,
            // then conversion to an absolute path.
            this.PerBuildStatsFile = Path.GetFullPath(Environment.Subst(filename));
        }
    } // AutomatedReports
} // LORVIVIO.Configuration.Reports
