/*
 * Describes a job that runs a named set of commands, each held as a JobData.CommandRunnerJobInfo,
 * along with target and publish directories, a target pattern and a SkipConsume value. The
 * constructors cover an empty job, a job from a changelist, a job from triggers and a job rebuilt
 * from stored values. Only the changelist and trigger constructors expand environment variables in
 * the directories. Serialise and Deserialise round-trip the commands, name, directories and
 * SkipConsume on top of the base job element. SetConsumed marks the job as absorbed by another
 * job.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Runtime.Serialization;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Pipeline.Automation.Common.Triggers;
using LORVIVIO.SourceControl.Perforce;

namespace LORVIVIO.Pipeline.Automation.Common.Jobs
{
    /// <summary>
    /// Every setter is private, so values come only from the constructors, Deserialise and
    /// SetConsumed.
    /// </summary>
    [DataContract]
    public class CommandRunnerJob : Job, IJob
    {
        #region Member Data
        /// <summary>
        /// The constructors store the caller's sequence itself, while Deserialise replaces it with
        /// a new list.
        /// </summary>
        [DataMember]
        public IEnumerable<JobData.CommandRunnerJobInfo> Commands { get; private set; }

        [DataMember]
        public string CommandName { get; private set; }

        /// <summary>
        /// True by default in the constructors that take a name, and left false by the
        /// parameterless one. Serialise does not write it, so after Deserialise it keeps the
        /// constructor's value.
        /// </summary>
        [DataMember]
        public bool RequiresPostJobNotification { get; private set; }

        [DataMember]
        public string TargetDir { get; private set; }

        /// <summary>
        /// Stored as given, with no expansion, and carried by neither Serialise nor Deserialise.
        /// </summary>
        [DataMember]
        public string TargetRegex { get; private set; }

        [DataMember]
        public string PublishDir { get; private set; }

        /// <summary>
        /// If set to zero then we wont skip processing.
        /// If set to a positive value e.g. 2 then we will skip processing 2 more jobs.
        /// If set to a negative value e.g -2 then we will skip while there are -2 jobs ahead of us to process.
        /// </summary>
        [DataMember]
        public int SkipConsume { get; private set; }

        #endregion // Member Data

        #region Constructor
        /// <summary>
        /// Default Constructor
        /// </summary>
        public CommandRunnerJob()
            : base()
        {
            // Only the role is set. Commands, CommandName and the directories stay null until
            // Deserialise fills them.
            this.Role = CapabilityType.CommandRunner;
        }

        public CommandRunnerJob(string commandName, IBranch branch)
            : base(branch, CapabilityType.CommandRunner)
        {
            this.CommandName = commandName;
            // Starts with an empty command list so that Serialise has a sequence to select over.
            this.Commands = new List<JobData.CommandRunnerJobInfo>();
            this.RequiresPostJobNotification = true;
        }

        /// <summary>
        /// Constructor with all values provided e.g. from a p4 submission monitor trigger.
        /// </summary>
        /// <param name="commandName"></param>
        /// <param name="branch"></param>
        /// <param name="change"></param>
        /// <param name="skipConsume"></param>
        /// <param name="commands"></param>
        /// <param name="pathnamesToProcess"></param>
        /// <param name="monitoringPaths"></param>
        /// <param name="prebuildCommands"></param>
        /// <param name="postbuildCommands"></param>
        /// <param name="requiresPostJobNotification"></param>
        /// <param name="targetDir"></param>
        /// <param name="publishDir"></param>
        /// <param name="targetRegex"></param>
        /// <param name="triggerId"></param>
        /// <param name="triggeredAt"></param>
        public CommandRunnerJob(string commandName, IBranch branch, Changelist change, int skipConsume,
            IEnumerable<JobData.CommandRunnerJobInfo> commands, 
            IEnumerable<string> pathnamesToProcess,
            IEnumerable<string> monitoringPaths = null, 
            IEnumerable<string> prebuildCommands = null,
            IEnumerable<string> postbuildCommands = null,
            bool requiresPostJobNotification = true,
            string targetDir = "",
            string publishDir = "",
            string targetRegex = "",
            Guid triggerId = default(Guid),
            DateTime triggeredAt = default(DateTime))
            : base(branch, CapabilityType.CommandRunner, change, pathnamesToProcess, monitoringPaths,
            prebuildCommands, postbuildCommands, null, triggerId)
        {
            // SkipConsume comes from the caller here, whereas the trigger constructor always
            // starts at 0.
            this.Commands = commands;
            this.CommandName = commandName;
            this.RequiresPostJobNotification = requiresPostJobNotification;
            // Variables are expanded once at construction; for example, "%TEMP%\out" becomes the
            // full temp path, and the default "" stays "".
            this.TargetDir = Environment.ExpandEnvironmentVariables(targetDir);
            this.PublishDir = Environment.ExpandEnvironmentVariables(publishDir);
            this.TargetRegex = targetRegex;
            this.SkipConsume = skipConsume;
        }
        
        /// <summary>
        /// Constructor with all values provided e.g. from an automatic job generation.
        /// </summary>
        /// <param name="commandName"></param>
        /// <param name="branch"></param>
        /// <param name="triggers"></param>
        /// <param name="commands"></param>
        /// <param name="prebuildCommands"></param>
        /// <param name="postbuildCommands"></param>
        /// <param name="requiresPostJobNotification"></param>
        /// <param name="targetDir"></param>
        /// <param name="publishDir"></param>
        /// <param name="targetRegex"></param>
        /// <param name="triggerId"></param>
        /// <param name="triggeredAt"></param>
        public CommandRunnerJob(string commandName, IBranch branch, IEnumerable<ITrigger> triggers, 
            IEnumerable<JobData.CommandRunnerJobInfo> commands, 
            IEnumerable<string> prebuildCommands = null,
            IEnumerable<string> postbuildCommands = null,
            bool requiresPostJobNotification = true,
            string targetDir = "",
            string publishDir = "",
            string targetRegex = "",
            Guid triggerId = default(Guid),
            DateTime triggeredAt = default(DateTime))
            : base(branch, CapabilityType.CommandRunner, triggers, prebuildCommands, postbuildCommands,
            null, triggerId, triggeredAt)
        {
            // Has the same assignments as the changelist constructor, except that SkipConsume is
            // fixed at 0.
            this.Commands = commands;
            this.CommandName = commandName;
            this.RequiresPostJobNotification = requiresPostJobNotification;
            this.TargetDir = Environment.ExpandEnvironmentVariables(targetDir);
            this.PublishDir = Environment.ExpandEnvironmentVariables(publishDir);
            this.TargetRegex = targetRegex;
            this.SkipConsume = 0;
        }

        /// <summary>
        /// Constructor used by database
        /// </summary>
        /// <param name="capabilityType"></param>
        /// <param name="completedAt"></param>
        /// <param name="consumedBy"></param>
        /// <param name="createdAt"></param>
        /// <param name="id"></param>
        /// <param name="postbuildCommands"></param>
        /// <param name="prebuildCommands"></param>
        /// <param name="jobPriority"></param>
        /// <param name="processedAt"></param>
        /// <param name="processingHost"></param>
        /// <param name="processingTime"></param>
        /// <param name="jobState"></param>
        /// <param name="trigger"></param>
        /// <param name="userData"></param>
        /// <param name="commands"></param>
        /// <param name="commandName"></param>
        /// <param name="requiresPostJobNotification"></param>
        /// <param name="branchName"></param>
        /// <param name="targetDir"></param>
        /// <param name="targetRegex"></param>
        /// <param name="publishDir"></param>
        public CommandRunnerJob(CapabilityType capabilityType, DateTime completedAt, Guid consumedBy, DateTime createdAt, Guid id,
            IEnumerable<string> postbuildCommands, IEnumerable<string> prebuildCommands,
            JobPriority jobPriority, DateTime processedAt, String processingHost,
            TimeSpan processingTime, JobState jobState, ITrigger trigger, Object userData,
            IEnumerable<JobData.CommandRunnerJobInfo> commands, string commandName, bool requiresPostJobNotification,
            string branchName, string targetDir, string targetRegex, string publishDir)
            : base(capabilityType, completedAt, consumedBy, createdAt, id, postbuildCommands,
            prebuildCommands,jobPriority, processedAt, processingHost, processingTime, jobState,
            trigger, userData)
        {
            // Restores stored values exactly as given, with no expansion of TargetDir or
            // PublishDir. SkipConsume stays 0 because no value for it is passed.
            this.Commands = commands;
            this.CommandName = commandName;
            this.RequiresPostJobNotification = requiresPostJobNotification;
            this.BranchName = branchName;
            this.TargetDir = targetDir;
            this.TargetRegex = targetRegex;
            this.PublishDir = publishDir;
        }
        #endregion // Constructor

        #region Public Methods
        /// <summary>
        /// After the base fields, only Commands, Name, PublishDir, TargetDir and SkipConsume are
        /// written, and each command serialises itself inside Commands.
        /// </summary>
        public override XElement Serialise()
        {
            XElement xmlElem = base.Serialise();
            // Commands must be non-null here, since Select is called on it directly.
            xmlElem.Add(new XElement("Commands", 
                Commands.Select(c => c.Serialise())));
            xmlElem.Add(new XElement("Name", this.CommandName));
            xmlElem.Add(new XElement("PublishDir", this.PublishDir));
            xmlElem.Add(new XElement("TargetDir", this.TargetDir));
            xmlElem.Add(new XElement("SkipConsume", this.SkipConsume));

            return (xmlElem);
        }
        
        /// <summary>
        /// Any exception, such as one from a missing Name element, is logged and makes the result
        /// false. Values read before the failure remain set.
        /// </summary>
        public override bool Deserialise(XElement xmlJobElem)
        {
            bool success = true;
            try
            {
                success &= base.Deserialise(xmlJobElem);

                // Only CommandInfo elements directly under a Commands child are read. With none,
                // Commands becomes an empty list rather than null.
                IEnumerable<XElement> xmlCommandChildren = xmlJobElem.XPathSelectElements("Commands/CommandInfo");
                List<JobData.CommandRunnerJobInfo> commands = new List<JobData.CommandRunnerJobInfo>();
                // The list is assigned before it is filled, so a failure in a later command leaves
                // Commands holding the commands read so far.
                this.Commands = commands;
                if (xmlCommandChildren.Any())
                {
                    foreach (XElement xmlCommand in xmlCommandChildren)
                    {
                        JobData.CommandRunnerJobInfo commandRunnerCommand = new JobData.CommandRunnerJobInfo();
                        commandRunnerCommand.Deserialize(xmlCommand);
                        commands.Add(commandRunnerCommand);
                    }
                }

                // Name is required: a missing element throws NullReferenceException, which the
                // catch turns into a false result.
                this.CommandName = xmlJobElem.Element("Name").Value;

                XElement xmlPublishDir = xmlJobElem.Element("PublishDir");
                // A missing directory element leaves the current value. Stored values are taken
                // without expanding environment variables.
                if (xmlPublishDir != null)
                {
                    this.PublishDir = xmlPublishDir.Value;
                }

                XElement xmlTargetDir = xmlJobElem.Element("TargetDir");
                if (xmlTargetDir != null)
                {
                    this.TargetDir = xmlTargetDir.Value;
                }

                XElement xmlSkipConsume = xmlJobElem.Element("SkipConsume");
                int skipConsume = 0;
                // A missing or unparsable value gives 0; for example, "abc" and "2.5" both leave
                // skipConsume at 0.
                if (xmlSkipConsume != null)
                {
                    Int32.TryParse(xmlSkipConsume.Value, out skipConsume);
                }
                this.SkipConsume = skipConsume;
            }
            catch (Exception ex)
            {
                Log.Log__Exception(ex, "Error deserialising Command Runner Job.");
                success = false;
            }
            return (success);
        }

        /// <summary>
        /// Useful for argument job types; mark them as being consumed.
        /// </summary>
        /// <param name="jobConsuming"></param>
        public void SetConsumed(IJob jobConsuming)
        {
            // Records the consuming job's ID, puts this job in SkippedConsumed and sets
            // SkipConsume to -2. jobConsuming must be non-null.
            this.ConsumedByJobID = jobConsuming.ID;
            this.State = JobState.SkippedConsumed;
            SkipConsume = -2;
        }
        #endregion // Public Methods
    } // CommandRunnerJob

} // namespace LORVIVIO.Pipeline.Automation.Common.Jobs
