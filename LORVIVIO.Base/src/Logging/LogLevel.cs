using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using LORVIVIO.Base.Attributes;

namespace LORVIVIO.Base.Logging
{
    /// <summary>
    /// Different level a log entry can be set to. Numbers indicate severity, the smaller the
    /// severe the log entry.
    /// </summary>
    [DataContract]
    public enum LogLevel
    {
        /// <summary>
        /// Tool Exception that is unexpected.
        /// </summary>
        [XmlConstant("tool_exception"), FieldDisplayName("Exception")]
        [DisplayIcon("pack://application:,,,/LORVIVIO.Base;component/Resources/exception16.png")]
        [EnumMember]
        ToolException,

        /// <summary>
        /// General tool error that the user most likely did not take into account.
        /// 
        /// Note: This type of log messages are hidden as they should only be used inside the
        /// log library and not shown to users.
        /// </summary>
        [Browsable(false), XmlConstant("tool_error")]
        [DisplayIcon("pack://application:,,,/LORVIVIO.Base;component/Resources/error16cyan.png")]
        [EnumMember]
        ToolError,

        /// <summary>
        /// Errors that can be handled at the top level.
        /// </summary>
        [XmlConstant("error"), FieldDisplayName("Error")]
        [DisplayIcon("pack://application:,,,/LORVIVIO.Base;component/Resources/error16cyan.png")]
        [EnumMember]
        Error,

        /// <summary>
        /// Warning: something that is generally wrong but can be handled.
        /// </summary>
        [XmlConstant("warning"), FieldDisplayName("Warning")]
        [DisplayIcon("pack://application:,,,/LORVIVIO.Base;component/Resources/warning16cyan.png")]
        [EnumMember]
        Warning,

        /// <summary>
        /// Confirmation Messages: When things are confirmed they should be logged for user QA.
        /// </summary>
        [XmlConstant("message"), FieldDisplayName("Info Message")]
        [DisplayIcon("pack://application:,,,/LORVIVIO.Base;component/Resources/information16.png")]
        [EnumMember]
        Info,

        /// <summary>
        /// Profile messages: Used to display progress of long running tasks.
        /// </summary>
        [XmlConstant("profile"), FieldDisplayName("Profile Message")]
        [DisplayIcon("pack://application:,,,/LORVIVIO.Base;component/Resources/profile16.png")]
        [EnumMember]
        Profile,

        /// <summary>
        /// Debug Messages: For general tool diagnostics.
        /// </summary>
        [XmlConstant("debug"), FieldDisplayName("Debug Message")]
        [DisplayIcon("pack://application:,,,/LORVIVIO.Base;component/Resources/debug16.png")]
        [EnumMember]
        Debug,

        /// <summary>
        /// Used inside the log library to trigger the end of a profile task. This hides the
        /// profile end entry and calculates the timings.
        /// </summary>
        [Browsable(false), XmlConstant("profile_end")]
        [DisplayIcon("pack://application:,,,/LORVIVIO.Base;component/Resources/profile16.png")]
        [EnumMember]
        ProfileEnd
    } // LogLevel
} // LORVIVIO.Base.Logging
