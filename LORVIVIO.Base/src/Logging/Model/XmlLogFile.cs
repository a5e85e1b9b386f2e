/*
 * Reads an XML log into LogMessage entries with a forward-only XmlReader. The root element
 * supplies the user and machine names. Each child element is a context whose name attribute
 * becomes the system context, and each grandchild is a message whose element name gives its level.
 * The constructor walks this tree, skipping levels that are not wanted and stopping once
 * MaxMessageCount messages are held. ParseMessage reads one message's attributes and text and
 * leaves the reader on the next sibling, which both loops depend on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using LORVIVIO.Base.Extensions;

namespace LORVIVIO.Base.Logging.Model
{
    internal sealed class XmlLogFile : LogFile
    {
        #region Constants

        /// <summary>
        /// Names of the attributes and elements in the format, shared within the assembly.
        /// </summary>
        internal const String XmlCodeAttr = "code";
        internal const String XmlContextAttr = "context";
        internal const String XmlContextElem = "context";
        internal const String XmlMachineAttr = "machine";
        internal const String XmlNameAttr = "name";
        internal const String XmlTaskAttr = "task";
        internal const String XmlThreadAttr = "thread";
        internal const String XmlProfileIdAttr = "profileId";
        internal const String XmlTimestampAttr = "timestamp";
        internal const String XmlTimestampTicksAttr = "timestamp_ticks";
        internal const String XmlRootElem = "ulog";
        #endregion // Constants

        #region Constructor(s)

        /// <summary>
        /// Initialises a new instance of the <see cref="XmlLogFile"/> class.
        /// </summary>
        internal XmlLogFile(Stream stream, LogFileLoadOptions loadOptions)
        {
            // The set of levels to keep: the restricted levels if given, otherwise every LogLevel
            // value, so the per-message check needs no null test.
            ISet<LogLevel> levels = new HashSet<LogLevel>();
            if (loadOptions.RestrictToLevels != null)
            {
                levels.AddRange(loadOptions.RestrictToLevels);
            }
            else
            {
                levels.AddRange((LogLevel[])Enum.GetValues(typeof(LogLevel)));
            }

            Boolean maxCountReached = false;

            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreWhitespace = true;

            // An empty seekable stream yields a file with no messages instead of a reader error.
            if (stream.CanSeek && stream.Length <= 0)
            {
                return;
            }

            using (XmlReader reader = XmlReader.Create(new StreamReader(stream, Encoding.UTF8), settings))
            {
                reader.MoveToContent();
                this.UserName = reader.GetAttribute(XmlNameAttr);
                this.MachineName = reader.GetAttribute(XmlMachineAttr);
                // Throws if the root element is not named ulog. Afterwards the reader sits on the
                // first context or on the root's end tag.
                reader.ReadStartElement(XmlRootElem);
                // MoveToContent skips non-content nodes. The loop ends at the root's end tag, at
                // end of input, or when the message limit is reached.
                while (reader.MoveToContent() == XmlNodeType.Element && !maxCountReached)
                {
                    String sysCon = reader.GetAttribute(XmlNameAttr);
                    // The default system context name is stored as null on messages.
                    if (sysCon == DefaultSystemContext)
                    {
                        sysCon = null;
                    }

                    // A self-closing context holds no messages and has no end tag to read, so it
                    // is skipped whole.
                    if (!reader.IsEmptyElement)
                    {
                        reader.ReadStartElement(XmlContextElem);
                        while (reader.MoveToContent() == XmlNodeType.Element && !maxCountReached)
                        {
                            LogLevel level = LogLevelUtils.GetLogLevelFromXmlElementName(reader.Name);
                            if (levels.Contains(level))
                            {
                                LogMessage message = this.ParseMessage(reader, sysCon);
                                this.Messages.Add(message);
                                // Checked after the Add, so with a positive limit the count stops
                                // exactly at MaxMessageCount.
                                if (this.Messages.Count >= loadOptions.MaxMessageCount)
                                {
                                    maxCountReached = true;
                                }
                            }
                            else
                            {
                                reader.Skip();
                            }
                        }

                        // Once the limit is reached, the remaining elements and end tags are left
                        // unread; the reader is disposed right after the loops.
                        if (!maxCountReached)
                        {
                            reader.ReadEndElement();
                        }
                    }
                    else
                    {
                        reader.Skip();
                    }
                }

                if (!maxCountReached && !reader.EOF)
                {
                    reader.ReadEndElement();
                }
            }
        }
        #endregion // Constructor(s)

        #region Private methods

        private LogMessage ParseMessage(XmlReader reader, String systemContext)
        {
            // Uses the same mapping the constructor used to filter, so the level here is the one
            // that was checked.
            LogLevel level = LogLevelUtils.GetLogLevelFromXmlElementName(reader.Name);
            String messageContext = reader.GetAttribute(XmlContextAttr);
            String thread = reader.GetAttribute(XmlThreadAttr);
            Int32? taskId = null;
            Int32 task;
            // A missing task attribute gives null, which TryParse rejects, leaving taskId null.
            if (Int32.TryParse(reader.GetAttribute(XmlTaskAttr), out task))
            {
                taskId = task;
            }

            Guid? profileId = null;
            String profileIdString = reader.GetAttribute(XmlProfileIdAttr);
            if (profileIdString != null)
            {
                Guid id;
                if (Guid.TryParse(profileIdString, out id))
                {
                    profileId = id;
                }
            }

            MessageCode messageCode = null;
            String codeString = reader.GetAttribute(XmlCodeAttr);
            if (codeString != null)
            {
                MessageCode.TryParse(codeString, out messageCode);
            }

            DateTime timestamp = DateTime.MinValue;
            String timestampTicksString = reader.GetAttribute(XmlTimestampTicksAttr);
            // Tick timestamps take precedence. The text timestamp is read only when the ticks
            // attribute is missing or empty, so an unparseable ticks value leaves
            // DateTime.MinValue without trying the text form.
            if (!String.IsNullOrEmpty(timestampTicksString))
            {
                Int64 ticks;
                if (Int64.TryParse(timestampTicksString, out ticks))
                {
                    timestamp = new DateTime(ticks);
                }
            }
            else
            {
                String timestampString = reader.GetAttribute(XmlTimestampAttr);
                if (!String.IsNullOrEmpty(timestampString))
                {
                    // On failure, TryParse sets timestamp to DateTime.MinValue, so the fallback is
                    // unchanged. Parsing uses the current culture.
                    DateTime.TryParse(timestampString, out timestamp);
                }
            }

            String logMessage = null;
            // Both branches move the reader past this message element, onto the next sibling or
            // the context's end tag, as the constructor's loop expects. A self-closing message
            // yields null text.
            if (!reader.IsEmptyElement)
            {
                logMessage = reader.ReadElementContentAsString();
            }
            else
            {
                reader.Skip();
            }

            return new LogMessage(level, messageContext, logMessage, messageCode, timestamp, systemContext, thread, taskId, profileId);
        }
        #endregion // Private methods
    } // XmlLogFile
} // LORVIVIO.Base.Logging.Model
