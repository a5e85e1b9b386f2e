namespace LORVIVIO.Editor.Telemetry
{
    using System;
    using System.Collections.Generic;
    using System.Windows;

    /// <summary>
    /// Where a file open comes from. TrackFileOpen with this type looks its values up in a string
    /// table, so a new member needs an entry there as well.
    /// </summary>
    public enum FileOpenSource : int
    {
        ProjectExplorer,

        FileMenu,

        FileDrop,

        MruList,

        CommandLine
    } // FileOpenSource

    /// <summary>
    /// Search outcome recorded by TrackElasticSearch; Duration is sent as a metric and the two
    /// flags as strings.
    /// </summary>
    public interface ISearchResult
    {
        /// <summary>
        /// Gets whether the search has timed out
        /// </summary>
        bool TimedOut { get; }

        /// <summary>
        /// Gets whether the search has terminated early
        /// </summary>
        bool TerminatedEarly { get; }

        /// <summary>
        /// Gets the duration
        /// </summary>
        double Duration { get; }
    } // ISearchResult

    /// <summary>
    /// Defines a number of extension methods that provide functionality for creating tools telemetry events.
    /// </summary>
    public static class TelemetryClientElasticSearchExtensions
    {
        /// <summary>
        /// Defines the event identifier to use for the search event / metric.
        /// </summary>
        private const string EventElasticSearchEventId = "ElasticSearch";

        /// <summary>
        /// Defines the event identifier to use for the search event / metric.
        /// </summary>
        private const string EventElasticSearchSearchId = "SearchId";

        /// <summary>
        /// Defines the event attribute to use for the timed out.
        /// </summary>
        private const string EventElasticSearchTimedOut = "TimedOut";

        /// <summary>
        /// Defines the event attribute to use for the terminated early.
        /// </summary>
        private const string EventElasticSearchTerminatedEarly = "TerminatedEarly";

        /// <summary>
        /// Defines the event attribute to use for the search duration milliseconds.
        /// </summary>
        private const string EventElasticSearchDuration = "Duration";

        #region Telemetry Methods

        /// <summary>
        /// Tracks an elastic search.
        /// </summary>
        /// <param name="client">
        /// The client to track the event on.
        /// </param>
        /// <param name="searchId">
        /// The id of the search
        /// </param>
        public static void TrackElasticSearch<T>(this LORVIVIO.Telemetry.TelemetryClient client, String searchId, Nest.ISearchResponse<T> searchResponse) where T : class
        {
            // The response is reduced to a SearchResult so both overloads send the same event
            // shape.
            SearchResult searchResult = SearchResult.Create(searchResponse);
            client.TrackElasticSearch(searchId, searchResult);
        }

        /// <summary>
        /// Tracks an elastic search.
        /// </summary>
        /// <param name="client">
        /// The client to track the event on.
        /// </param>
        /// <param name="searchId">
        /// The id of the search
        /// </param>
        public static void TrackElasticSearch(this LORVIVIO.Telemetry.TelemetryClient client, String searchId, ISearchResult searchResult)
        {
            // Add is used, so each key may appear only once; all four keys here are distinct.
            IDictionary<string, string> properties = new Dictionary<string, string>();
            IDictionary<string, double> metrics = new Dictionary<string, double>();

            // A null searchId is stored as a null property value, not rejected.
            properties.Add(EventElasticSearchSearchId, searchId);
            // Boolean flags go as "True" or "False" strings; only the duration is a numeric
            // metric.
            properties.Add(EventElasticSearchTimedOut, searchResult.TimedOut.ToString());
            properties.Add(EventElasticSearchTerminatedEarly, searchResult.TerminatedEarly.ToString());
            // Milliseconds when built from a search response.
            metrics.Add(EventElasticSearchDuration, searchResult.Duration);

            client.TrackEvent(EventElasticSearchEventId, properties, metrics);
        }
        #endregion // Telemetry Methods
    } // LORVIVIO.Editor.Telemetry.TelemetryClientElasticSearchExtensions
} // LORVIVIO.Editor.Telemetry
