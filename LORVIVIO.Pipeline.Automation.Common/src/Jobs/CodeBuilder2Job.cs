/*
 * Describes one code build job as a Job subclass carrying the solution, directories, platform,
 * configuration, tool and build flags of a solution item, and adds a lookup from a job's branch
 * name to its project. The build settings come either from a SolutionItem through SetItem, or from
 * XML child elements through ReadSettings. ReadSettings serves both the job-definition constructor
 * and Deserialise, which calls it after the base class has restored the common fields. Serialise
 * appends the same element names that ReadSettings reads, so a job written and read back keeps its
 * settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;
using LORVIVIO.Pipeline.Automation.Common.JobManagement;
using LORVIVIO.Pipeline.Automation.Common.Triggers;
using LORVIVIO.SourceControl.Perforce;

namespace LORVIVIO.Pipeline.Automation.Common.Jobs
{
    /// <summary>
    /// A code build of one solution item of a dispatch scheme (solution, platform, configuration, tool), made by
    /// CodeBuilder2JobFactory.
    /// </summary>
    [DataContract]
    public class CodeBuilder2Job : Job, IJob
    {
        #region Properties
        [DataMember] public String SolutionFilename { get; set; }
        [DataMember] public String TargetDir { get; set; }
        [DataMember] public String PublishDir { get; set; }
        [DataMember] public String Platform { get; set; }
        [DataMember] public String BuildConfig { get; set; }
        [DataMember] public String Tool { get; set; }
        [DataMember] public bool Rebuild { get; set; }
        /// <summary>
        /// SkipConsume is copied from the solution item. It defaults to -1 when its element is
        /// absent and is set to -2 by SetConsumed.
        /// </summary>
        [DataMember] public int SkipConsume { get; set; }
        [DataMember] public bool RequiresPostJobNotification { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Parameterless form used when a job is rebuilt from XML or a data contract; it fixes the
        /// role here because the base parameterless constructor does not assign Role.
        /// </summary>
        public CodeBuilder2Job()
            : base()
        {
            this.Role = CapabilityType.CodeBuilder2;
        }

        /// <summary>
        /// The base class uses a lone trigger directly or wraps several in a MultiTrigger, and the
        /// pre- and post-build commands come from the solution item; Labels keeps the base's empty
        /// list.
        /// </summary>
        internal CodeBuilder2Job(IEnumerable<ITrigger> triggers, SolutionItem solutionItem, IBranch branch, Guid triggerId, DateTime triggeredAt)
            : base(branch, CapabilityType.CodeBuilder2, triggers, solutionItem.PrebuildCommands, solutionItem.PostbuildCommands, null, triggerId, triggeredAt)
        {
            this.SetItem(solutionItem, branch);
        }

        /// <summary>
        /// Labels defaults to an empty list when null, so later enumeration never meets null.
        /// </summary>
        internal CodeBuilder2Job(Changelist change, IEnumerable<String> pathnamesToProcess, SolutionItem solutionItem, IBranch branch,
            IEnumerable<String> monitoringPaths, IEnumerable<String> prebuildCommands, IEnumerable<String> postbuildCommands,
            IEnumerable<String> labels, Guid triggerId)
            : base(branch, CapabilityType.CodeBuilder2, change, pathnamesToProcess, monitoringPaths, prebuildCommands, postbuildCommands, null, triggerId)
        {
            this.SetItem(solutionItem, branch);
            this.Labels = labels ?? new List<String>();
        }

        /// <summary>
        /// From a job definition element (the solution item's settings as children).
        /// </summary>
        internal CodeBuilder2Job(IBranch branch, XElement xmlJob)
            : base(branch, CapabilityType.CodeBuilder2)
        {
            // Missing elements fall back to the defaults in ReadSettings, and the base fields keep
            // their fresh values (new ID, Pending state, current time).
            this.ReadSettings(xmlJob);
        }
        #endregion // Constructor(s)

        #region Public Methods
        /// <summary>
        /// Mark this job as consumed by a job that builds it along with others.
        /// </summary>
        public void SetConsumed(IJob jobConsuming)
        {
            // Records which job absorbed this one and leaves this job in SkippedConsumed;
            // SkipConsume is overwritten with -2, distinct from the -1 default that ReadSettings
            // assigns.
            this.ConsumedByJobID = jobConsuming.ID;
            this.State = JobState.SkippedConsumed;
            this.SkipConsume = -2;
        }

        public override XElement Serialise()
        {
            XElement xmlJob = base.Serialise();
            // These element names must match the ones ReadSettings reads; bools and ints are
            // written in XML form, which the nullable casts there parse back.
            xmlJob.Add(new XElement("SolutionFilename", this.SolutionFilename), new XElement("TargetDir", this.TargetDir),
                new XElement("PublishDir", this.PublishDir), new XElement("Platform", this.Platform),
                new XElement("BuildConfig", this.BuildConfig), new XElement("Tool", this.Tool),
                new XElement("Rebuild", this.Rebuild), new XElement("SkipConsume", this.SkipConsume),
                new XElement("RequiresPostJobNotification", this.RequiresPostJobNotification));
            return (xmlJob);
        }

        public override bool Deserialise(XElement xmlJobElem)
        {
            // The base result is kept even if it failed, and the build settings are still read, so
            // a job with a bad common field returns false but still carries its settings.
            bool success = base.Deserialise(xmlJobElem);
            try
            {
                this.ReadSettings(xmlJobElem);
            }
            catch (Exception ex)
            {
                Log.Log__Exception(ex, "Error deserialising CodeBuilder2 job.");
                success = false;
            }
            return (success);
        }
        #endregion // Public Methods

        #region Private Methods
        private void SetItem(SolutionItem item, IBranch branch)
        {
            this.SolutionFilename = item.SolutionFilename;
            this.TargetDir = item.TargetDir;
            this.PublishDir = item.PublishDir;
            this.Platform = item.Platform;
            this.BuildConfig = item.BuildConfig;
            this.Tool = item.Tool;
            this.Rebuild = item.Rebuild;
            this.SkipConsume = item.SkipConsume;
            this.RequiresPostJobNotification = item.RequiresPostJobNotification;
            // The item priority folds into three job levels: High stays High, Low and Idle both
            // become Low, and every other value becomes Normal.
            this.Priority = (item.Priority == JobManagement.Priority.High) ? JobPriority.High :
                (item.Priority == JobManagement.Priority.Low || item.Priority == JobManagement.Priority.Idle) ? JobPriority.Low : JobPriority.Normal;
        }

        private void ReadSettings(XElement xmlJob)
        {
            this.SolutionFilename = (String)xmlJob.Element("SolutionFilename");
            this.TargetDir = (String)xmlJob.Element("TargetDir");
            this.PublishDir = (String)xmlJob.Element("PublishDir");
            this.Platform = (String)xmlJob.Element("Platform");
            this.BuildConfig = (String)xmlJob.Element("BuildConfig");
            this.Tool = (String)xmlJob.Element("Tool");
            // Absent elements give defaults: Rebuild false, SkipConsume -1 and
            // RequiresPostJobNotification true, while the string settings above become null. A
            // present but malformed value throws, and Deserialise turns that into false.
            this.Rebuild = ((bool?)xmlJob.Element("Rebuild")) ?? false;
            this.SkipConsume = ((int?)xmlJob.Element("SkipConsume")) ?? -1;
            this.RequiresPostJobNotification = ((bool?)xmlJob.Element("RequiresPostJobNotification")) ?? true;
        }
        #endregion // Private Methods
    } // CodeBuilder2Job

    /// <summary>
    /// Where a job's branch name leads among the configuration's projects.
    /// </summary>
    public static class JobExtensions
    {
        /// <summary>
        /// The project (core or content pack) holding a branch of the job's branch name; false when none does.
        /// </summary>
        public static bool GetProjectAndBranch(this IJob job, CommandOptions options, ILog log, out IProject project, out IBranch branch)
        {
            // Projects are tried in the order AllProjects returns them, and the first one holding
            // the branch name wins; a null branch name is looked up as an empty string.
            foreach (IProject candidate in options.Config.AllProjects().Values)
            {
                if (candidate.Branches.ContainsKey(job.BranchName ?? String.Empty))
                {
                    project = candidate;
                    branch = candidate.Branches[job.BranchName];
                    return (true);
                }
            }
            // On failure both out values are null, and the logged error names the branch and the
            // job.
            log.Error("No project has a branch named '{0}' for job {1}.", job.BranchName, job.ID);
            project = null;
            branch = null;
            return (false);
        }
    } // JobExtensions
} // LORVIVIO.Pipeline.Automation.Common.Jobs namespace
