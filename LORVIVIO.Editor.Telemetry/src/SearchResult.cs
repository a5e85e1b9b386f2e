using System;
using Nest;

namespace LORVIVIO.Editor.Telemetry
{

    /// <summary>
    /// Holds the timing and status flags of one search response in a form independent of the search
    /// client library.
    /// </summary>
    public class SearchResult : ISearchResult
    {
        /// <summary>
        /// Gets the duration
        /// </summary>
        public double Duration
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets whether the search has terminated early
        /// </summary>
        public bool TerminatedEarly
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets whether the search has timed out
        /// </summary>
        public bool TimedOut
        {
            get;
            private set;
        }

        /// <summary>
        /// Creates a SearchResult from a SearchResponse
        /// </summary>
        /// <param name="searchResponse"></param>
        /// <returns> A new SearchResult </returns>
        public static SearchResult Create<T>(ISearchResponse<T> searchResponse) where T : class
        {
            // Took is the server reported time in milliseconds, so a response with Took 42 gives
            // Duration 42.0.
            return new SearchResult()
            {
                Duration = Convert.ToDouble(searchResponse.Took),
                TerminatedEarly = searchResponse.TerminatedEarly,
                TimedOut = searchResponse.TimedOut                
            };
        }
    } // SearchResult
} // LORVIVIO.Editor.Telemetry namespace
