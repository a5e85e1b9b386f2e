using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace LORVIVIO.Pipeline.Automation.Common.Triggers
{
    /// <summary>
    /// What caused a job: a submitted changelist, a set of files, a user's request or a schedule.
    /// </summary>
    public interface ITrigger
    {
        Guid TriggerId { get; }
        DateTime TriggeredAt { get; }
        XElement Serialise();
        bool Deserialise(XElement xmlTriggerElem);
    } // ITrigger

    /// <summary>
    /// A trigger naming files.
    /// </summary>
    public interface IFilesTrigger : ITrigger
    {
        IEnumerable<String> Files { get; }
    } // IFilesTrigger

    /// <summary>
    /// A trigger from a submitted changelist.
    /// </summary>
    public interface IChangelistTrigger : IFilesTrigger
    {
        uint Changelist { get; }
        String Username { get; }
        String Description { get; }
        IEnumerable<String> MonitoredPaths { get; }
    } // IChangelistTrigger

    /// <summary>
    /// A trigger that carries a command line (named build options, "name=value" separated by spaces).
    /// </summary>
    public interface IHasCommand
    {
        String Command { get; }
    } // IHasCommand

    /// <summary>
    /// A trigger from a user's request.
    /// </summary>
    public interface IUserRequestTrigger : IFilesTrigger, IHasCommand
    {
        String Username { get; }
        String Description { get; }
    } // IUserRequestTrigger

    /// <summary>
    /// A trigger made of several triggers (for jobs that combine others).
    /// </summary>
    public interface IMultiTrigger : ITrigger
    {
        IEnumerable<ITrigger> Triggers { get; }
    } // IMultiTrigger
} // LORVIVIO.Pipeline.Automation.Common.Triggers namespace
