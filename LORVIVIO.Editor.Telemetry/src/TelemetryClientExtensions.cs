using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using LORVIVIO.Telemetry;

namespace LORVIVIO.Editor.Telemetry
{
    /// <summary>
    /// Defines a number of extension methods for use the the <see cref="TelemetryClient"/> type.
    /// </summary>
    public static class TelemetryClientExtensions
    {
        /// <summary>
        /// Defines the property key to use for the command line arguments of the application started event.
        /// </summary>
        private const string EventApplicationCommandLineArgsEventId = "CommandLineArguments";

        /// <summary>
        /// Defines the event identifier to use for tracking the application started event.
        /// </summary>
        private const string EventApplicationStartedEventId = "ApplicationStarted";

        /// <summary>
        /// Defines the event identifier to use for tracking the application exited event.
        /// </summary>
        private const string EventApplicationExitedEventId = "ApplicationExited";

        /// <summary>
        /// Defines the event identifier to use for the exit code event / metric.
        /// </summary>
        private const string EventApplicationExitedEventExitCode = "ExitCode";

        /// <summary>
        /// Defines the event identifier to use for the file new event.
        /// </summary>
        private const string EventApplicationFileNewEventId = "FileNew";

        /// <summary>
        /// Defines the property key to use for the path of the new file.
        /// </summary>
        private const string EventApplicationFileNewFileEventPath = "FilePath";

        /// <summary>
        /// Source property string
        /// </summary>
        private const string EventApplicationFileNewSource = "FileNewSource";

        /// <summary>
        /// Defines the event identifier to use for the file open event.
        /// </summary>
        private const string EventApplicationFileOpenEventId = "FileOpen";

        /// <summary>
        /// Defines the property key to use for the path of the opened file.
        /// </summary>
        private const string EventApplicationFileOpenFileEventPath = "FilePath";

        /// <summary>
        /// Defines the event identifier to use to the file open source
        /// </summary>
        private const string EventApplicationFileOpenSource = "FileOpenSource";

        /// <summary>
        /// Defines the <see cref="string"/> the represents the project explorer source of a file open.
        /// </summary>
        private const string EventApplicationFileOpenSourceProjectExplorer = "ProjectExplorer";

        /// <summary>
        /// Defines the <see cref="string"/> the represents the file drop source of a file open.
        /// </summary>
        private const string EventApplicationFileOpenSourceFileDrop = "FileDrop";

        /// <summary>
        /// Defines the <see cref="string"/> the represents the mru list source of a file open.
        /// </summary>
        private const string EventApplicationFileOpenSourceMruList = "MruList";

        /// <summary>
        /// Defines the <see cref="string"/> the represents the file menu source of a file open.
        /// </summary>
        private const string EventApplicationFileOpenSourceFileMenu = "FileMenu";

        /// <summary>
        /// Defines the <see cref="string"/> the represents the command line source of a file open.
        /// </summary>
        private const string EventApplicationFileOpenSourceCommandLine = "CommandLine";

        /// <summary>
        /// Defines the event identifier to use for the process launch event / metric.
        /// </summary>
        private const string EventApplicationLaunchProcess = "Launch";

        /// <summary>
        /// Defines the event attribute to use for the file path attribute.
        /// </summary>
        private const string EventApplicationLaunchProcessEventPath = "FilePath";

        /// <summary>
        /// Defines the event attribute to use for the arguments attribute.
        /// </summary>
        private const string EventApplicationLaunchProcessEventArguments = "Arguments";

        /// <summary>
        /// Defines the event identifier to use when navigating to an error message code.
        /// </summary>
        private const string EventLogNavigateMessageCode = "NavigateMessageCode";

        /// <summary>
        /// Defines the event attribute to use when navigating to an error message code.
        /// </summary>
        private const string EventLogNavigateMessageCodeMessageCode = "MessageCode";

        /// <summary>
        /// Mapping for <see cref="FileOpenSource" /> as a dictionary of strings.
        /// </summary>
        private static Dictionary<FileOpenSource, string> _fileOpenSourceStrings =
            new Dictionary<FileOpenSource, string>()
            {
                { FileOpenSource.ProjectExplorer, EventApplicationFileOpenSourceProjectExplorer },
                { FileOpenSource.FileDrop, EventApplicationFileOpenSourceFileDrop },
                { FileOpenSource.MruList, EventApplicationFileOpenSourceMruList },
                { FileOpenSource.FileMenu, EventApplicationFileOpenSourceFileMenu },
                { FileOpenSource.CommandLine, EventApplicationFileOpenSourceCommandLine }
            };

        #region Application Events

        /// <summary>
        /// Tracks an application started event.
        /// </summary>
        /// <param name="client">
        /// The client to track the event on.
        /// </param>
        public static void TrackApplicationStarted(this TelemetryClient client)
        {
            // The arguments are joined with single spaces and no quoting, so an argument
            // containing a space cannot be told apart from two arguments in the recorded value.
            // The first element is the program itself.
            client.TrackEvent(
                EventApplicationStartedEventId,
                new Dictionary<string, string>
                {
                    {
                        EventApplicationCommandLineArgsEventId,
                        String.Join(" ", Environment.GetCommandLineArgs())
                    }
                });
        }

