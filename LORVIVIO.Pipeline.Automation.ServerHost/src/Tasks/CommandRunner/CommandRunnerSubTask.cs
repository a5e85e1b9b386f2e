/*
 * Reads one command runner entry from its XML element, once, in the constructor; all properties
 * stay fixed afterwards. Missing attributes become empty strings, and a missing or non-numeric
 * skipConsume becomes 0. Monitor paths are substituted through the branch environment. The
 * command, prebuild and postbuild children are each deserialised into CommandRunnerJobInfo
 * objects, and notify children become recipients whose rule defaults to "all".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.Pipeline.Automation.Common.Jobs.JobData;
using LORVIVIO.Pipeline.Automation.Common.Notifications;

namespace LORVIVIO.Pipeline.Automation.ServerHost.Tasks.CommandRunner
{
    /// <summary>
    /// One command of the command runner task, from a "task" element of a command file:
    /// &lt;task name="" machine="" skipConsume="" targetDir="" publishDir="" targetRegex=""&gt; with "monitor" (path),
    /// "command", "prebuild" and "postbuild" (Command, Args, ErrorRegex, WarningRegex) and "notify" (name, email,
    /// rule) children. Paths and directories may hold environment variables.
    /// </summary>
    public class CommandRunnerSubTask
    {
        #region Properties
        public CommandOptions Options { get; private set; }
        public String Name { get; private set; }
        public String Machine { get; private set; }
        public IList<String> MonitorPaths { get; private set; }
        public IEnumerable<CommandRunnerJobInfo> Commands { get; private set; }
        public IEnumerable<CommandRunnerJobInfo> PrebuildCommands { get; private set; }
        public IEnumerable<CommandRunnerJobInfo> PostBuildCommands { get; private set; }
        public IEnumerable<IEmailRecipient> Notifications { get; private set; }
        public String TargetDir { get; private set; }
        public String PublishDir { get; private set; }
        public String TargetRegex { get; private set; }
        public int SkipConsume { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        public CommandRunnerSubTask(CommandOptions options, XElement xmlTask)
        {
            this.Options = options;
            this.Name = Attribute(xmlTask, "name") ?? String.Empty;
            // Stored in lower case: "BUILD01" becomes "build01".
            this.Machine = (Attribute(xmlTask, "machine") ?? String.Empty).ToLower();
            this.TargetDir = Attribute(xmlTask, "targetDir") ?? String.Empty;
            this.PublishDir = Attribute(xmlTask, "publishDir") ?? String.Empty;
            this.TargetRegex = Attribute(xmlTask, "targetRegex") ?? String.Empty;
            int skipConsume;
            // TryParse fails on a null attribute as well as on text such as "two", leaving 0.
            this.SkipConsume = Int32.TryParse(Attribute(xmlTask, "skipConsume"), out skipConsume) ? skipConsume : 0;
            // The path attribute wins over the element's text, so <monitor path="a">b</monitor>
            // gives "a".
            this.MonitorPaths = xmlTask.Elements("monitor").Select(m => options.Branch.Environment.Subst(Attribute(m, "path") ?? m.Value)).ToList();
            this.Commands = ReadCommands(xmlTask, "command");
            this.PrebuildCommands = ReadCommands(xmlTask, "prebuild");
            this.PostBuildCommands = ReadCommands(xmlTask, "postbuild");
            // Name and email may be null when their attributes are missing; only the rule has a
            // default.
            this.Notifications = xmlTask.Elements("notify").Select(n => (IEmailRecipient)new NotificationRecipient(
                Attribute(n, "name"), Attribute(n, "email"), NotificationRecipient.NotifyStringToRule(Attribute(n, "rule") ?? "all"))).ToList();
        }
        #endregion // Constructor(s)

        #region Private Methods
        private static IEnumerable<CommandRunnerJobInfo> ReadCommands(XElement xmlTask, String name)
        {
            // ToList deserialises each child once, here, rather than on every enumeration of the
            // property.
            return (xmlTask.Elements(name).Select(c =>
            {
                CommandRunnerJobInfo info = new CommandRunnerJobInfo();
                info.Deserialize(c);
                return (info);
            }).ToList());
        }

        /// <summary>
        /// Returns null rather than empty for a missing attribute, so callers can tell absence
        /// apart and supply a default with ??.
        /// </summary>
        private static String Attribute(XElement xmlElem, String name)
        {
            XAttribute attr = xmlElem.Attribute(name);
            return ((null != attr) ? attr.Value : null);
        }
        #endregion // Private Methods
    } // CommandRunnerSubTask
} // LORVIVIO.Pipeline.Automation.ServerHost.Tasks.CommandRunner namespace
