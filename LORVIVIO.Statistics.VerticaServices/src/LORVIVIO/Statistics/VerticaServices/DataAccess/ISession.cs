using System;
using System.Collections.Generic;

namespace LORVIVIO.Statistics.VerticaServices.DataAccess
{
    using Vertica.Data.VerticaClient;

    /// <summary>
    /// Database session that runs queries and packs their rows into objects.
    /// </summary>
    internal interface ISession
    {
        /// <summary>
        /// Runs a query and returns each row as a T.
        /// </summary>
        IEnumerable<T> RetrieveAll<T>(IQuery query) where T : new();

        /// <summary>
        /// Runs a query that returns one row, packed into a T.
        /// </summary>
        T RetrieveSingleRow<T>(IQuery query) where T : new();

        /// <summary>
        /// Runs a query that returns a single value.
        /// </summary>
        T RetrieveScalar<T>(IQuery query);

        /// <summary>
        /// Runs a query and returns its reader; the caller disposes it.
        /// </summary>
        VerticaDataReader ExecuteQuery(String query, System.Data.CommandBehavior behaviour = System.Data.CommandBehavior.Default);
    } // ISession
} // LORVIVIO.Statistics.VerticaServices.DataAccess
