using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Pipeline.Automation.Common.Jobs
{
    /// <summary>
    /// State of a job through its life on the server and the workers.
    /// </summary>
    [DataContract]
    public enum JobState
    {
        [EnumMember] Pending,
        [EnumMember] Assigned,
        [EnumMember] Processing,
        [EnumMember] Completed,
        [EnumMember] Errors,
        [EnumMember] Skipped,
        [EnumMember] SkippedConsumed,
        [EnumMember] Consumed,
        [EnumMember] Aborted,
        [EnumMember] Abandoned,
        [EnumMember] Archived,
        [EnumMember] ClientError,
        [EnumMember] TimedOut,
        [EnumMember] Waiting,
        [EnumMember] Added,
        [EnumMember] Errored,
        [EnumMember] Failed,
        [EnumMember] Finished,
        [EnumMember] Success,
    }

    /// <summary>
    /// Priority of a job in its task's queue.
    /// </summary>
    [DataContract]
    public enum JobPriority
    {
        [EnumMember] Low,
        [EnumMember] Normal,
        [EnumMember] High,
    }

    /// <summary>
    /// Orders job priorities highest first, so the queue hands out high priority jobs before others.
    /// </summary>
    public class JobPriorityComparer : IComparer<JobPriority>
    {
        public int Compare(JobPriority x, JobPriority y)
        {
            return (((int)y).CompareTo((int)x));
        }
    } // JobPriorityComparer
} // LORVIVIO.Pipeline.Automation.Common.Jobs namespace
