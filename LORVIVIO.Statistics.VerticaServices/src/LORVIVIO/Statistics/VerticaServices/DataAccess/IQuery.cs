namespace LORVIVIO.Statistics.VerticaServices.DataAccess
{
    /// <summary>
    /// A query that a session can run.
    /// </summary>
    internal interface IQuery
    {
        /// <summary>
        /// Gets the SQL text of the query.
        /// </summary>
        string GetQueryString();
    } // IQuery
} // LORVIVIO.Statistics.VerticaServices.DataAccess
