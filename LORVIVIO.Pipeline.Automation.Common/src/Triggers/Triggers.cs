/*
 * Defines the triggers that record why a job ran: files, a submitted changelist, a user request, a
 * schedule, or a group of these. Each has two serialised forms: data-contract members for service
 * messages and a hand-written XML form. Every subclass's Serialise calls its base and then appends
 * its own elements, and Deserialise reads them back layer by layer the same way. TriggerFactory
 * instantiates a trigger from an element and then lets it read itself. TriggerHelper flattens any
 * trigger, recursing through groups, into its files, changelists, descriptions or usernames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;
using LORVIVIO.Base.Logging;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.SourceControl.Perforce;

namespace LORVIVIO.Pipeline.Automation.Common.Triggers
{
    /// <summary>
    /// Common trigger data and XML form ("Trigger" element whose type attribute names the class).
    /// </summary>
    [DataContract]
    [KnownType("KnownTypes")]
    public abstract class TriggerBase : ITrigger
    {
        [DataMember]
        public Guid TriggerId { get; set; }

        [DataMember]
        public DateTime TriggeredAt { get; set; }

        /// <summary>
        /// An empty id and a default time mean "not given" and are replaced by a new Guid and the
        /// current UTC time. For example, new FilesTrigger() gets a fresh id and now.
        /// </summary>
        protected TriggerBase(Guid triggerId, DateTime triggeredAt)
        {
            this.TriggerId = (Guid.Empty == triggerId) ? Guid.NewGuid() : triggerId;
            this.TriggeredAt = (default(DateTime) == triggeredAt) ? DateTime.UtcNow : triggeredAt;
        }

        public virtual XElement Serialise()
        {
            // The type attribute holds the runtime class's full name, so a subclass calling this
            // base records its own class. Dates use the round-trip "o" format, which keeps the
            // DateTimeKind.
            return (new XElement("Trigger", new XAttribute("type", this.GetType().FullName),
                new XElement("TriggerId", this.TriggerId),
                new XElement("TriggeredAt", this.TriggeredAt.ToString("o"))));
        }

        public virtual bool Deserialise(XElement xmlTriggerElem)
        {
            // A missing TriggerId element makes Element return null and Value throw, and a
            // malformed id makes Guid.Parse throw.
            this.TriggerId = Guid.Parse(xmlTriggerElem.Element("TriggerId").Value);
            this.TriggeredAt = Job.ReadDate(xmlTriggerElem, "TriggeredAt");
            return (true);
        }

        /// <summary>
        /// The KnownType attribute names this method, and it is found by reflection. It lets the
        /// serializer resolve the types Job.KnownTypes lists wherever a TriggerBase is declared.
        /// </summary>
        private static IEnumerable<Type> KnownTypes()
        {
            return (Job.KnownTypes());
        }
    } // TriggerBase

    /// <summary>
    /// Trigger naming files.
    /// </summary>
    [DataContract]
    public class FilesTrigger : TriggerBase, IFilesTrigger
    {
        [DataMember]
        public IEnumerable<String> Files { get; set; }

        /// <summary>
        /// Chains to the main constructor with no files, so the base stamps a new id and the
        /// current time.
        /// </summary>
        public FilesTrigger()
            : this(new String[0])
        {
        }

        public FilesTrigger(IEnumerable<String> files, Guid triggerId = default(Guid), DateTime triggeredAt = default(DateTime))
            : base(triggerId, triggeredAt)
        {
            // Copied into a list, so a lazy query is evaluated once and later changes to the
            // caller's sequence do not reach the trigger. A null sequence becomes empty.
            this.Files = (files ?? Enumerable.Empty<String>()).ToList();
        }

        public override XElement Serialise()
        {
            XElement xmlElem = base.Serialise();
            // Each file becomes one File child of a Files element, which Deserialise reads back
            // through Job.ReadList.
            xmlElem.Add(new XElement("Files", this.Files.Select(f => new XElement("File", f))));
            return (xmlElem);
        }

        public override bool Deserialise(XElement xmlTriggerElem)
        {
            base.Deserialise(xmlTriggerElem);
            this.Files = Job.ReadList(xmlTriggerElem, "Files");
            return (true);
        }
    } // FilesTrigger

    /// <summary>
    /// Trigger from a submitted changelist.
    /// </summary>
    [DataContract]
    public class ChangelistTrigger : FilesTrigger, IChangelistTrigger
    {
        [DataMember]
        public uint Changelist { get; set; }

        [DataMember]
        public String Username { get; set; }

        [DataMember]
        public String Description { get; set; }

        [DataMember]
        public IEnumerable<String> MonitoredPaths { get; set; }

        public ChangelistTrigger()
            : base()
        {
            // This path leaves Changelist at 0 and Username and Description null; only
            // MonitoredPaths is made non-null.
            this.MonitoredPaths = new List<String>();
        }

        public ChangelistTrigger(Changelist change, Guid triggerId = default(Guid))
            : this(change, null, null, triggerId)
        {
        }

        /// <summary>
        /// Explicit files take precedence over the changelist's own files. The trigger time is the
        /// changelist's Time rather than now, unless that Time is the default value.
        /// </summary>
        public ChangelistTrigger(Changelist change, IEnumerable<String> files, IEnumerable<String> monitoredPaths, Guid triggerId)
            : base(files ?? change.Files, triggerId, change.Time)
        {
            this.Changelist = change.Number;
            this.Username = change.Username;
            this.Description = change.Description;
            this.MonitoredPaths = (monitoredPaths ?? Enumerable.Empty<String>()).ToList();
        }

        public override XElement Serialise()
        {
            XElement xmlElem = base.Serialise();
            xmlElem.Add(new XElement("Changelist", this.Changelist),
                new XElement("Username", this.Username),
                new XElement("Description", this.Description),
                new XElement("MonitoredPaths", this.MonitoredPaths.Select(p => new XElement("Path", p))));
            return (xmlElem);
        }

        public override bool Deserialise(XElement xmlTriggerElem)
        {
            base.Deserialise(xmlTriggerElem);
            // Changelist is required: a missing element throws on Value, and a non-numeric or
            // negative value throws in uint.Parse. The string casts for Username and Description
            // yield null when those elements are absent.
            this.Changelist = uint.Parse(xmlTriggerElem.Element("Changelist").Value);
            this.Username = (String)xmlTriggerElem.Element("Username");
            this.Description = (String)xmlTriggerElem.Element("Description");
            this.MonitoredPaths = Job.ReadList(xmlTriggerElem, "MonitoredPaths");
            return (true);
        }
    } // ChangelistTrigger

    /// <summary>
    /// Trigger from a user's request.
    /// </summary>
    [DataContract]
    public class UserRequestTrigger : FilesTrigger, IUserRequestTrigger
    {
        [DataMember]
        public String Username { get; set; }

        [DataMember]
        public String Description { get; set; }

        [DataMember]
        public String Command { get; set; }

        public UserRequestTrigger()
            : base()
        {
        }

        /// <summary>
        /// A null files sequence becomes empty in the base. Command is not set by this constructor
        /// and stays null until it is assigned or deserialised.
        /// </summary>
        public UserRequestTrigger(String username, IEnumerable<String> files, Guid triggerId = default(Guid),
            DateTime triggeredAt = default(DateTime), String description = "")
            : base(files, triggerId, triggeredAt)
        {
            this.Username = username;
            this.Description = description;
        }

        public override XElement Serialise()
        {
            XElement xmlElem = base.Serialise();
            // A null Username, Description or Command is written as an empty element and reads
            // back as an empty string, not null.
            xmlElem.Add(new XElement("Username", this.Username), new XElement("Description", this.Description),
                new XElement("Command", this.Command));
            return (xmlElem);
        }

        public override bool Deserialise(XElement xmlTriggerElem)
        {
            base.Deserialise(xmlTriggerElem);
            this.Username = (String)xmlTriggerElem.Element("Username");
            this.Description = (String)xmlTriggerElem.Element("Description");
            this.Command = (String)xmlTriggerElem.Element("Command");
            return (true);
        }
    } // UserRequestTrigger

    /// <summary>
    /// Trigger on a schedule: from Start to End every Interval.
    /// </summary>
    [DataContract]
    public class TimedTrigger : FilesTrigger, IHasCommand
    {
        [DataMember]
        public String Name { get; set; }

        [DataMember]
        public DateTime Start { get; set; }

        [DataMember]
        public DateTime End { get; set; }

        [DataMember]
        public TimeSpan Interval { get; set; }

        [DataMember]
        public String Command { get; set; }

        public TimedTrigger()
            : base()
        {
        }

        /// <summary>
        /// No trigger time is passed, so the base stamps the current UTC time. Start, End and
        /// Interval are stored exactly as given.
        /// </summary>
        public TimedTrigger(String name, DateTime start, DateTime end, TimeSpan interval, IEnumerable<String> files, uint changelist,
            Guid triggerId = default(Guid))
            : base(files, triggerId)
        {
            this.Name = name;
            this.Start = start;
            this.End = end;
            this.Interval = interval;
        }

        public override XElement Serialise()
        {
            XElement xmlElem = base.Serialise();
            // Interval goes through XElement's TimeSpan conversion as an XML duration (90 minutes
            // becomes PT1H30M), which the TimeSpan cast in Deserialise reads back.
            xmlElem.Add(new XElement("Name", this.Name), new XElement("Start", this.Start.ToString("o")),
                new XElement("End", this.End.ToString("o")), new XElement("Interval", this.Interval), new XElement("Command", this.Command));
            return (xmlElem);
        }

        public override bool Deserialise(XElement xmlTriggerElem)
        {
            base.Deserialise(xmlTriggerElem);
            this.Name = (String)xmlTriggerElem.Element("Name");
            this.Start = Job.ReadDate(xmlTriggerElem, "Start");
            this.End = Job.ReadDate(xmlTriggerElem, "End");
            // A missing Interval element makes the TimeSpan cast throw. Start and End are read
            // through Job.ReadDate.
            this.Interval = (TimeSpan)xmlTriggerElem.Element("Interval");
            this.Command = (String)xmlTriggerElem.Element("Command");
            return (true);
        }
    } // TimedTrigger

    /// <summary>
    /// Trigger made of several triggers.
    /// </summary>
    [DataContract]
    public class MultiTrigger : TriggerBase, IMultiTrigger
    {
        [DataMember]
        public IEnumerable<ITrigger> Triggers { get; set; }

        /// <summary>
        /// Starts as an empty group with a fresh id and the current time.
        /// </summary>
        public MultiTrigger()
            : base(Guid.Empty, default(DateTime))
        {
            this.Triggers = new List<ITrigger>();
        }

        public MultiTrigger(IEnumerable<ITrigger> triggers, Guid triggerId = default(Guid), DateTime triggeredAt = default(DateTime))
            : base(triggerId, triggeredAt)
        {
            // Copied into a list, so the group's members are fixed at construction.
            this.Triggers = triggers.ToList();
        }

        public override XElement Serialise()
        {
            XElement xmlElem = base.Serialise();
            // Each member writes itself, so nested groups and every subclass keep their own type
            // attribute and elements.
            xmlElem.Add(new XElement("Triggers", this.Triggers.Select(t => t.Serialise())));
            return (xmlElem);
        }

        public override bool Deserialise(XElement xmlTriggerElem)
        {
            base.Deserialise(xmlTriggerElem);
            XElement xmlTriggers = xmlTriggerElem.Element("Triggers");
            // Members are rebuilt through TriggerFactory.Create. Any that come back null are
            // dropped, so the group can end up smaller than what was written. A missing Triggers
            // element gives an empty group.
            this.Triggers = (null == xmlTriggers) ? new List<ITrigger>() :
                xmlTriggers.Elements().Select(TriggerFactory.Create).Where(t => t != null).ToList();
            return (true);
        }
    } // MultiTrigger

    /// <summary>
    /// Creates a trigger from its XML.
    /// </summary>
    public static class TriggerFactory
    {
        public static ITrigger Create(XElement xmlTriggerElem)
        {
            // A null from Instantiate is returned as it is. A trigger whose Deserialise returns
            // false is dropped and null is returned instead, and exceptions from Deserialise
            // propagate to the caller.
            ITrigger trigger = SerialisableFactory.Instantiate<ITrigger>(xmlTriggerElem);
            if (null != trigger && !trigger.Deserialise(xmlTriggerElem))
                return (null);
            return (trigger);
        }
    } // TriggerFactory

    /// <summary>
    /// What a trigger names, whatever its kind.
    /// </summary>
    public static class TriggerHelper
    {
        /// <summary>
        /// The files of a trigger (of all its triggers for a multi-trigger); none for a null trigger.
        /// </summary>
        public static IEnumerable<String> TriggeringFiles(this ITrigger trigger)
        {
            // IMultiTrigger is tested first, and ToList evaluates the recursion at once. A null
            // trigger fails every type test and yields nothing. For example, a group of a
            // changelist trigger with files [a, b] and a files trigger with [b, c] gives [a, b,
            // c].
            if (trigger is IMultiTrigger)
                return (((IMultiTrigger)trigger).Triggers.SelectMany(t => TriggeringFiles(t)).Distinct().ToList());
            if (trigger is IFilesTrigger)
                return (((IFilesTrigger)trigger).Files ?? Enumerable.Empty<String>());
            return (Enumerable.Empty<String>());
        }

        /// <summary>
        /// The changelist numbers of a trigger (of all its triggers for a multi-trigger).
        /// </summary>
        public static IEnumerable<uint> ChangelistNumbers(this ITrigger trigger)
        {
            if (trigger is IMultiTrigger)
                return (((IMultiTrigger)trigger).Triggers.SelectMany(t => ChangelistNumbers(t)).Distinct().ToList());
            // A changelist trigger always yields its one number, even when that number is 0. For
            // example, the group above gives just that trigger's number.
            if (trigger is IChangelistTrigger)
                return (new uint[] { ((IChangelistTrigger)trigger).Changelist });
            return (Enumerable.Empty<uint>());
        }

        /// <summary>
        /// The descriptions of a trigger's changes or requests (of all its triggers for a multi-trigger).
        /// </summary>
        public static IEnumerable<String> Descriptions(this ITrigger trigger)
        {
            // Unlike the other helpers, descriptions are not de-duplicated, so two changes with
            // the same text list it twice, and null descriptions are kept.
            if (trigger is IMultiTrigger)
                return (((IMultiTrigger)trigger).Triggers.SelectMany(t => Descriptions(t)).ToList());
            if (trigger is IChangelistTrigger)
                return (new String[] { ((IChangelistTrigger)trigger).Description });
            if (trigger is IUserRequestTrigger)
                return (new String[] { ((IUserRequestTrigger)trigger).Description });
            return (Enumerable.Empty<String>());
        }

        /// <summary>
        /// The users behind a trigger's changes or requests (of all its triggers for a multi-trigger).
        /// </summary>
        public static IEnumerable<String> Usernames(this ITrigger trigger)
        {
            // Names are de-duplicated across a group's members, and a null username is kept as an
            // entry. A changelist trigger is matched before the user-request test.
            if (trigger is IMultiTrigger)
                return (((IMultiTrigger)trigger).Triggers.SelectMany(t => Usernames(t)).Distinct().ToList());
            if (trigger is IChangelistTrigger)
                return (new String[] { ((IChangelistTrigger)trigger).Username });
            if (trigger is IUserRequestTrigger)
                return (new String[] { ((IUserRequestTrigger)trigger).Username });
            return (Enumerable.Empty<String>());
        }
    } // TriggerHelper
} // LORVIVIO.Pipeline.Automation.Common.Triggers namespace
