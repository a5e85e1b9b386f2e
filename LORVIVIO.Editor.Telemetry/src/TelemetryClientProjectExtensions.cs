using System;
using System.Collections.Generic;
using LORVIVIO.Telemetry;

namespace LORVIVIO.Editor.Telemetry
{
    /// <summary>
    /// Defines a number of extension methods for use the the <see cref="TelemetryClient"/> type.
    /// </summary>
    public static class TelemetryClientProjectExtensions
    {
        /// <summary>
        /// Defines the event identifier to use for the project collection open event / metric.
        /// </summary>
        private const string EventApplicationCollectionOpenEventId = "ProjectCollectionOpen";

        /// <summary>
        /// Defines the property key to use for the file path of the project collection open event.
        /// </summary>
        private const string EventApplicationCollectionOpenFileEventPath = "FilePath";

        /// <summary>
        /// Defines the event identifier to use for the project open event / metric.
        /// </summary>
        private const string EventApplicationProjectOpenEventId = "ProjectOpen";

        /// <summary>
        /// Defines the property key to use for the file path of the project open event.
        /// </summary>
        private const string EventApplicationProjectOpenFileEventPath = "FilePath";

        #region Project Events
        /// <summary>
        /// Tracks a project collection open.
        /// </summary>
        /// <param name="client">
        /// The client to track the event on.
        /// </param>
        /// <param name="filePath">
        /// The path of the document being opened.
        /// </param>
        public static void TrackProjectCollectionOpen(this TelemetryClient client, String filePath)
        {
            // The path is not validated here, unlike the file open overloads; null or empty values
            // are recorded as they are.
            IDictionary<string, string> properties = new Dictionary<string, string>
            {
                { TelemetryClientProjectExtensions.EventApplicationCollectionOpenFileEventPath, filePath }
            };

            // No metrics are attached to this event.
            client.TrackEvent(TelemetryClientProjectExtensions.EventApplicationCollectionOpenEventId, properties, null);
        }

        /// <summary>
        /// Tracks a project open.
        /// </summary>
        /// <param name="client">
        /// The client to track the event on.
        /// </param>
        /// <param name="filePath">
        /// The path of the document being opened.
        /// </param>
        public static void TrackProjectOpen(this TelemetryClient client, String filePath)
        {
            // Same key name as the collection event; only the event identifier tells the two
            // apart.
            IDictionary<string, string> properties = new Dictionary<string, string>
            {
                { TelemetryClientProjectExtensions.EventApplicationProjectOpenFileEventPath, filePath }
            };

            client.TrackEvent(TelemetryClientProjectExtensions.EventApplicationProjectOpenEventId, properties, null);
        }
        #endregion // Project Events
    } // TelemetryClientProjectExtensions
} // LORVIVIO.Editor.Telemetry
