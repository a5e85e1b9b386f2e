using System;
using System.Collections.Generic;
using System.Xml.Linq;
using LORVIVIO.Pipeline.Automation.Common.Triggers;

namespace LORVIVIO.Pipeline.Automation.Common.Jobs
{
    /// <summary>
    /// A unit of automation work, queued on a server task and processed by a worker.
    /// </summary>
    public interface IJob
    {
        Guid ID { get; }
        CapabilityType Role { get; }
        JobState State { get; set; }
        JobPriority Priority { get; set; }
        ITrigger Trigger { get; set; }
        DateTime CreatedAt { get; }
        DateTime ProcessedAt { get; set; }
        DateTime CompletedAt { get; set; }
        TimeSpan ProcessingTime { get; set; }
        String ProcessingHost { get; set; }
        Guid ConsumedByJobID { get; set; }
        String BranchName { get; set; }
        String ProjectName { get; set; }
        IEnumerable<String> PrebuildCommands { get; set; }
        IEnumerable<String> PostbuildCommands { get; set; }
        Object UserData { get; set; }
        IEnumerable<String> Labels { get; set; }

        XElement Serialise();
        bool Deserialise(XElement xmlJobElem);
    } // IJob

    /// <summary>
    /// The outcome of a job.
    /// </summary>
    public interface IJobResult
    {
        Guid JobId { get; }
        bool Succeeded { get; set; }

        XElement Serialise();
        bool Deserialise(XElement xmlJobResultElem);
    } // IJobResult
} // LORVIVIO.Pipeline.Automation.Common.Jobs namespace
