using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Pipeline.Automation.Common.Services.Messages
{
    /// <summary>
    /// Why a server or worker shuts down; the flags map onto the launcher's exit codes.
    /// </summary>
    [Flags]
    [DataContract]
    public enum ShutdownType
    {
        [EnumMember] None = 0,
        [EnumMember] ConsoleKill = 1 << 0,
        [EnumMember] Resume = 1 << 1,
        [EnumMember] HeadUpdated = 1 << 2,
        [EnumMember] LabelUpdated = 1 << 3,
        [EnumMember] ConfigUpdated = 1 << 4,
        [EnumMember] ContentUpdated = 1 << 5,
        [EnumMember] CleanRequested = 1 << 6,
    }
} // LORVIVIO.Pipeline.Automation.Common.Services.Messages namespace
