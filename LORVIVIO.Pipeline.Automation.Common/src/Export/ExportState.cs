using System;

namespace LORVIVIO.Pipeline.Automation.Common.Export
{
    /// <summary>
    /// State of one export process of a map export job.
    /// </summary>
    public enum ExportState
    {
        Unknown,
        Pending,
        Exporting,
        Completed,
        Failed,
    }
} // LORVIVIO.Pipeline.Automation.Common.Export namespace
