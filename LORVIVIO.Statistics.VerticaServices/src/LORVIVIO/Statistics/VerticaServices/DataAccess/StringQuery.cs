namespace LORVIVIO.Statistics.VerticaServices.DataAccess
{
    using Vertica.Data.VerticaClient;

    /// <summary>
    /// Simple query implementation to wrap a standard SQL string.
    /// </summary>
    internal class StringQuery : IQuery
    {
        /// <summary>
        /// Held as given; the string is returned unchanged, so escaping and parameter formatting
        /// are the caller's job.
        /// </summary>
        private string m_query;

        /// <summary>
        /// Initializes a new instance of the <see cref="StringQuery" /> class.
        /// </summary>
        /// <param name="query">The query to utilise.</param>
        internal StringQuery(string query)
        {
            // A null query is stored as is; the failure shows up only when a session reads the
            // command text.
            m_query = query;
        }

        /// <summary>
        /// Gets the string representation of the query.
        /// </summary>
        public string GetQueryString()
        {
            return m_query;
        }
    } // StringQuery
} // LORVIVIO.Statistics.VerticaServices.DataAccess
