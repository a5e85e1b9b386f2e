using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Pipeline.Automation.Common.Jobs
{
    /// <summary>
    /// Build system a code build runs through.
    /// </summary>
    [DataContract]
    public enum BuildSystemType
    {
        [EnumMember] Incredibuild,
        [EnumMember] MSBuild,
        [EnumMember] DevEnv,
    }

    /// <summary>
    /// What a code build does with its solution.
    /// </summary>
    [DataContract]
    public enum BuildCommand
    {
        [EnumMember] Build,
        [EnumMember] Rebuild,
        [EnumMember] Clean,
    }

    /// <summary>
    /// Why a job submitted no changelist (the negative values a job result's submitted changelist number takes).
    /// </summary>
    public enum JobSubmissionState
    {
        NotSubmitted = -1,
        NothingToSubmit = -2,
        Consumed = -3,
        Failed = -4,
    }
} // LORVIVIO.Pipeline.Automation.Common.Jobs namespace
