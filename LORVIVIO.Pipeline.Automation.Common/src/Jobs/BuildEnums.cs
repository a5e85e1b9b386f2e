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
    /// <summary>
    /// Stages of a code build job; the values index the per-stage result arrays (0..4).
    /// </summary>
    public enum BuildStage
    {
        Invalid = -1,
        PreBuild = 0,
        MainBuild,
        Publish,
        PostBuild,
        Finalise,
    }

    /// <summary>
    /// Stages of a script build job; Count sizes the per-stage result arrays.
    /// </summary>
    public enum ScriptBuilderBuildStage
    {
        Invalid = -1,
        PreBuild = 0,
        MainBuild,
        PostBuild,
        Finalise,
        Count,
    }

    /// <summary>
    /// Stages of a command runner job; the values index the per-stage result arrays.
    /// </summary>
    public enum CommandStages
    {
        PreBuild = 0,
        MainBuild,
        Publish,
        PostBuild,
    }
} // LORVIVIO.Pipeline.Automation.Common.Jobs namespace
