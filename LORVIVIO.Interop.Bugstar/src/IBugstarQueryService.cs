using System;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Linq;
using LORVIVIO.Base.Net;

namespace LORVIVIO.Interop.Bugstar
{
    /// <summary>
    /// Top level service interface to interface with the Bugstar system. All operations
    /// provided by this interface are valid actions (providing you are authenticated).
    /// </summary>
    public interface IBugstarQueryService
    {
        /// <summary>
        /// Path to Bugstar attachment web service
        /// </summary>
        Uri AttachmentService { get; }

        /// <summary>
        /// Gets or sets whether the query service should be read only.
        /// </summary>
        /// <remarks>
        /// For service-based use only!
        /// </remarks>
        bool IsReadOnly { get; set; }

        /// <summary>
        /// Path to Bugstar REST web service
        /// </summary>
        Uri RESTService { get; }

        /// <summary>
        /// Test that the connection is valid.
        /// </summary>
        /// <returns>True if the connection to the web service is valid; false otherwise.</returns>
        bool IsValidConnection();

        /// <summary>
        /// Run a query of <see cref="IRestQuery"/> type, returning the result as a stream.
        /// </summary>
        /// <param name="query"></param>
        /// <returns>The query result itself, as a stream.</returns>
        Stream RunQuery(IRestQuery query);

        /// <summary>
        /// Run a query of <see cref="IRestQuery"/> type asynchronously, returning the result as a stream.
        /// </summary>
        /// <param name="query"></param>
        /// <returns>The query result itself, as a stream.</returns>
        Task<Stream> RunQueryAsync(IRestQuery query);

        /// <summary>
        /// Run a query of <see cref="IRestQuery"/> type, returning the result as an XDocument.
        /// </summary>
        /// <param name="query"></param>
        /// <returns>The query result as an <see cref="XDocument"/></returns>
        XDocument RunQueryWithXmlResult(IRestQuery query);

        /// <summary>
        /// Run a query of <see cref="IRestQuery"/> type asynchronously, returning the result as an XDocument.
        /// </summary>
        /// <param name="query"></param>
        /// <returns>Task that will return the query result asynchronously as an <see cref="XDocument"/>.</returns>
        Task<XDocument> RunQueryWithXmlResultAsync(IRestQuery query);
    }
}
