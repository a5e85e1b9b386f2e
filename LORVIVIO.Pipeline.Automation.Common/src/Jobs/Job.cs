/*
 * Base for every automation job: it holds identity, role, state, priority, timings, branch and
 * project names, build commands, labels and the trigger, and converts them to and from an XML Job
 * element. Every constructor chains through the parameterless one, which gives each job a fresh
 * ID, Pending state, Normal priority, the current UTC time and empty strings and lists, before
 * adding branch, role, trigger and commands. JobFactory and JobResultFactory rebuild objects from
 * XML by passing the element to SerialisableFactory, which creates the class named by the
 * element's type attribute, and then calling that object's Deserialise. KnownTypes supplies the
 * concrete job, result and trigger classes to the data contract serialiser.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;
using LORVIVIO.Pipeline.Automation.Common.Triggers;
using LORVIVIO.SourceControl.Perforce;

namespace LORVIVIO.Pipeline.Automation.Common.Jobs
{
    /// <summary>
    /// Base class of every automation job: identity, role, state, timings and what triggered it.
    /// Jobs travel to and from workers as data contracts and are kept on disk as XML.
    /// </summary>
    [DataContract]
    [KnownType("KnownTypes")]
    public class Job : IJob
    {
        #region Properties
        [DataMember]
        public Guid ID { get; set; }

        [DataMember]
        public CapabilityType Role { get; protected set; }

        [DataMember]
        public JobState State { get; set; }

        [DataMember]
        public JobPriority Priority { get; set; }

        /// <summary>
        /// Only one trigger is held; the list constructor combines several into a MultiTrigger.
        /// </summary>
        [DataMember]
        public ITrigger Trigger { get; set; }

        /// <summary>
        /// Set to the current UTC time on creation; TaskLabel compares it across jobs to find older
        /// outstanding ones.
        /// </summary>
        [DataMember]
        public DateTime CreatedAt { get; protected set; }

        [DataMember]
        public DateTime ProcessedAt { get; set; }

        [DataMember]
        public DateTime CompletedAt { get; set; }

        [DataMember]
        public TimeSpan ProcessingTime { get; set; }

        [DataMember]
        public String ProcessingHost { get; set; }

        /// <summary>
        /// Guid.Empty unless another job consumed this one; CodeBuilder2Job.SetConsumed sets it.
        /// </summary>
        [DataMember]
        public Guid ConsumedByJobID { get; set; }

        [DataMember]
        public String BranchName { get; set; }

        [DataMember]
        public String ProjectName { get; set; }

        [DataMember]
        public IEnumerable<String> PrebuildCommands { get; set; }

        [DataMember]
        public IEnumerable<String> PostbuildCommands { get; set; }

        [DataMember]
        public IEnumerable<String> Labels { get; set; }

        /// <summary>
        /// Free data a task attaches to its jobs (not sent to workers).
        /// </summary>
        public Object UserData { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Every other constructor chains here first, so the lists and names start empty rather
        /// than null; later assignments may still replace them.
        /// </summary>
        public Job()
        {
            this.ID = Guid.NewGuid();
            this.State = JobState.Pending;
            this.Priority = JobPriority.Normal;
            this.CreatedAt = DateTime.UtcNow;
            this.ProcessingHost = String.Empty;
            this.BranchName = String.Empty;
            this.ProjectName = String.Empty;
            this.PrebuildCommands = new List<String>();
            this.PostbuildCommands = new List<String>();
            this.Labels = new List<String>();
        }

        public Job(IBranch branch, CapabilityType role)
            : this()
        {
            this.Role = role;
            // A null branch leaves BranchName and ProjectName as the empty strings set by the
            // parameterless constructor.
            if (null != branch)
            {
                this.BranchName = branch.Name;
                this.ProjectName = branch.Project.Name;
            }
        }

        public Job(IBranch branch, CapabilityType role, IEnumerable<String> files)
            : this(branch, role)
        {
            this.Trigger = new FilesTrigger(files);
        }

        public Job(IBranch branch, CapabilityType role, Changelist change, Guid triggerId)
            : this(branch, role)
        {
            // With no changelist, the job has no trigger at all.
            if (null != change)
                this.Trigger = new ChangelistTrigger(change, triggerId);
        }

        public Job(IBranch branch, CapabilityType role, Changelist change, IEnumerable<String> pathnamesToProcess,
            IEnumerable<String> monitoringPaths, IEnumerable<String> prebuildCommands, IEnumerable<String> postbuildCommands,
            Object userData, Guid triggerId)
            : this(branch, role)
        {
            // A changelist takes precedence, and the path lists go into its ChangelistTrigger.
            // Only when there is no changelist do the paths to process become a FilesTrigger; with
            // neither, Trigger stays null.
            if (null != change)
                this.Trigger = new ChangelistTrigger(change, pathnamesToProcess, monitoringPaths, triggerId);
            else if (null != pathnamesToProcess)
                this.Trigger = new FilesTrigger(pathnamesToProcess, triggerId);
            this.PrebuildCommands = prebuildCommands ?? new List<String>();
            this.PostbuildCommands = postbuildCommands ?? new List<String>();
            this.UserData = userData;
        }

        public Job(IBranch branch, CapabilityType role, IEnumerable<ITrigger> triggers, IEnumerable<String> prebuildCommands,
            IEnumerable<String> postbuildCommands, Object userData, Guid triggerId, DateTime triggeredAt)
            : this(branch, role)
        {
            // Null triggers count as none. Example: no triggers leave Trigger null, one trigger is
            // used as it is, and three become one MultiTrigger; triggerId and triggeredAt are used
            // only in that last case.
            ITrigger[] all = (triggers ?? Enumerable.Empty<ITrigger>()).ToArray();
            if (1 == all.Length)
                this.Trigger = all[0];
            else if (all.Length > 1)
                this.Trigger = new MultiTrigger(all, triggerId, triggeredAt);
            this.PrebuildCommands = prebuildCommands ?? new List<String>();
            this.PostbuildCommands = postbuildCommands ?? new List<String>();
            this.UserData = userData;
        }

        /// <summary>
        /// Passes an empty trigger ID and the default time, which matter only when several triggers
        /// are combined.
        /// </summary>
        public Job(IBranch branch, CapabilityType role, IEnumerable<ITrigger> triggers, IEnumerable<String> prebuildCommands,
            IEnumerable<String> postbuildCommands, IEnumerable<String> labels)
            : this(branch, role, triggers, prebuildCommands, postbuildCommands, null, Guid.Empty, default(DateTime))
        {
            this.Labels = labels ?? new List<String>();
        }

        /// <summary>
        /// The single trigger is wrapped in a one-element array, so a null trigger leaves Trigger
        /// null.
        /// </summary>
        public Job(IBranch branch, CapabilityType role, ITrigger trigger, IEnumerable<String> prebuildCommands,
            IEnumerable<String> postbuildCommands, IEnumerable<String> labels)
            : this(branch, role, new ITrigger[] { trigger }, prebuildCommands, postbuildCommands, labels)
        {
        }

        /// <summary>
        /// Restores every stored field explicitly, including the ID and CreatedAt that the
        /// parameterless constructor has just generated; BranchName, ProjectName and Labels keep
        /// their empty defaults.
        /// </summary>
        public Job(CapabilityType role, DateTime completedAt, Guid consumedBy, DateTime createdAt, Guid id,
            IEnumerable<String> postbuildCommands, IEnumerable<String> prebuildCommands, JobPriority priority,
            DateTime processedAt, String processingHost, TimeSpan processingTime, JobState state, ITrigger trigger,
            Object userData)
            : this()
        {
            this.Role = role;
            this.CompletedAt = completedAt;
            this.ConsumedByJobID = consumedBy;
            this.CreatedAt = createdAt;
            this.ID = id;
            this.PostbuildCommands = postbuildCommands ?? new List<String>();
            this.PrebuildCommands = prebuildCommands ?? new List<String>();
            this.Priority = priority;
            this.ProcessedAt = processedAt;
            this.ProcessingHost = processingHost;
            this.ProcessingTime = processingTime;
            this.State = state;
            this.Trigger = trigger;
            this.UserData = userData;
        }
        #endregion // Constructor(s)

        #region Serialisation
        /// <summary>
        /// Serialise the job to XML (a "Job" element whose type attribute names the job class).
        /// </summary>
        public virtual XElement Serialise()
        {
            // Dates use the round-trip "o" format, so ReadDate gets back the same instant and
            // DateTimeKind. The type attribute carries the full class name that
            // SerialisableFactory resolves, and null lists are written as empty elements.
            XElement xmlJob = new XElement("Job",
                new XAttribute("type", this.GetType().FullName),
                new XElement("ID", this.ID),
                new XElement("Role", this.Role),
                new XElement("State", this.State),
                new XElement("Priority", this.Priority),
                new XElement("CreatedAt", this.CreatedAt.ToString("o")),
                new XElement("ProcessedAt", this.ProcessedAt.ToString("o")),
                new XElement("CompletedAt", this.CompletedAt.ToString("o")),
                new XElement("ProcessingTime", this.ProcessingTime),
                new XElement("ProcessingHost", this.ProcessingHost),
                new XElement("ConsumedByJobID", this.ConsumedByJobID),
                new XElement("BranchName", this.BranchName),
                new XElement("ProjectName", this.ProjectName),
                new XElement("PrebuildCommands", (this.PrebuildCommands ?? Enumerable.Empty<String>()).Select(c => new XElement("Command", c))),
                new XElement("PostbuildCommands", (this.PostbuildCommands ?? Enumerable.Empty<String>()).Select(c => new XElement("Command", c))),
                new XElement("Labels", (this.Labels ?? Enumerable.Empty<String>()).Select(l => new XElement("Label", l))));
            // The trigger's own element is nested inside a Trigger wrapper, and Deserialise reads
            // the wrapper's first child.
            if (null != this.Trigger)
                xmlJob.Add(new XElement("Trigger", this.Trigger.Serialise()));
            return (xmlJob);
        }

        /// <summary>
        /// Read the job back from its XML.
        /// </summary>
        public virtual bool Deserialise(XElement xmlJobElem)
        {
            try
            {
                // ID, Role, State and Priority are required. A missing element throws
                // NullReferenceException and a bad value throws FormatException or
                // ArgumentException; all are caught below, so the method returns false instead.
                // Enums are parsed by the names Serialise writes.
                this.ID = Guid.Parse(xmlJobElem.Element("ID").Value);
                this.Role = (CapabilityType)Enum.Parse(typeof(CapabilityType), xmlJobElem.Element("Role").Value);
                this.State = (JobState)Enum.Parse(typeof(JobState), xmlJobElem.Element("State").Value);
                this.Priority = (JobPriority)Enum.Parse(typeof(JobPriority), xmlJobElem.Element("Priority").Value);
                this.CreatedAt = ReadDate(xmlJobElem, "CreatedAt");
                this.ProcessedAt = ReadDate(xmlJobElem, "ProcessedAt");
                this.CompletedAt = ReadDate(xmlJobElem, "CompletedAt");
                XElement xmlTime = xmlJobElem.Element("ProcessingTime");
                // The remaining elements are optional and fall back to zero, empty strings,
                // Guid.Empty or empty lists. ProcessingTime is read in the XML duration format
                // that the XElement constructor wrote.
                this.ProcessingTime = (null != xmlTime) ? (TimeSpan)xmlTime : TimeSpan.Zero;
                this.ProcessingHost = (String)xmlJobElem.Element("ProcessingHost") ?? String.Empty;
                XElement xmlConsumed = xmlJobElem.Element("ConsumedByJobID");
                this.ConsumedByJobID = (null != xmlConsumed) ? Guid.Parse(xmlConsumed.Value) : Guid.Empty;
                this.BranchName = (String)xmlJobElem.Element("BranchName") ?? String.Empty;
                this.ProjectName = (String)xmlJobElem.Element("ProjectName") ?? String.Empty;
                this.PrebuildCommands = ReadList(xmlJobElem, "PrebuildCommands");
                this.PostbuildCommands = ReadList(xmlJobElem, "PostbuildCommands");
                this.Labels = ReadList(xmlJobElem, "Labels");
                XElement xmlTrigger = xmlJobElem.Element("Trigger");
                // An empty or missing Trigger wrapper leaves the Trigger property unchanged.
                if (null != xmlTrigger && xmlTrigger.HasElements)
                    this.Trigger = TriggerFactory.Create(xmlTrigger.Elements().First());
                return (true);
            }
            catch (Exception ex)
            {
                Log.Log__Exception(ex, "Error deserialising job.");
                return (false);
            }
        }
        #endregion // Serialisation

        #region Object Overrides
        public override String ToString()
        {
            // Example: a pending MapExportJob prints as "MapExportJob <its ID> (Pending)".
            return (String.Format("{0} {1} ({2})", this.GetType().Name, this.ID, this.State));
        }
        #endregion // Object Overrides

        #region Static Methods
        /// <summary>
        /// The job, result and trigger classes of this assembly and of those that derive from it, for the
        /// data contract serialiser.
        /// </summary>
        public static IEnumerable<Type> KnownTypes()
        {
            // Scans only the assemblies loaded at call time, so classes in an assembly loaded
            // later are not listed. An assembly qualifies if it is this one or references it by
            // simple name; when some of its types fail to load, the types that did load are still
            // used. The result holds only concrete, non-generic classes that carry
            // DataContractAttribute themselves (an inherited attribute does not count) and
            // implement IJob, IJobResult or ITrigger.
            return (AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && (a == typeof(Job).Assembly || a.GetReferencedAssemblies().Any(r => r.Name == typeof(Job).Assembly.GetName().Name)))
                .SelectMany(a => { try { return a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException ex) { return ex.Types.Where(t => t != null).ToArray(); } })
                .Where(t => t.IsClass && !t.IsAbstract && !t.IsGenericTypeDefinition && t.IsDefined(typeof(DataContractAttribute), false) &&
                    (typeof(IJob).IsAssignableFrom(t) || typeof(IJobResult).IsAssignableFrom(t) || typeof(ITrigger).IsAssignableFrom(t)))
                .ToArray());
        }

        internal static DateTime ReadDate(XElement xmlElem, String name)
        {
            XElement xmlDate = xmlElem.Element(name);
            // A missing or empty element gives DateTime.MinValue. RoundtripKind keeps a UTC value
            // written with a trailing Z as UTC rather than converting it to local time.
            return ((null != xmlDate && !String.IsNullOrEmpty(xmlDate.Value)) ?
                DateTime.Parse(xmlDate.Value, null, System.Globalization.DateTimeStyles.RoundtripKind) : DateTime.MinValue);
        }

        internal static List<String> ReadList(XElement xmlElem, String name)
        {
            XElement xmlList = xmlElem.Element(name);
            // Takes the text of every child whatever its name, so Command and Label children read
            // alike; a missing element gives an empty list.
            return ((null != xmlList) ? xmlList.Elements().Select(e => e.Value).ToList() : new List<String>());
        }
        #endregion // Static Methods
    } // Job

    /// <summary>
    /// Creates a job from its XML, by the class its type attribute names.
    /// </summary>
    public static class JobFactory
    {
        public static IJob Create(XElement xmlJobElem)
        {
            // Returns null when the type cannot be resolved or when Deserialise reports failure,
            // so callers never receive a half-read job.
            IJob job = SerialisableFactory.Instantiate<IJob>(xmlJobElem);
            if (null != job && !job.Deserialise(xmlJobElem))
                return (null);
            return (job);
        }
    } // JobFactory

    /// <summary>
    /// Creates a job result from its XML, by the class its type attribute names.
    /// </summary>
    public static class JobResultFactory
    {
        public static IJobResult Create(XElement xmlJobResultElem)
        {
            // Same flow as JobFactory: the result is null for an unresolved type or a failed
            // Deserialise.
            IJobResult result = SerialisableFactory.Instantiate<IJobResult>(xmlJobResultElem);
            if (null != result && !result.Deserialise(xmlJobResultElem))
                return (null);
            return (result);
        }
    } // JobResultFactory

    /// <summary>
    /// Instantiates the class an XML element's type attribute names, through its parameterless constructor.
    /// </summary>
    internal static class SerialisableFactory
    {
        internal static T Instantiate<T>(XElement xmlElem) where T : class
        {
            XAttribute xmlType = xmlElem.Attribute("type");
            if (null == xmlType)
            {
                Log.Log__Error("No type attribute on {0} element.", xmlElem.Name);
                return (null);
            }
            // Each loaded assembly is searched in turn by full type name, and the first match
            // wins. A type that is found but is not a T is rejected the same way as an unknown
            // one.
            Type type = AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType(xmlType.Value, false))
                .FirstOrDefault(t => t != null);
            if (null == type || !typeof(T).IsAssignableFrom(type))
            {
                Log.Log__Error("Unknown {0} type: {1}.", xmlElem.Name, xmlType.Value);
                return (null);
            }
            bool hasDefault = null != type.GetConstructor(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public |
                System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            // Activator.CreateInstance with true accepts a non-public parameterless constructor. A
            // class without one is created uninitialised, skipping all constructors and field
            // initialisers, so its Deserialise must supply every value it needs.
            return (hasDefault ? (T)Activator.CreateInstance(type, true) : (T)FormatterServices.GetUninitializedObject(type));
        }
    } // SerialisableFactory
} // LORVIVIO.Pipeline.Automation.Common.Jobs namespace
