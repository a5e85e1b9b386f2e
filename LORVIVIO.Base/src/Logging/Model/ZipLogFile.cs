/*
 * Loads log messages from every entry of a zip archive, choosing each entry's format from its file
 * extension and appending results in entry order. Each entry is read in full with no message
 * limit; the archive-wide MaxMessageCount only stops reading further entries and then trims the
 * combined list. Disposing the archive also closes the stream passed in, so the caller must not
 * use that stream afterwards.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using LORVIVIO.Base.Extensions;

namespace LORVIVIO.Base.Logging.Model
{
    /// <summary>
    /// Represents a Log File object that represents a zip archive of log files.
    /// </summary>
    internal sealed class ZipLogFile : LogFile
    {
        internal ZipLogFile(Stream stream, LogFileLoadOptions loadOptions)
        {
            IEnumerable<LogMessage> logMessages = GetCombinedMessagesFromZipFile(stream, loadOptions);
            // Messages is the collection held by the base LogFile.
            Messages.AddRange(logMessages);
        }

        private static IEnumerable<LogMessage> GetCombinedMessagesFromZipFile(Stream stream,
            LogFileLoadOptions zipLoadOptions)
        {
            IList<LogMessage> loadedLogMessages = new List<LogMessage>();
            long count = 0;

            // leaveOpen is false, so the archive takes ownership of the caller's stream and closes
            // it.
            using (ZipArchive zip = new ZipArchive(stream, ZipArchiveMode.Read, leaveOpen: false))
            {
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    ICollection<LogMessage> messagesFromEntry = GetMessagesFromEntry(zipLoadOptions, entry);
                    loadedLogMessages.AddRange(messagesFromEntry);
                    count += messagesFromEntry.Count;

                    // For example, with a limit of 100 and entries holding 60 and 70 messages,
                    // reading stops after the second entry at 130, and trimming later keeps the 60
                    // plus the first 40.
                    if (count >= zipLoadOptions.MaxMessageCount)
                    {
                        break;
                    }
                }
            }

            return GetMessagesLimitedToMaxMessageCount(zipLoadOptions, loadedLogMessages);
        }

        private static LogFileLoadOptions GetLoadOptionsForEntry(LogFileLoadOptions loadOptions, string entryExtension)
        {
            // Works on a clone so that changing format and limit per entry never alters the
            // caller's options.
            LogFileLoadOptions clone = loadOptions.DeepClone();
            LogFileFormat fileFormat = LogFileExtensions.GetFileFormatForExtension(entryExtension);
            clone.Format = fileFormat;
            // uint.MaxValue means no limit, the same value the trimming step treats as unlimited.
            clone.MaxMessageCount = uint.MaxValue;
            return clone;
        }

        private static ICollection<LogMessage> GetMessagesFromEntry(LogFileLoadOptions loadOptions,
            ZipArchiveEntry entry)
        {
            string entryExtension = Path.GetExtension(entry.Name);
            LogFileLoadOptions entryLoadOptions = GetLoadOptionsForEntry(loadOptions, entryExtension);

            using (Stream stream = entry.Open())
            {
                // Messages are taken before the entry stream is disposed, so Load must read them
                // eagerly.
                return Load(stream, entryLoadOptions).Messages;
            }
        }

        private static IEnumerable<LogMessage> GetMessagesLimitedToMaxMessageCount(LogFileLoadOptions zipLoadOptions,
            IList<LogMessage> loadedLogMessages)
        {
            IEnumerable<LogMessage> combinedLogMessages = loadedLogMessages;
            // Trimming is skipped only for the no-limit value; Take is lazy and reads from the
            // already-filled list.
            if (zipLoadOptions.MaxMessageCount != uint.MaxValue)
            {
                combinedLogMessages = combinedLogMessages.Take((int)zipLoadOptions.MaxMessageCount);
            }

            return combinedLogMessages;
        }
    } // ZipLogFile
}
