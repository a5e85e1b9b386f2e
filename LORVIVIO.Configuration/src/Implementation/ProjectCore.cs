/*
 * Builds a core project from a project-summary XML element and fills in the rest of its state when
 * Reload runs. Reload clears the branches and the environment, then rebuilds them from the main
 * project config file, an optional local file and an optional content-packs file, re-importing the
 * environment between steps so later path substitutions can use values parsed earlier. SaveLocal
 * writes the current branches, targets and default platforms back to the local file. DLCProjects
 * stays null until the first Reload assigns a list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Platform;
using System.Xml.XPath;

namespace LORVIVIO.Configuration.Implementation
{
    [DebuggerDisplay("Core Project: {Name}")]
    internal class ProjectCore : ProjectBase, IProjectCore, LORVIVIO.Configuration.Installer.IWritableProject
    {
        #region Private Member Data
        /// <summary>
        /// Set once in the constructor; Name, FriendlyName and all file-path properties read from
        /// it.
        /// </summary>
        private readonly IProjectSummaryCore _projectSummary;
        /// <summary>
        /// Null until Reload runs; each Reload replaces it with a new list, so packs from a
        /// previous load are dropped.
        /// </summary>
        private ICollection<IProjectDLC> _dlcProjects;
        #endregion // Private Member Data
        
        #region Constructor(s)
        public ProjectCore(ILog log, IConfig config, 
            XElement xmlProjectSummary)
            : base(log, config)
        {
            // The base constructor has already run by this point, but no summary is built from a
            // null element.
            if (null == xmlProjectSummary)
                throw new ArgumentNullException("xmlProjectSummary");

            // The summary is built with the config's environment, not with this project's
            // Environment.
            _projectSummary = new ProjectSummaryCore(config.Environment, xmlProjectSummary);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Project name.
        /// </summary>
        public override string Name
        {
            get { return (ProjectSummary.Key); }
        }

        /// <summary>
        /// Project friendly name.
        /// </summary>
        public override string FriendlyName
        {
            get { return (ProjectSummary.FriendlyName); }
        }

        /// 
        /// Project root directory.
        /// 
        public override string RootDirectory
        {
            // Subst uses this project's Environment, so the result depends on what has been
            // imported into it when the property is read.
            get { return (Environment.Subst(ProjectSummary.RootDirectory)); }
        }

        public override string Filename
        {
            // Like RootDirectory, this is substituted at read time; Reload needs it to be a rooted
            // path.
            get { return (Environment.Subst(ProjectSummary.ConfigurationFilename)); }
        }

        public string LocalFilename
        {
            // Substituted at read time; a missing local file is not an error for Reload.
            get { return (Environment.Subst(ProjectSummary.LocalConfigurationFilename)); }
        }

        public IProjectSummaryCore ProjectSummary
        {
            get 
            {
                return (_projectSummary);
            }
        }

        /// <summary>
        /// Project DLC Collection.
        /// </summary>
        public IEnumerable<IProjectDLC> DLCProjects
        {
            get { return (_dlcProjects); }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Import a project into an environment.
        /// </summary>
        /// <param name="environment"></param>
        public override void Import(LORVIVIO.Base.IEnvironment environment)
        {
            // Imports run in a fixed order: global config, then unprefixed project values, then
            // the CoreProjectPrefix set, then the TuOrCoreProjectPrefix set.
            this.Config.Import(environment);  // Import global.
            this.Import(environment, "");
            this.Import(environment, CoreProjectPrefix);
            this.Import(environment, TuOrCoreProjectPrefix);
        }

        /// <summary>
        /// Reload our project definition and its branches.
        /// </summary>
        /// <param name="log"></param>
        public override void Reload(ILog log)
        {
            // Both are cleared so a repeated Reload keeps no stale branches or variables from the
            // previous load.
            this.Branches.Clear();
            this.Environment.Clear( );
            Config.Import(this.Environment);
            // Seeds the environment with global and basic values so Filename can be substituted
            // before the config file is opened.
            ImportBasic(this.Environment, "");

            // The Debug.Assert fires only in debug builds; the check below throws in every build.
            Debug.Assert(Path.IsPathRooted(Filename), 
                String.Format("ProjectBase Filename has not been resolved ({0}).  Config load will fail.", Filename));
            if (!Path.IsPathRooted(Filename))
                throw (new NotSupportedException(String.Format("ProjectBase Filename has not been resolved ({0}).  Config load will fail.", Filename)));

            // Load remainder of the project from its config file.
            if (!File.Exists(this.Filename))
                throw (new ConfigurationException("Project XML does not exist.") 
                    { Filename = this.Filename } );
            // SetLineInfo records line numbers on the loaded nodes.
            XDocument xmlProjectConfig = XDocument.Load(this.Filename,
                LoadOptions.SetLineInfo | LoadOptions.SetBaseUri);
            // false marks this as the main project file; the local file is parsed with true below.
            this.ParseProject(log, xmlProjectConfig, false);

            // Clear and re-import the environment; which now includes project information.
            this.Environment.Clear();
            // Re-importing here makes values parsed from the project file available when
            // LocalFilename and the content-packs path are resolved.
            this.Import(this.Environment);

            // Load remainder of the local information.
            if (File.Exists(LocalFilename))
            {
                // Any failure loading or parsing the local file becomes a ConfigurationException
                // with code CFG0006.
                try
                {
                    XDocument xmlLocalConfig = XDocument.Load(
                        this.LocalFilename,
                        LoadOptions.SetBaseUri | LoadOptions.SetLineInfo);
                    this.ParseProject(log, xmlLocalConfig, true);
                }
                catch (System.Exception ex)
                {
                    throw new ConfigurationException(
                        "There was a fatal exception loading a local.xml configuration file.", ex)
                    {
                        Filename = LocalFilename,
                        ConfigurationMessageCode = ConfigurationMessageCodes.CFG0006
                    };
                }
            }

            // Load DLC Content Packs
            _dlcProjects = new List<IProjectDLC>();
            // Three cases: a name is set and the file exists, so it is parsed; a name is set but
            // the file is missing, so CFG0008 is logged; no name is set, so CFG0009 is logged. The
            // name is used as stored, without Subst. In the two logged cases _dlcProjects stays an
            // empty list.
            if (!String.IsNullOrEmpty(ProjectSummary.ContentPacksConfigurationFilename) &&
                File.Exists(ProjectSummary.ContentPacksConfigurationFilename))
            {
                XDocument xmlDocContentPacks = XDocument.Load(ProjectSummary.ContentPacksConfigurationFilename,
                    LoadOptions.SetBaseUri | LoadOptions.SetLineInfo);
                this.ParseContentPacks(log, xmlDocContentPacks);
            }
            else if (!String.IsNullOrEmpty(ProjectSummary.ContentPacksConfigurationFilename))
            {
                // Configuration file that we expect doesn't exist.
                log.MessageCode(ConfigurationMessageCodes.CFG0008, ProjectSummary.ContentPacksConfigurationFilename);
            }
            else
            {
                // Project has no expected DLC content packs configuration file.
                log.MessageCode(ConfigurationMessageCodes.CFG0009, ProjectSummary.FriendlyName);
            }

            // Finally import the project environment
            this.Import(this.Environment);
            // The path cache is built last, once the environment holds all imported values.
            CreatePathCache();
        }

        /// <summary>
        /// Returns true on success; on failure it throws rather than returning false.
        /// </summary>
        public bool SaveLocal()
        {
            try
            {
                // Backup file.
                String backupLocalFilename = Path.ChangeExtension(LocalFilename, ".xml.bak");
                // The backup is only made when none exists, so an existing .bak is never
                // overwritten. For example, "local.xml" gets the backup "local.xml.bak".
                if (File.Exists(LocalFilename) && !File.Exists(backupLocalFilename))
                    File.Copy(LocalFilename, backupLocalFilename);

                // Branch and target data are written twice: in the attribute-based "branches"
                // element and in the element-based "Branches" element. ConfigFileVersion and
                // DefaultPlatforms appear only in the element-based form.
                XDocument doc = new XDocument(new XDeclaration("1.0", "UTF-8", "yes"),
                    new XElement("local",
                        new XComment("Tools Migration: old XAttribute-format but still read by LORVIVIO.Base.Configuration."),
                        new XElement("branches",
                            new XAttribute("default", this.DefaultBranchName),
                            from branch in this.Branches
                            select new XElement("branch", 
                                new XAttribute("name", branch.Key),
                                new XElement("targets",
                                    from kvp in branch.Value.Targets
                                    select new XElement("target",
                                        new XAttribute("platform", kvp.Key),
                                        new XAttribute("enabled", kvp.Value.Enabled))))),
                        new XComment("Tools Migration: new XElement-format."),
                        new XElement("ConfigFileVersion", this.Config.ConfigVersion),
                        new XElement("Branches",
                            new XElement("Default", this.DefaultBranchName),
                            from branch in this.Branches
                            select new XElement("Branch", 
                                new XElement("Name", branch.Key),
                                new XElement("Targets",
                                     from kvp in branch.Value.Targets
                                    select new XElement("Target",
                                        new XElement("Platform", kvp.Key),
                                        new XElement("Enabled", kvp.Value.Enabled)))),
                        new XElement("DefaultPlatforms",
                            from kvp in DefaultPlatforms
                            select new XElement("DefaultPlatform",
                                new XElement("Platform", kvp.Key),
                                new XElement("Enabled", kvp.Value))))));

                // Overwrites the whole local file with the document built above.
                doc.Save(LocalFilename);
                return (true);
            }
            catch (Exception ex)
            {
                // Errors from the backup copy or the save are both wrapped, with the local file
                // name attached.
                throw (new ConfigurationException("Failed to save local project config.", ex)
                {
                    Filename = LocalFilename
                });
            }
        }

        /// <summary>
        /// For example, a project with Name "core" and FriendlyName "Core Game" gives "core: Core
        /// Game".
        /// </summary>
        public override string ToString()
        {
            return (String.Format("{0}: {1}", Name, FriendlyName));
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Parse DLC content packs configuration file.
        /// </summary>
        /// <param name="log"></param>
        /// <param name="xmlDocContentPacks"></param>
        private void ParseContentPacks(ILog log, XDocument xmlDocContentPacks)
        {
            try
            {
                // Each Item element becomes a content-pack project, which is reloaded at once and
                // then added. If one fails, the packs added before it stay in the list.
                foreach (XElement xmlItem in xmlDocContentPacks.XPathSelectElements(@"/ContentPacksFile/ContentPacks/Item"))
                {
                    IProjectDLC projDLC = new ProjectContentPack(log, this, xmlItem);
                    projDLC.Reload(log);
                    _dlcProjects.Add(projDLC);
                }
            }
            catch (Exception ex) when (!(ex is ConfigurationException))
            {
                // The filter lets ConfigurationExceptions from a pack's Reload pass through
                // unchanged; only other exceptions are wrapped with code CFG0016.
                throw (new ConfigurationException("Exception trying to parse DLC Content Packs", ex)
                {
                    ConfigurationMessageCode = ConfigurationMessageCodes.CFG0016
                });
            }
        }
        #endregion // Private Methods
    }

} // LORVIVIO.Configuration.Implementation namespace
