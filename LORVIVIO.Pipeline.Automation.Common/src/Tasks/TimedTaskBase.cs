/*
 * Runs a task on a repeating schedule read from an XML file of TimedTrigger elements, and keeps
 * its queued jobs in an XML state file. Update, which subclasses cannot override, reloads the
 * triggers through LoadTimedTasks and takes the first due event. It then calls ExecuteTimedTask
 * and replaces that event with the trigger's next one from GetNextScheduledTime. TimedTriggers and
 * TimedTaskSchedule.Events are changed through casts to List, so they must remain the lists
 * created in the constructor. Load and Save read and write the same Task/Jobs layout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.XPath;
using LORVIVIO.Configuration;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using System.Xml.Linq;
using LORVIVIO.Pipeline.Automation.Common.Triggers;

namespace LORVIVIO.Pipeline.Automation.Common.Tasks
{
    /// <summary>
    /// Subclasses supply the trigger file path and the work done for each event. Scheduling and
    /// state persistence are handled here.
    /// </summary>
    public abstract class TimedTaskBase : TaskBase, ITimedTask
    {

        /// <summary>
        /// Gets the list of triggers for the task.
        /// </summary>
        public IEnumerable<TimedTrigger> TimedTriggers { get; private set; }

        public TimedTaskSchedule TimedTaskSchedule { get; private set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="description"></param>
        /// <param name="role"></param>
        public TimedTaskBase(String name, String description, CapabilityType role, CommandOptions options)
            : base(name, description, role, options)
        {
            TimedTriggers = new List<TimedTrigger>();
            TimedTaskSchedule = new TimedTaskSchedule();
        }

        /// <summary>
        /// Load the timed tasks.
        /// </summary>
        public virtual void LoadTimedTasks()
        {
            // Changes are collected in local lists and applied only after the whole file has
            // parsed. An exception while reading therefore leaves the current triggers and events
            // unchanged.
            List<TimedTrigger> newTriggers = new List<TimedTrigger>();
            List<TimedTaskEvent> timedTaskEvents = new List<TimedTaskEvent>();

            //Keep track of existing timed triggers not found in the file.
            List<TimedTrigger> existingTimedTriggers = new List<TimedTrigger>();
            String timedTasksFile = GetTimedTasksFile();
            if (File.Exists(timedTasksFile))
            {
                try
                {
                    XDocument timedTasks = XDocument.Load(timedTasksFile);
                    foreach (XElement taskElement in timedTasks.Descendants("TimedTrigger"))
                    {
                        string name = taskElement.Attribute("name").Value;
                        // A missing name, start or interval attribute makes Attribute return null
                        // and throws, which the catch below logs. The end attribute is optional
                        // and defaults to DateTime.MaxValue, meaning the trigger never expires.
                        DateTime start = Convert.ToDateTime(taskElement.Attribute("start").Value);
                        DateTime end = DateTime.MaxValue;
                        if (taskElement.Attribute("end") != null)
                        {
                            end = Convert.ToDateTime(taskElement.Attribute("end").Value);
                        }
                        // A trigger whose end has passed counts as absent from the file, so an
                        // already loaded trigger with that name is removed below.
                        if (end >= DateTime.UtcNow)
                        {
                            // The interval is given in hours and may be fractional: "0.5" gives 30
                            // minutes.
                            TimeSpan interval = TimeSpan.FromHours(Convert.ToDouble(taskElement.Attribute("interval").Value));
                            TimedTrigger timedTrigger = new TimedTrigger(name, start, end, interval, null, 0);
                            // Triggers are matched by name only. A loaded trigger keeps its
                            // original start, end and interval even if the file changes them, and
                            // only names not yet loaded get a trigger and a first event.
                            if (TimedTriggers.Where(t => t.Name == name).Count() == 0)
                            {
                                newTriggers.Add(timedTrigger);
                                timedTaskEvents.Add(new TimedTaskEvent(TimedTaskBase.GetNextScheduledTime(timedTrigger), timedTrigger));
                            }
                            // Every live trigger in the file is recorded, new or not, so the
                            // removal pass can tell which loaded triggers have disappeared.
                            existingTimedTriggers.Add(timedTrigger);
                        }
                    }

                    List<TimedTrigger> removeTimedTriggers = new List<TimedTrigger>();
                    foreach (TimedTrigger tt in TimedTriggers)
                    {
                        // Removals are collected first and applied afterwards, because
                        // TimedTriggers cannot be changed while it is being enumerated.
                        if (0 >= existingTimedTriggers.Where(at => at.Name == tt.Name).Count())
                        {
                            removeTimedTriggers.Add(tt);
                        }
                    }

                    foreach (TimedTrigger timedTrigger in removeTimedTriggers)
                    {
                        (TimedTriggers as List<TimedTrigger>).Remove(timedTrigger);

                        this.TimedTaskSchedule.Events.Where(te => (te.TimedTrigger == timedTrigger) && (te.ActualTime == DateTime.MinValue));
                    }

                    // Add new events and triggers
                    (this.TimedTaskSchedule.Events as List<TimedTaskEvent>).AddRange(timedTaskEvents);
                    (TimedTriggers as List<TimedTrigger>).AddRange(newTriggers);
                }
                catch (Exception ex)
                {
                    Log.ExceptionCtx(LOG_CTX, ex, "Exception loading timed tasks from {0}", timedTasksFile);
                }
            }
            else
            {
                // Without the file, no triggers are added or removed, so previously loaded
                // triggers stay scheduled.
                Log.ErrorCtx(LOG_CTX, "Error loading timed task data.  No tasks will execute.");
            }
        }

        /// <summary>
        /// Return task status.
        /// </summary>
        /// <returns></returns>
        public override TaskStatus Status()
        {
            return (new TaskStatus(this));
        }

        /// <summary>
        /// Load task state.
        /// </summary>
        public override void Load()
        {
            Log.MessageCtx(LOG_CTX, "Loading state from {0}.", Filename);
            try
            {
                // A missing state file is not an error, and the job queue is left unchanged.
                if (!File.Exists(Filename))
                    return; // No state to load, okay.

                XDocument xmlDoc = XDocument.Load(Filename);
                // First throws if the root has no type attribute. The catch logs it, and no jobs
                // are loaded.
                String type = ((System.Collections.IEnumerable)xmlDoc.Root.XPathEvaluate("/Task/@type")).Cast<XAttribute>().First().Value;

                // Deserialise Jobs
                IEnumerable<XElement> jobDataElems = xmlDoc.Root.XPathSelectElements("/Task/Jobs/Job");
                foreach (XElement element in jobDataElems)
                {
                    // Elements for which the factory returns null are skipped. The logged count
                    // covers the whole queue, including jobs already in it.
                    IJob job = JobFactory.Create(element);
                    if (null != job)
                    {
                        m_Jobs.Enqueue(job.Priority, job);
                    }
                }
                Log.MessageCtx(LOG_CTX, "\t{0} jobs loaded from state data.", m_Jobs.Count);
            }
            catch (Exception ex)
            {
                Log.ExceptionCtx(LOG_CTX, ex, "Error deserialising status from disk: {0}.", Filename);
            }
        }

        /// <summary>
        /// Save task state.
        /// </summary>
        public override void Save()
        {
            Log.MessageCtx(LOG_CTX, "Saving state to {0}.", Filename);
            try
            {
                // Writes the layout that Load reads back: a Task root with the name and runtime
                // type name, and one serialised element per job under Jobs.
                XDocument xmlDoc = new XDocument(
                    new XDeclaration("1.0", "UTF-8", "yes"),
                    new XElement("Task",
                        new XAttribute("name", this.Name),
                        new XAttribute("type", this.GetType().Name),
                        new XElement("Jobs", this.Jobs.Select(j => j.Serialise()))
                    ) );

                // Make sure destination directory exists.
                String dir = Path.GetDirectoryName(Filename);
                // The directory is created first so the save succeeds on a new output path. Any
                // failure is logged, not thrown.
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                // Write the file out to disk.
                xmlDoc.Save(this.Filename);
            }
            catch (Exception ex)
            {
                Log.ExceptionCtx(LOG_CTX, ex, "Error serialising status to disk: {0}.", Filename);
            }
        }

        /// <summary>
        /// Update the task.
        /// </summary>
        public sealed override void Update()
        {
            // Reload the timed triggers.
            LoadTimedTasks();

            // Null means no event is due, so nothing runs on this pass. If ExecuteTimedTask
            // throws, the event is not replaced.
            TimedTaskEvent timedTask = GetNextTimedTaskEvent();
            if (null == timedTask)
            {
                return;
            }

            // Execute the actual task
            ExecuteTimedTask(timedTask);

            // Add another event based on the trigger.
            (TimedTaskSchedule.Events as List<TimedTaskEvent>).Remove(timedTask);
            (TimedTaskSchedule.Events as List<TimedTaskEvent>).Add(new TimedTaskEvent(GetNextScheduledTime(timedTask.TimedTrigger), timedTask.TimedTrigger));
        }

        /// <summary>
        /// Scans triggers in list order and returns the first due event: one scheduled before now,
        /// still without an ActualTime, and whose trigger end is in the future. When several
        /// triggers are due, the earlier-listed one wins.
        /// </summary>
        private TimedTaskEvent GetNextTimedTaskEvent()
        {
            foreach (TimedTrigger trigger in TimedTriggers)
            {
                TimedTaskEvent taskEvent =
                    TimedTaskSchedule.Events.
                    Where(e => e.TimedTrigger == trigger && DateTime.UtcNow > e.ScheduledTime &&
                        trigger.End > DateTime.UtcNow && e.ActualTime == DateTime.MinValue).
                    Select(e => e).FirstOrDefault();

                if (null != taskEvent)
                {
                    return taskEvent;
                }
            }
            return null;
        }

        /// <summary>
        /// Retrieve timed tasks file.
        /// </summary>
        /// <returns></returns>
        public abstract String GetTimedTasksFile();

        /// <summary>
        /// Execute timed task.
        /// </summary>
        /// <param name="timedTaskEvent"></param>
        public abstract void ExecuteTimedTask(TimedTaskEvent timedTaskEvent);

        protected static DateTime GetNextScheduledTime(TimedTrigger timedTrigger)
        {
            // Before the trigger's start time, the start itself is the next scheduled time.
            TimeSpan timeElapsed = DateTime.UtcNow - timedTrigger.Start;
            if (timeElapsed < TimeSpan.Zero)
            {
                return timedTrigger.Start;
            }

            // percentage of how far we are into the current interval.
            double percentageComplete = ((double)timeElapsed.Ticks % timedTrigger.Interval.Ticks) / timedTrigger.Interval.Ticks;

            // For example, with start 10:00, interval 3h and now 17:30, the elapsed time is 7.5h
            // and the remainder is 1.5h. The fraction is 0.5, so 1.5h remains and the next time is
            // 19:00. Exactly on a boundary the fraction is 0 and a full interval is added.
            TimeSpan timeRemainingForCurrentInterval =
                timedTrigger.Interval - TimeSpan.FromTicks((long)(percentageComplete * timedTrigger.Interval.Ticks));

            return DateTime.UtcNow + timeRemainingForCurrentInterval;
        }
    }

    public sealed class TimedTaskSchedule
    {
        /// <summary>
        /// The setter is public, but the casts in TimedTaskBase need this to remain a
        /// List&lt;TimedTaskEvent&gt;.
        /// </summary>
        public IList<TimedTaskEvent> Events { get; set; }
        public TimedTaskSchedule()
        {
            Events = new List<TimedTaskEvent>();
        }
    }

    public sealed class TimedTaskEvent
    {
        public DateTime ScheduledTime { get; private set; }
        /// <summary>
        /// DateTime.MinValue marks an event that has not run, and GetNextTimedTaskEvent only
        /// selects events that still hold it.
        /// </summary>
        public DateTime ActualTime { get; set; }
        public TimedTrigger TimedTrigger { get; private set; }
        public TimedTaskEvent(DateTime scheduledTime, TimedTrigger timedTrigger)
        {
            ScheduledTime = scheduledTime;
            ActualTime = DateTime.MinValue;
            TimedTrigger = timedTrigger;
        }
    }

    /// <summary>
    /// Timed task status.
    /// </summary>
    [DataContract(Namespace = "")]
    public class TimedTaskStatus : TaskStatus
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="task"></param>
        public TimedTaskStatus(ITask task)
            : base(task)
        {

        }
    }
} // LORVIVIO.Pipeline.Automation.Common.Tasks namespace
