/*
 * Models a downloadable content pack project that sits on top of a core project and, optionally,
 * on a chain of earlier packs. The constructor builds the pack summary from an XML element, and
 * Reload later loads the pack's own configuration file, rebuilding its branches and environment.
 * Import layers variables in a fixed order: general config, then the core project under its
 * prefix, then any enabled title-update packs in the chain under their prefix, then this pack with
 * no prefix. Each link in the chain is found by matching a pack's PreviousContentPack name against
 * the core project's DLC project list, and both walk methods and the title-update check rely on
 * that lookup.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using LORVIVIO.Base.Logging;
using LORVIVIO.Platform;
using LORVIVIO.Base;
using System.Xml.Schema;

namespace LORVIVIO.Configuration.Implementation
{

#region Controller Projects

    [DebuggerDisplay("Content Pack Project: {Name} ({ProjectSummary.ContentPackType})")]
    internal class ProjectContentPack : ProjectBase, IProjectDLC
    {
        /// <summary>
        /// The base constructor receives the core project's Config. The summary is given the core
        /// project's environment, so its paths can be substituted with core values.
        /// </summary>
        public ProjectContentPack(LORVIVIO.Base.Logging.ILog log, IProjectCore coreProject, XElement xmlProjectSummary)
            : base(log, coreProject.Config)
        {
            if (coreProject == null)
                throw new ArgumentNullException("coreProject");
            if (xmlProjectSummary == null)
                throw new ArgumentNullException("xmlProjectSummary");

            this._projectSummary = new ProjectSummaryContentPack(log, coreProject.Environment, xmlProjectSummary);
            this._coreProject = coreProject;
        }

        #region IProject Interface Properties
        public override string Name
        {
            // For packs of this class the name is the summary Key, which is what the chain walks
            // match PreviousContentPack values against.
            get { return (this.ProjectSummary.Key); }
        }

        public override string FriendlyName
        {
             get { return (this.ProjectSummary.FriendlyName); }
        }

        /// <summary>
        /// The summary already substitutes its raw root directory through its own environment. This
        /// substitutes that result a second time through the project's environment, which holds the
        /// imported config and core variables once Import has run.
        /// </summary>
        public override string RootDirectory
        {     get { return (this.Environment.Subst(this.ProjectSummary.RootDirectory)); }
        }

        public override string Filename
        {
            // This uses the same two-stage substitution as RootDirectory, and Reload requires the
            // result to be a rooted path.
            get { return (this.Environment.Subst(this.ProjectSummary.ConfigurationFilename)); }
        }
        #endregion // IProject Interface Properties
        
        #region IProjectDLC Interface Properties
        public IProjectSummaryContentPack ProjectSummary
        {
            get { return (this._projectSummary); }
        }
        private readonly IProjectSummaryContentPack _projectSummary;

        public IProjectCore CoreProject
        {
            get { return (this._coreProject); }
        }
        private readonly IProjectCore _coreProject;
        #endregion // IProjectDLC Interface Properties

        #region IProject Interface Methods
        public override void Reload(LORVIVIO.Base.Logging.ILog log)
        {
            // Branches and variables are cleared so a second Reload starts fresh instead of
            // merging with the previous load.
            this.Branches.Clear();
            this.Environment.Clear();

            // Import basic metadata.
            this.Config.Import(this.Environment);
            // At this point only config and this project's basic metadata are present. They are
            // needed so that Filename, which substitutes through this environment, can resolve
            // before the file is opened.
            this.ImportBasic(this.Environment, String.Empty);

            Debug.Assert(Path.IsPathRooted(this.Filename), 
                "ProjectBase Filename has not been resolved (" + this.Filename + ").  Config load will fail.");
            // Debug.Assert is compiled out of release builds, so this check is what still stops an
            // unresolved relative path from being opened there.
            if (!Path.IsPathRooted(this.Filename))
            {
                // Filename has not been resolved; throw exception.  We could have code here
                // to try to use Environment to resolve the path, but we explicitly do not 
                // as this is a config error and we want the scenario caught.
                throw (new NotSupportedException("ProjectBase Filename has not been resolved (" + this.Filename + ").  Config load will fail."));
            }
            // A missing file is not an error: the code logs CFG0008 and carries on, so target
            // setup and the path cache still run on the just-cleared branches.
            if (System.IO.File.Exists(this.Filename))
            {
                try
                {
                    // These load options make the parsed nodes carry their source line and file
                    // URI.
                    XDocument xmlDoc = XDocument.Load(this.Filename, (LoadOptions.SetLineInfo | LoadOptions.SetBaseUri));

                    // Process each project element; overriding any statics set by older (none in this case) loadings.
                    this.ParseProject(log, xmlDoc, false);
                }
                catch (System.Exception ex)
                {
                    // Any failure in loading or parsing is wrapped with the filename and CFG0016,
                    // and the original exception is kept as the inner one.
                    throw (new ConfigurationException("Exception trying to parse DLC Content Pack Config Content", ex)
                    {
                        Filename = this.Filename,
                        ConfigurationMessageCode = ConfigurationMessageCodes.CFG0016
                    });
                }

                // Import our project's metadata.
                this.Environment.Clear();
                // The environment is cleared again and rebuilt through the full layered Import,
                // replacing the basic metadata set before parsing.
                this.Import(this.Environment);
            }
            else
            {
                log.MessageCode(ConfigurationMessageCodes.CFG0008, this.Filename);
            }

            // This must follow parsing, because it copies Enabled flags into branches that, after
            // the earlier Clear, only hold what parsing added. The path cache is built last, once
            // the targets are settled.
            this.SetupBranchDLCTargets();
            this.CreatePathCache();
        }

        public override void Import(LORVIVIO.Base.IEnvironment environment)
        {
            Debug.Assert(this.CoreProject is ProjectBase, 
                "CoreProject is not a Project.  We use this for pulling in the core environment.");
            // The cast to ProjectBase below depends on this check. The explicit throw keeps the
            // check in builds without Debug.Assert.
            if (!(this.CoreProject is ProjectBase))
            {
                throw (new NotSupportedException("CoreProject is not a Project.  We use this for pulling in the core environment."));
            }
            
            // Order of layers: config first, then the core project under CoreProjectPrefix, then
            // title-update packs, and finally this pack.
            this.Config.Import(environment);
            ((ProjectBase)this.CoreProject).Import(environment, ProjectBase.CoreProjectPrefix);

            // Walk the content-pack chain for a title-update.
            IEnumerable<IProjectDLC> packs = this.WalkContentPackChain(true);
            foreach (IProjectDLC pack in packs)
            {
                // Only title-update packs with TitleUpdateEnabled set contribute. The walk
                // includes this pack, so a pack that is itself an enabled title update is imported
                // here under the TU prefix and again without a prefix below.
                if (pack.ProjectSummary.ContentPackType == ContentPackType.DataPackTitleUpdate)
                {
                    if (pack.ProjectSummary.ContentPackFlags.HasFlag(ContentPackFlags.TitleUpdateEnabled))
                    {
                        ((ProjectBase)pack).Import(environment, ProjectBase.TuOrCoreProjectPrefix);
                    }
                }
            }

            // This pack's own values are imported last and without a prefix.
            this.Import(environment, String.Empty);
        }
        #endregion // IProject Interface Methods

        #region IProjectDLC Interface Methods

        /// <summary>
        /// Walk the content pack hierarchy projects.
        /// </summary>
        public IEnumerable<IProjectDLC> WalkContentPackChain(bool includeSelf)
        {
            // Return nothing if we do not include self and no content pack chain.
            if (!includeSelf && String.IsNullOrWhiteSpace(this.ProjectSummary.PreviousContentPack))
                yield break;

            if (includeSelf)
                yield return (this);

            // The iterator is lazy, so nothing runs until it is enumerated. Example: if C names B
            // as previous, B names A, and A names none, then includeSelf true yields C, B, A. A
            // previous name that matches no DLC project ends the chain at that point.
            IProjectDLC previousPack = this.CoreProject.DLCProjects.FirstOrDefault(p => p.Name.Equals(this.ProjectSummary.PreviousContentPack));
            while (null != previousPack)
            {
                yield return (previousPack);
                // Each step searches the previous pack's own core project's DLC list, using
                // ordinal, case-sensitive string equality.
                previousPack = previousPack.CoreProject.DLCProjects.FirstOrDefault(
                    p => p.Name.Equals(previousPack.ProjectSummary.PreviousContentPack));
            }
        }

        /// <summary>
        /// Walk the content pack hierarchy projects.
        /// </summary>
        public IEnumerable<IProject> WalkProjectChain(bool includeSelf)
        {
            // Return only the core project if we do not include self and no content pack chain.
            if (!includeSelf && String.IsNullOrWhiteSpace(this.ProjectSummary.PreviousContentPack))
            {
                yield return (this._coreProject);
                yield break;
            }

            if (includeSelf)
                yield return (this);

            IProjectDLC previousPack = this.CoreProject.DLCProjects.FirstOrDefault(p => p.Name.Equals(this.ProjectSummary.PreviousContentPack));
            while (null != previousPack)
            {
                yield return (previousPack);
                previousPack = previousPack.CoreProject.DLCProjects.FirstOrDefault(
                    p => p.Name.Equals(previousPack.ProjectSummary.PreviousContentPack));
            }
            // Every path through this method ends with the core project. For the chain C to B to A
            // with includeSelf true, the order is C, B, A, core.
            yield return (this._coreProject);
        }
        
        /// <summary>
        /// This walks from this pack toward the core and returns the flag of the first title-update
        /// pack it meets, so a nearer title update decides the result even if an older one differs.
        /// Entries that are not IProjectDLC are skipped, and the result is false when no
        /// title-update pack is found.
        /// </summary>
        public bool IsTitleUpdateContentPackEnabled()
        {
            IEnumerable<IProject> projects = this.WalkProjectChain(true);
            foreach (IProject p in projects)
            {
                if (p is IProjectDLC)
                {
                    IProjectDLC projectDLC = ((IProjectDLC)p);
                    if (projectDLC.ProjectSummary.ContentPackType == ContentPackType.DataPackTitleUpdate)
                    {
                        return (projectDLC.ProjectSummary.ContentPackFlags.HasFlag(ContentPackFlags.TitleUpdateEnabled));
                    }
                }
            }
            return (false);
        }
        #endregion // IProjectDLC Interface Methods

        #region Private Methods

        /// <summary>
        /// Because DLC branches only define a couple of fields it is better to setup earlier than later.
        /// </summary>
        private void SetupBranchDLCTargets()
        {
            // For each branch of this pack that also exists in the core project, every platform
            // target present in both takes the core target's Enabled value. Branches or targets
            // missing on either side are left unchanged.
            foreach (KeyValuePair<string, IBranch> kvp in Branches)
            {
                if (CoreProject.Branches.ContainsKey(kvp.Key))
                {
                    IBranch coreBranch = CoreProject.Branches[kvp.Key];
                    foreach (KeyValuePair<Platform.Platform, ITarget> pair in coreBranch.Targets)
                    {
                        if (kvp.Value.Targets.ContainsKey(pair.Key))
                            kvp.Value.Targets[pair.Key].Enabled = pair.Value.Enabled;
                    }
                }
            }
        }
        #endregion // Private Methods
    }

#endregion //Controller Projects

} // LORVIVIO.Configuration.Implementation namespace
