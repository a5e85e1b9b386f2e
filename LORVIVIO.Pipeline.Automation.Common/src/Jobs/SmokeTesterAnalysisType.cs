using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Pipeline.Automation.Common.Jobs
{
    /// <summary>
    /// How a smoke test's game run is analysed (the job's AnalysisType names one).
    /// </summary>
    [DataContract]
    public enum SmokeTesterAnalysisType
    {
        /// <summary>
        /// Collect the game's performance metrics for each test location.
        /// </summary>
        [EnumMember] Metrics,

        /// <summary>
        /// Keep a multiplayer session running on every target, relaunching games that end.
        /// </summary>
        [EnumMember] MpTest,

        /// <summary>
        /// Watch the game's output for its success and failure messages.
        /// </summary>
        [EnumMember] MonitorOutput,
    }
}
