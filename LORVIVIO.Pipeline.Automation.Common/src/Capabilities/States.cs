using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Pipeline.Automation.Common
{
    /// <summary>
    /// State of an automation worker.
    /// </summary>
    [DataContract]
    public enum WorkerState
    {
        [EnumMember] Unknown,
        [EnumMember] Idle,
        [EnumMember] Busy,
        [EnumMember] Offline,
    }
} // LORVIVIO.Pipeline.Automation.Common namespace
