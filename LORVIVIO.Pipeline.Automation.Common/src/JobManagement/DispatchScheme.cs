/*
 * Builds the job dispatch scheme from an XML job manager file. The file is optionally synced from
 * Perforce, its group elements for the current branch are read, and each group becomes a
 * DispatchGroup. Each item element inside a group is expanded into solution, script project, path,
 * regex or plain items. LoadDispatchData drives the load: it calls CreateDispatchGroup once per
 * group, which calls CreateItems once per item element, and all of them share one Perforce
 * connection opened for the load. The finished groups are sorted and swapped into the shared
 * Groups list under a lock, keeping any job GUIDs already held for groups of the same name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using P4API;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Pipeline.Automation.Common.Utils;
using LORVIVIO.SourceControl.Perforce;
using LORVIVIO.SourceControl.Perforce.Util;

namespace LORVIVIO.Pipeline.Automation.Common.JobManagement
{
    public sealed partial class DispatchScheme
    {
        #region Constants
        /// <summary>
        /// Context tag passed to every log call in this class.
        /// </summary>
        private static readonly String LOG_CTX = "Automation:JobManager";
        #endregion // Constants

        #region Properties
        /// <summary>
        /// LoadDispatchData locks on this object and casts it to List&lt;DispatchGroup&gt; to
        /// refill it in place, so it must stay a List; with any other type the cast yields null and
        /// the load fails with a logged exception.
        /// </summary>
        public IEnumerable<DispatchGroup> Groups { get; set; }
        public IConfig Config { get; private set; }
        public CommandOptions CommandOptions { get; private set; }
        public IUniversalLog Log { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="config"></param>
        /// <param name="options"></param>
        /// <param name="log"></param>
        /// <param name="filename"></param>
        public DispatchScheme(IConfig config, CommandOptions options, IUniversalLog log, String filename)
        {
            this.Config = config;
            this.CommandOptions = options;
            this.Log = log;
            // Groups must exist before the first load, because LoadDispatchData locks on it and
            // merges its contents into the newly parsed groups.
            this.Groups = new List<DispatchGroup>();
            // The initial load always syncs the file to head first; the constructor ignores the
            // returned flag, so a failed load is only logged and Groups stays empty.
            bool sync = true;
            this.LoadDispatchData(filename, options, sync);
        }
        #endregion // Constructor(s)

        #region Public Methods
        /// <summary>
        /// Loads a dispatch scheme from the specified job manager configuration file
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="options"></param>
        /// <param name="sync"></param>
        /// <returns></returns>
        public bool LoadDispatchData(String filename, CommandOptions options, bool sync = false)
        {
            // Returns true only when the file exists and every group and item parses. Any
            // exception, such as a missing required attribute or an unparsable boolean or integer,
            // is logged and returns false, and Groups is left as it was.
            try
            {
                // Groups are built into this local list first, so the shared list is only touched
                // after everything has parsed.
                List<DispatchGroup> dispatchGroups = new List<DispatchGroup>();

                // The existence check runs before any sync, so the sync only refreshes a file that
                // is already on disk.
                if (!File.Exists(filename))
                {
                    this.Log.ErrorCtx(LOG_CTX,
                        "Job manager file does not exist: {0}.  Automation service will dispatch jobs on a FIFO basis.",
                        filename);
                    return false;
                }

                if (sync)
                {
                    SyncDispatchFile(filename, options);
                }

                XDocument xmlDoc = XDocument.Load(filename);

                // SettingsXml selects the group elements under groups for the current branch.
                IEnumerable<XElement> enumerableGroupElements =
                    SettingsXml.GetElements(this.CommandOptions.Branch, this.Log, xmlDoc, "groups", "group");

                // One Perforce connection serves every group and is disposed when parsing ends;
                // path and regex items use it to map files.
                using (P4 p4 = options.Config.Project.SCMConnect())
                {
                    foreach (XElement groupElement in enumerableGroupElements)
                    {
                        DispatchGroup group = CreateDispatchGroup(groupElement, p4);
                        dispatchGroups.Add(group);
                    }
                }
                // DispatchGroupComparer sets the order, and it is fixed at load time.
                dispatchGroups.Sort(new DispatchGroupComparer());

                // Holding the lock makes the merge, clear and refill one step for any code that
                // locks the same list.
                lock (this.Groups)
                {
                    foreach (DispatchGroup newGroup in dispatchGroups)
                    {
                        // When we are have just synked the xml file we need to make sure that we take over
                        // any fields in the group that we already have locally
                        DispatchGroup localGroup = this.Groups.Where(g => g.Name.Equals(newGroup.Name)).FirstOrDefault();
                        // Groups are matched by exact, case-sensitive name. For example, local
                        // GUIDs {a, b} and file GUIDs {b, c} leave the new group with {a, b, c}. A
                        // local group that is absent from the file is dropped along with its
                        // GUIDs.
                        if (localGroup != null)
                        {
                            newGroup.JobGuids.UnionWith(localGroup.JobGuids);
                        }
                    }

                    (this.Groups as List<DispatchGroup>).Clear();

                    // The existing list is refilled in place, so a later call locks the same list
                    // as the one locked here.
                    (this.Groups as List<DispatchGroup>).AddRange(dispatchGroups);
                }
            }
            catch (Exception ex)
            {
                this.Log.ExceptionCtx(LOG_CTX, ex, "Exception loading job management data from {0}", filename);
                return false;
            }

            return true;
        }
        #endregion // Public Methods

        #region Private methods
        /// <summary>
        /// Sync the dispatch file to its head revision.
        /// </summary>
        private void SyncDispatchFile(String filename, CommandOptions options)
        {
            // Syncs just this one file to head, and skips the sync when no connection is returned.
            using (P4 p4 = options.Project.SCMConnect())
            {
                if (null != p4)
                    p4.Run("sync", filename);
            }
            this.Log.MessageCtx(LOG_CTX, "Synced job manager file {0}.", filename);
        }

        /// <summary>
        /// Converts string read from file to ItemType
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private ItemType ConvertItemStringToItemType(String item)
        {
            // Matching is exact and case-sensitive, so "Path" or any unknown value maps to
            // ItemType.Default, which CreateItems turns into a plain Item.
            if (item.Equals("path")) return ItemType.Path;
            else if (item.Equals("solution")) return ItemType.Solution;
            else if (item.Equals("script_project")) return ItemType.ScriptProject;
            else if (item.Equals("regex")) return ItemType.RegEx;

            return ItemType.Default;
        }

        /// <summary>
        /// Convert string read from file to Priority
        /// </summary>
        /// <param name="priority"></param>
        /// <returns></returns>
        private Priority ConvertPriorityStringToPriority(String priority)
        {
            // Matching is exact and case-sensitive; any other value, such as "High", falls back to
            // Standard instead of failing.
            switch (priority)
            {
                case "high": return Priority.High;
                case "standard": return Priority.Standard;
                case "low": return Priority.Low;
            }

            return Priority.Standard;
        }

        private IEnumerable<IItem> CreateItems(XElement itemElement, P4 p4)
        {
            IItem item;
            // Priority is optional on items and defaults to Standard.
            Priority priority = Priority.Standard;
            if (itemElement.Attribute("priority") != null)
            {
                priority = ConvertPriorityStringToPriority(itemElement.Attribute("priority").Value);
            }

            // Solution, script project and default items receive these command lists; path and
            // regex items do not.
            IEnumerable<String> preBuildCommands = new List<String>();
            IEnumerable<String> postBuildCommands = new List<String>();

            if (itemElement.Attribute("prebuild_commands") != null)
            {
                String commandString = itemElement.Attribute("prebuild_commands").Value;
                // Branch substitution runs first, then slashes become backslashes, then
                // environment variables are expanded. The result is split on commas, empty pieces
                // are dropped and the rest are trimmed, so "a.bat, b.bat," gives a.bat and b.bat.
                // The trimmed sequence is lazy and is re-evaluated by each consumer.
                commandString = Environment.ExpandEnvironmentVariables(
                    this.CommandOptions.Branch.Environment.Subst(commandString).Replace("/", "\\"));
                String[] preBuild = commandString.Split(new String[] { "," },
                    StringSplitOptions.RemoveEmptyEntries);
                preBuildCommands = preBuild.Select(p => p.Trim());
            }

            if (itemElement.Attribute("postbuild_commands") != null)
            {
                String commandString = itemElement.Attribute("postbuild_commands").Value;
                commandString = Environment.ExpandEnvironmentVariables(
                    this.CommandOptions.Branch.Environment.Subst(commandString).Replace("/", "\\"));
                String[] postBuild = commandString.Split(new String[] { "," },
                    StringSplitOptions.RemoveEmptyEntries);
                postBuildCommands = postBuild.Select(p => p.Trim());
            }

            // The type attribute is required: without it .Value throws and the whole load fails.
            ItemType itemType = ConvertItemStringToItemType(itemElement.Attribute("type").Value);
            ICollection<IItem> items = new List<IItem>();

            switch (itemType)
            {
                case ItemType.Solution:
                    // This case requires solution_filename, target_dir, publish_dir, platform,
                    // build_config, tool and rebuild. A missing solution file is reported, but the
                    // items are still created.
                    string slnFilename = itemElement.Attribute("solution_filename").Value;
                    slnFilename = this.CommandOptions.Branch.Environment.Subst(slnFilename).Replace("/", "\\");
                    if (!File.Exists(slnFilename))
                    {
                        this.Log.ToolErrorCtx(LOG_CTX, "Solution Filename {0} does not exist", slnFilename);

                    }

                    string targetDir = itemElement.Attribute("target_dir").Value;
                    targetDir = this.CommandOptions.Branch.Environment.Subst(targetDir).Replace("/", "\\");
                    // An empty target directory is allowed and skips the existence check; a
                    // missing one is only logged.
                    if (!String.IsNullOrEmpty(targetDir) && !Directory.Exists(targetDir))
                    {
                        this.Log.ToolErrorCtx(LOG_CTX, "Target Directory {0} does not exist", targetDir);
                    }

                    string publishDir = itemElement.Attribute("publish_dir").Value;
                    publishDir = this.CommandOptions.Branch.Environment.Subst(publishDir).Replace("/", "\\");

                    string platforms = itemElement.Attribute("platform").Value;
                    string configurations = itemElement.Attribute("build_config").Value;
                    string tool = itemElement.Attribute("tool").Value.ToLower();
                    bool rebuild = Boolean.Parse(itemElement.Attribute("rebuild").Value);
                    // Optional attributes fall back to skip_consume -1, post_job_notify true and
                    // empty labels text.
                    int skipConsume = (itemElement.Attribute("skip_consume") != null) ?
                        Int32.Parse(itemElement.Attribute("skip_consume").Value) : -1;
                    bool postJobNotify = (itemElement.Attribute("post_job_notify") != null) ?
                        Boolean.Parse(itemElement.Attribute("post_job_notify").Value) : true;
                    string labels = (itemElement.Attribute("labels") != null) ?
                        itemElement.Attribute("labels").Value : String.Empty;
                    IEnumerable<String> parsedPlatforms = platforms.Split(',').Select(p => p.Trim());
                    IEnumerable<String> parsedConfigs = configurations.Split(',').Select(p => p.Trim());
                    // Unlike platforms and configurations, labels keep their empty entries, so
                    // empty labels text gives one empty label.
                    IEnumerable<String> parsedLabels = labels.Split(',').Select(p => p.Trim());
                    // One SolutionItem is made per non-empty platform and configuration pair. For
                    // example, platform "A, B" with build_config "debug,release" gives four items,
                    // all sharing the same commands and labels.
                    foreach (String platform in parsedPlatforms.Where(p => !String.IsNullOrEmpty(p)))
                    {
                        foreach (String config in parsedConfigs.Where(bc => !String.IsNullOrEmpty(bc)))
                        {
                            item =
                                new SolutionItem(
                                    slnFilename, targetDir, publishDir, priority, platform, config, tool, rebuild,
                                    preBuildCommands, postBuildCommands, parsedLabels, skipConsume, postJobNotify);
                            items.Add(item);
                        }
                    }
                    break;
                case ItemType.ScriptProject:

                    // The variables declared in the solution case are reused here because a switch
                    // shares one scope. Unlike the solution filename, this filename also gets
                    // environment variable expansion after substitution.
                    string scriptProjectFilename = itemElement.Attribute("script_project_filename").Value;
                    scriptProjectFilename = Environment.ExpandEnvironmentVariables(
                        this.CommandOptions.Branch.Environment.Subst(scriptProjectFilename).Replace("/", "\\"));
                    if (!File.Exists(scriptProjectFilename))
                    {
                        // A missing script project is only a warning, and the items are still
                        // created.
                        this.Log.WarningCtx(LOG_CTX, "Script Project Filename {0} does not exist", scriptProjectFilename);
                    }
                    configurations = itemElement.Attribute("build_config").Value;
                    tool = itemElement.Attribute("tool").Value.ToLower();
                    string alias = itemElement.Attribute("alias") != null ?
                        itemElement.Attribute("alias").Value.ToLower() : null;
                    rebuild = Boolean.Parse(itemElement.Attribute("rebuild").Value);
                    skipConsume = (itemElement.Attribute("skip_consume") != null) ?
                        Int32.Parse(itemElement.Attribute("skip_consume").Value) : -1;
                    postJobNotify = (itemElement.Attribute("post_job_notify") != null) ?
                        Boolean.Parse(itemElement.Attribute("post_job_notify").Value) : true;
                    // monitor_paths defaults to true; alias is lowercased when present and null
                    // otherwise.
                    bool monitor = (itemElement.Attribute("monitor_paths") != null) ?
                        Boolean.Parse(itemElement.Attribute("monitor_paths").Value) : true;
                    labels = (itemElement.Attribute("labels") != null) ?
                        itemElement.Attribute("labels").Value : String.Empty;
                    IEnumerable<String> scriptParsedLabels = labels.Split(',').Select(p => p.Trim());
                    IEnumerable<String> scriptParsedConfigs = configurations.Split(',').Select(p => p.Trim());
                    // One ScriptProjectItem is made per non-empty configuration; there is no
                    // platform dimension here.
                    foreach (String config in scriptParsedConfigs.Where(bc => !String.IsNullOrEmpty(bc)))
                    {
                        item = new ScriptProjectItem(scriptProjectFilename, priority, config, tool, rebuild,
                            preBuildCommands, postBuildCommands, scriptParsedLabels, skipConsume, postJobNotify, monitor,
                            alias);
                        items.Add(item);
                    }
                    break;
                case ItemType.Path:
                    string path = itemElement.Attribute("value").Value;
                    string parsedPath = this.CommandOptions.Branch.Environment.Subst(path).Replace("/", "\\");
                    // The path is resolved for the current branch, then again with the environment
                    // of each DLC project that has a branch of the same name, so one item element
                    // can cover several projects.
                    ICollection<String> paths = new List<string>(new String[] { parsedPath });

                    string currentBranchName = this.CommandOptions.Branch.Name;
                    foreach (KeyValuePair<string, IProject> projInfo in this.Config.DLCProjects)
                    {
                        IProject proj = projInfo.Value;
                        if (proj.Branches.ContainsKey(currentBranchName))
                        {
                            string filename = proj.Branches[currentBranchName].Environment.Subst(path).Replace("/", "\\");
                            paths.Add(filename);
                        }
                    }

                    if (paths.Any())
                    {
                        // Each resolved path is mapped through Perforce into local and depot
                        // filenames, and each mapping returned becomes one PathItem.
                        IEnumerable<FileMapping> mappings = FileMapping.Create(p4, paths.ToArray()).ToList();
                        foreach (FileMapping mapping in mappings)
                        {
                            item = new PathItem(mapping.LocalFilename, mapping.DepotFilename, priority);
                            items.Add(item);
                        }
                    }
                    break;
                case ItemType.RegEx:
                    string regExFilename = itemElement.Attribute("value").Value;
                    // The value is expanded before substitution for the main branch and for the
                    // DLC projects below.
                    string expandedPath = LORVIVIO.SourceControl.Perforce.Util.AsciiExpansion.Expand(regExFilename);
                    // Substitution and backslash conversion then follow, just as for path items.
                    string expandedParsedPath = this.CommandOptions.Branch.Environment.Subst(expandedPath).Replace("/", "\\");
                    ICollection<String> regexPaths = new List<string>(new String[] { expandedParsedPath });

                    string branchNameForRegex = this.CommandOptions.Branch.Name;
                    foreach (KeyValuePair<string, IProject> projInfo in this.Config.DLCProjects)
                    {
                        IProject proj = projInfo.Value;
                        if (proj.Branches.ContainsKey(branchNameForRegex))
                        {
                            string filename = proj.Branches[branchNameForRegex].Environment.Subst(expandedPath).Replace("/", "\\");
                            regexPaths.Add(filename);
                        }
                    }

                    if (regexPaths.Any())
                    {
                        // Regex items keep only the local filename from each mapping.
                        IEnumerable<FileMapping> mappings = FileMapping.Create(p4, regexPaths.ToArray()).ToList();
                        foreach (FileMapping mapping in mappings)
                        {
                            item = new PathRegexItem(mapping.LocalFilename, priority);
                            items.Add(item);
                        }
                    }
                    break;
                default:
                    // Unknown or unrecognised types become a plain Item that carries only the
                    // priority and the build commands.
                    item = new Item(priority, preBuildCommands, postBuildCommands, null);
                    items.Add(item);
                    break;
            }

            return items;
        }

        private DispatchGroup CreateDispatchGroup(XElement groupElement, P4 p4)
        {
            // Groups require name, machine and priority attributes; a missing one throws and fails
            // the whole load. The machine name is lowercased before being stored.
            string groupName = groupElement.Attribute("name").Value;
            string agentName = groupElement.Attribute("machine").Value.ToLower();
            Priority priority = ConvertPriorityStringToPriority(groupElement.Attribute("priority").Value);

            DispatchGroup dispatchGroup = new DispatchGroup(groupName, priority, agentName);

            // Descendants finds item elements at any depth under the group, in document order, and
            // their items are appended in that order.
            foreach (XElement itemElement in groupElement.Descendants("item"))
            {
                IEnumerable<IItem> items = CreateItems(itemElement, p4);
                dispatchGroup.Items.AddRange(items);
            }

            // Add any job guids associated with the group
            foreach (XElement jobElement in groupElement.Descendants("jobguid"))
            {
                Guid guid;
                // Job GUIDs that do not parse are skipped silently instead of failing the load.
                if (Guid.TryParse(jobElement.Value, out guid))
                {
                    dispatchGroup.JobGuids.Add(guid);
                }
            }

            return dispatchGroup;
        }
        #endregion // Private methods
    }
}
