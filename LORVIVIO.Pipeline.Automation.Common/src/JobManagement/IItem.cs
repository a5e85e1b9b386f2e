using System;
using System.Collections.Generic;

namespace LORVIVIO.Pipeline.Automation.Common.JobManagement
{
    /// <summary>
    /// Priority of a dispatch group or item (lower value dispatches first).
    /// </summary>
    public enum Priority
    {
        High,
        Normal,
        Standard,
        Low,
        Idle,
    }

    /// <summary>
    /// Kind of item a dispatch scheme names.
    /// </summary>
    public enum ItemType
    {
        Default,
        Path,
        Solution,
        ScriptProject,
        RegEx,
    }

    /// <summary>
    /// A build item of a dispatch group: its priority, commands to run around it and labels it contributes to.
    /// </summary>
    public interface IItem
    {
        Priority Priority { get; set; }
        IEnumerable<String> PrebuildCommands { get; set; }
        IEnumerable<String> PostbuildCommands { get; set; }
        IEnumerable<String> Labels { get; set; }
    } // IItem
} // LORVIVIO.Pipeline.Automation.Common.JobManagement namespace
