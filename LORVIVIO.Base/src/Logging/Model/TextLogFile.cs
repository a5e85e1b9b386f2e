/*
 * Parses a plain-text log from a stream into LogMessage entries. The constructor reads line by
 * line: every line matching MessageRegex starts a new message, and the lines up to the next match
 * are kept as its continuation. Each finished group goes to ProcessLines. ProcessLines pulls
 * fields from the header's named groups, joins the continuation lines onto the message text and
 * adds the result to Messages, subject to the load options.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using LORVIVIO.Base.Extensions;

namespace LORVIVIO.Base.Logging.Model
{
    internal class TextLogFile : LogFile
    {
        #region Constants

        /// <summary>
        /// A '|' delimited string of all the available log levels.
        /// </summary>
        private static readonly String JoinedLogLevels = String.Join("|", Enum.GetNames(typeof(LogLevel)));

        /// <summary>
        /// The compiled log message regex.
        /// </summary>
        private static readonly Regex MessageRegex = new Regex(
            @"^\[(?'timestamp'\d+)\] ((?'level'" + JoinedLogLevels + @"): )?(<(?'task'\d+)> |<(?'thread'.*?)> )?(\[(?'sysctx'[^|]*?)\|?(?'msgctx'[^|]*?)\|?(?'profileId'[0-9a-fA-F]{8}[-]?([0-9a-fA-F]{4}[-]?){3}[0-9a-fA-F]{12})?\] )?(\{(?'code'[A-Z]{2,5}\d{4})\} )?(?'message'.*)?",
            RegexOptions.Multiline | RegexOptions.Compiled);
        #endregion // Constants

        #region Constructor(s)

        /// <summary>
        /// Initialises a new instance of the <see cref="TextLogFile"/> class.
        /// </summary>
        internal TextLogFile(Stream stream, LogFileLoadOptions loadOptions)
        {
            using (TextReader reader = new StreamReader(stream))
            {
                String line = null;
                IList<String> allLines = new List<String>();
                Match messageMatch = null;

                while ((line = reader.ReadLine()) != null)
                {
                    Match match = MessageRegex.Match(line);
                    if (match.Success)
                    {
                        // Flushes the group collected so far before the new header starts its own.
                        // Lines read before the first header go out with a null match and are
                        // discarded.
                        this.ProcessLines(messageMatch, allLines, loadOptions);
                        allLines.Clear();
                        messageMatch = match;
                    }

                    // The header line itself is stored as well, which is why ProcessLines skips
                    // the first line when it appends continuation text.
                    allLines.Add(line);
                }

                // The last group has no following header to trigger it, so it is flushed here once
                // the stream is exhausted.
                this.ProcessLines(messageMatch, allLines, loadOptions);
            }
        }
        #endregion // Constructor(s)

        #region Private Methods

        private void ProcessLines(Match match, IList<String> lines, LogFileLoadOptions loadOptions)
        {
            if (match == null || !match.Success || lines.None())
            {
                return;
            }

            DateTime timestampParsed;
            LogLevel level = LogLevel.Info;
            Guid? profileId = null;
            String systemContext = null;
            String messageContext = null;
            MessageCode code = null;
            String message = null;
            String threadInfo = null;
            Int32? taskId = null;

            Int64 timestamp;
            if (Int64.TryParse(match.Groups["timestamp"].Value, out timestamp))
            {
                // The digits are read as DateTime ticks. A value too large for Int64 fails
                // TryParse and falls back to DateTime.MinValue.
                timestampParsed = new DateTime(timestamp);
            }
            else
            {
                timestampParsed = DateTime.MinValue;
            }

            Group levelGroup = match.Groups["level"];
            if (levelGroup.Success)
            {
                // Info remains the level when the header has no level part.
                Enum.TryParse(levelGroup.Value, out level);
            }

            Group profileIdGroup = match.Groups["profileId"];
            if (profileIdGroup.Success)
            {
                Guid guid;
                if (Guid.TryParse(profileIdGroup.Value, out guid))
                {
                    profileId = guid;
                }
            }

            Group taskIdGroup = match.Groups["task"];
            if (taskIdGroup.Success)
            {
                Int32 guid;
                if (Int32.TryParse(taskIdGroup.Value, out guid))
                {
                    taskId = guid;
                }
            }

            Group threadGroup = match.Groups["thread"];
            if (threadGroup.Success)
            {
                threadInfo = threadGroup.Value;
            }

            Group systemContextGroup = match.Groups["sysctx"];
            if (systemContextGroup.Success)
            {
                // Empty captures are left as null, so an empty part and a missing part are treated
                // the same.
                if (systemContextGroup.Value != String.Empty)
                {
                    systemContext = systemContextGroup.Value;
                }
            }

            Group messageContextGroup = match.Groups["msgctx"];
            if (messageContextGroup.Success)
            {
                if (messageContextGroup.Value != String.Empty)
                {
                    messageContext = messageContextGroup.Value;
                }
            }

            Group codeGroup = match.Groups["code"];
            if (codeGroup.Success)
            {
                MessageCode.TryParse(codeGroup.Value, out code);
            }

            Group messageGroup = match.Groups["message"];
            if (messageGroup.Success)
            {
                if (messageGroup.Value != String.Empty)
                {
                    message = messageGroup.Value;
                }
            }

            // If multiple lines we append the extra messages to the core message
            if (lines.Count > 1)
            {
                // Example: lines "[5] Info: first" and "second" produce "first", a newline, then
                // "second". If the header had no message text, the result starts with the newline,
                // because a null string concatenates as empty.
                message += Environment.NewLine + String.Join(Environment.NewLine, lines.Skip(1));
            }

            LogMessage logMessage = new LogMessage(level, messageContext, message, code, timestampParsed, systemContext, threadInfo, taskId, profileId);

            // The level filter is applied after parsing, so filtered messages are still fully
            // parsed. Messages past MaxMessageCount are not added.
            if (this.Messages.Count < loadOptions.MaxMessageCount &&
                (loadOptions.RestrictToLevels == null ||
                Enumerable.Contains(loadOptions.RestrictToLevels, logMessage.Level)))
            {
                this.Messages.Add(logMessage);
            }
        }
        #endregion // Private Methods
    } // TextLogFile
} // LORVIVIO.Base.Logging.Model
