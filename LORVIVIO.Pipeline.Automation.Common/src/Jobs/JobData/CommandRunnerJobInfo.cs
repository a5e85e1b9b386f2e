/*
 * Describes one command of a command runner job and moves it to and from XML. Serialise writes a
 * CommandInfo element with one child per field, and Deserialize reads each field back through
 * Read, which accepts either a child element or an attribute.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace LORVIVIO.Pipeline.Automation.Common.Jobs.JobData
{
    /// <summary>
    /// One command of a command-runner job: the program, its arguments and the patterns that mark errors and
    /// warnings in its output.
    /// </summary>
    [DataContract]
    public class CommandRunnerJobInfo
    {
        [DataMember]
        public String Command { get; set; }

        [DataMember]
        public String Args { get; set; }

        [DataMember]
        public String ErrorRegex { get; set; }

        [DataMember]
        public String WarningRegex { get; set; }

        public CommandRunnerJobInfo()
        {
        }

        public CommandRunnerJobInfo(String command, String args, String errorRegex = null, String warningRegex = null)
        {
            this.Command = command;
            this.Args = args;
            this.ErrorRegex = errorRegex;
            this.WarningRegex = warningRegex;
        }

        public XElement Serialise()
        {
            // Null fields become empty elements, which Read turns back into null, so a null regex
            // survives the round trip.
            return (new XElement("CommandInfo",
                new XElement("Command", this.Command),
                new XElement("Args", this.Args),
                new XElement("ErrorRegex", this.ErrorRegex),
                new XElement("WarningRegex", this.WarningRegex)));
        }

        /// <summary>
        /// Read from a "CommandInfo" element (or a task's command element with the same children or attributes).
        /// </summary>
        public void Deserialize(XElement xmlCommand)
        {
            this.Command = Read(xmlCommand, "Command");
            this.Args = Read(xmlCommand, "Args");
            this.ErrorRegex = Read(xmlCommand, "ErrorRegex");
            this.WarningRegex = Read(xmlCommand, "WarningRegex");
        }

        public override String ToString()
        {
            // With no arguments the command alone is returned, with no trailing space; Command
            // "make" and Args "all" give "make all".
            return (String.IsNullOrEmpty(this.Args) ? this.Command : String.Format("{0} {1}", this.Command, this.Args));
        }

        private static String Read(XElement xmlElem, String name)
        {
            XElement child = xmlElem.Element(name);
            // A child element wins over an attribute of the same name, and an empty child yields
            // null.
            if (null != child)
                return (String.IsNullOrEmpty(child.Value) ? null : child.Value);
            // The exact attribute name is tried first, then its lower-case form, so "args" also
            // matches. An empty attribute value is returned as is, not as null.
            XAttribute attr = xmlElem.Attribute(name) ?? xmlElem.Attribute(name.ToLowerInvariant());
            return ((null != attr) ? attr.Value : null);
        }
    } // CommandRunnerJobInfo
} // LORVIVIO.Pipeline.Automation.Common.Jobs.JobData namespace