        /// <summary>
        /// Tracks an application exited event.
        /// </summary>
        /// <param name="client">
        /// The client to track the event on.
        /// </param>
        public static void TrackApplicationExit(this TelemetryClient client)
        {
            // Any failure while tracking or flushing is swallowed so that shutdown is never
            // blocked or turned into a crash by telemetry.
            try
            {
                client.TrackEvent(EventApplicationExitedEventId, null, null);
                // Flush is called here because this is the last event of the process; anything
                // still buffered would otherwise be lost on exit.
                client.Flush();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Tracks an application exited event.
        /// </summary>
        /// <param name="client">
        /// The client to track the event on.
        /// </param>
        /// <param name="exitCode">
        /// The exit code
        /// </param>
        public static void TrackApplicationExit(this TelemetryClient client, int exitCode)
        {
            try
            {
                // The exit code travels as a metric, not a property, so it arrives as a number and
                // can be aggregated.
                client.TrackEvent(
                    EventApplicationExitedEventId,
                    null,
                    new Dictionary<string, double>
                    {
                        { EventApplicationExitedEventExitCode, exitCode }
                    });

                // Flushed for the same reason as the overload without an exit code.
                client.Flush();
            }
            catch
            {
            }
        }
        #endregion // Application Events

        #region File Events

        /// <summary>
        /// Tracks a file new event.
        /// </summary>
        /// <param name="client">
        /// The client to track the event on.
        /// </param>
        /// <param name="filePath">
        /// The path of the file being created.
        /// </param>
        /// <param name="source">
        /// Either file or gallery based
        /// </param>
        public static void TrackFileNew(this TelemetryClient client, String filePath, FileOpenSource source, IDictionary<string, string> properties, IDictionary<string, double> metrics)
        {
            // Null, empty and whitespace-only paths are all rejected before anything is tracked.
            if (String.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentException("filePath is invalid.", "filePath");
            }

            // When the caller passes a dictionary it is written into directly, so the caller's own
            // dictionary gains the path and source keys afterwards.
            IDictionary<string, string> tempProperties = properties != null ? properties : new Dictionary<string, string>();
            // Indexer assignment overwrites any caller value under the same key, so the path and
            // source given as arguments always win.
            tempProperties[EventApplicationFileNewFileEventPath] = filePath;
            // The enum name is used here, not the mapping table the other file open overloads use;
            // the two give the same text only while the enum names and the table strings stay
            // equal.
            tempProperties[EventApplicationFileNewSource] = source.ToString();

            client.TrackEvent(EventApplicationFileNewEventId, tempProperties, metrics);
        }

        /// <summary>
        /// Tracks a file open event.
        /// </summary>
        /// <param name="client">
        /// The client to track the event on.
        /// </param>
        /// <param name="filePath">
        /// The path of the file being opened.
        /// </param>
        public static void TrackFileOpen(this TelemetryClient client, String filePath)
        {
            // The casts pick the dictionary overload; a bare null would be ambiguous with the
            // string source overload.
            client.TrackFileOpen(filePath, (IDictionary<string, string>)null, (IDictionary<string, double>)null);
        }

        /// <summary>
        /// Tracks a file open event.
        /// </summary>
        /// <param name="client">
        /// The client to track the event on.
        /// </param>
        /// <param name="filePath">
        /// The path of the file being opened.
        /// </param>
        /// <param name="source">
        /// The source of the file open.
        /// </param>
        public static void TrackFileOpen(this TelemetryClient client, String filePath, FileOpenSource source)
        {
            // Throws KeyNotFoundException for any enum value without an entry in the mapping
            // table, so a new FileOpenSource member needs a matching entry there.
            client.TrackFileOpen(filePath, _fileOpenSourceStrings[source]);
        }

        /// <summary>
        /// Tracks a file open event.
        /// </summary>
        /// <param name="client">
        /// The client to track the event on.
        /// </param>
        /// <param name="filePath">
        /// The path of the file being opened.
        /// </param>
        /// <param name="source">
        /// The source of the file open.
        /// </param>
        public static void TrackFileOpen(this TelemetryClient client, String filePath, String source)
        {
            // The literal key matches the FileOpenSource constant used by the other overloads.
            IDictionary<string, string> properties =
                new Dictionary<string, string>() 
                {
                    {"FileOpenSource", source}
                };

            client.TrackFileOpen(filePath, properties, (IDictionary<string, double>)null);
        }

        /// <summary>
        /// Tracks a file open event.
        /// </summary>
        /// <param name="client">
        /// The client to track the event on.
        /// </param>
        /// <param name="filePath">
        /// The path of the file being opened.
        /// </param>
        /// <param name="properties">
        /// Additional svar string properties to apply to the event.
        /// </param>
        /// <param name="metrics">
        /// Additional svar double properties to apply to the event.
        /// </param>
        public static void TrackFileOpen(
            this TelemetryClient client, 
            String filePath,
            IDictionary<string, string> properties,
            IDictionary<string, double> metrics)
        {
            // Rejects null, empty and whitespace-only paths.
            if (String.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentException("filePath is invalid.", "filePath");
            }

            // A fresh dictionary is built here, so the caller's properties are never changed by
            // this overload.
            IDictionary<string, string> defaultProperties =
                new Dictionary<string, string>()
                {
                    { EventApplicationFileOpenFileEventPath, filePath }
                };

            // Union compares whole key/value pairs, so a caller property with key FilePath but a
            // different value survives the union and ToDictionary then throws ArgumentException
            // for the duplicate key. For example FilePath=a.txt merged with caller FilePath=b.txt
            // throws, while FilePath=a.txt on both sides collapses to one entry.
            client.TrackEvent(
                EventApplicationFileOpenEventId,
                properties == null ? defaultProperties : defaultProperties.Union(properties).ToDictionary(k => k.Key, v => v.Value),
                metrics);
        }

        /// <summary>
        /// Tracks a file open event.
        /// </summary>
        /// <param name="client">
        /// The client to track the event on.
        /// </param>
        /// <param name="filePath">
        /// The path of the file being opened.
        /// </param>
        /// <param name="source">
        /// The source of the file open.
        /// </param>
        /// <param name="properties">
        /// Additional svar string properties to apply to the event.
        /// </param>
        /// <param name="metrics">
        /// Additional svar double properties to apply to the event.
        /// </param>
        public static void TrackFileOpen(
            this TelemetryClient client,
            String filePath,
            FileOpenSource source,
            IDictionary<string, string> properties,
            IDictionary<string, double> metrics)
        {
            // Same path rule as the other overloads.
            if (String.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentException("filePath is invalid.", "filePath");
            }

            // As in TrackFileNew, a passed dictionary is written into directly and caller keys
            // FilePath and FileOpenSource are overwritten.
            IDictionary<string, string> tempProperties = properties != null ? properties : new Dictionary<string, string>();
            tempProperties[EventApplicationFileOpenFileEventPath] = filePath;
            tempProperties[EventApplicationFileOpenSource] = source.ToString();

            client.TrackEvent(
                EventApplicationFileOpenEventId,
                tempProperties,
                metrics);
        }

        #endregion // File Events

        #region Process Events

        /// <summary>
        /// Tracks a process launch.
        /// </summary>
        /// <param name="client">
        /// The client to track the event on.
        /// </param>
        /// <param name="processStartInfo">
        /// A <see cref="ProcessStartInfo"/> that represents the information used to launch the process.
        /// </param>
        public static void TrackApplicationLaunchProcess(this TelemetryClient client, ProcessStartInfo processStartInfo)
        {
            // The casts select the dictionary overload.
            client.TrackApplicationLaunchProcess(processStartInfo, (IDictionary<string, string>)null, (IDictionary<string, double>)null);
        }

        /// <summary>
        /// Tracks a process launch.
        /// </summary>
        /// <param name="client">
        /// The client to track the event on.
        /// </param>
        /// <param name="processStartInfo">
        /// A <see cref="ProcessStartInfo"/> that represents the information used to launch the process.
        /// </param>
        /// <param name="properties">
        /// Additional svar string properties to apply to the event.
        /// </param>
        /// <param name="metrics">
        /// Additional svar double properties to apply to the event.
        /// </param>
        public static void TrackApplicationLaunchProcess(this TelemetryClient client, ProcessStartInfo processStartInfo, IDictionary<string, string> properties, IDictionary<string, double> metrics)
        {
            // A null start info is rejected before its FileName and Arguments are read.
            if (processStartInfo == null)
            {
                throw new ArgumentNullException("processStartInfo");
            }

            // FileName and Arguments are recorded as they stand, including empty values.
            IDictionary<string, string> defaultProperties =
                new Dictionary<string, string>()
                {
                    { EventApplicationLaunchProcessEventPath, processStartInfo.FileName },
                    { EventApplicationLaunchProcessEventArguments, processStartInfo.Arguments }
                };

            // A caller property named FilePath or Arguments with a different value makes
            // ToDictionary throw on the duplicate key, just as in TrackFileOpen.
            client.TrackEvent(
                EventApplicationLaunchProcess,
                properties == null ? defaultProperties : defaultProperties.Union(properties).ToDictionary(k => k.Key, v => v.Value),
                metrics);
        }
        #endregion // Process Events

        #region Log Events

        /// <summary>
        /// Tracks an event for when a message code is selected to be navigated to as a help reference.
        /// </summary>
        /// <param name="client">
        /// The client to track the event on.
        /// </param>
        /// <param name="messageCodeId">
        /// The id of the message code that is being navigated to.
        /// </param>
        public static void TrackNavigateMessageCode(this TelemetryClient client, String messageCodeId)
        {
            // No null check is made on the message code; whatever is passed is stored as the
            // property value.
            client.TrackEvent(
                EventLogNavigateMessageCode,
                new Dictionary<string, string>
                {
                    {
                        EventLogNavigateMessageCodeMessageCode,
                        messageCodeId
                    }
                });
        }
        #endregion // Log Events
    } // TelemetryClientExtensions
} // LORVIVIO.Editor.Telemetry
