using System;

namespace LORVIVIO.Base.Net
{
    /// <summary>
    /// REST Query Interface
    /// </summary>
    public interface IRestQuery
    {
        /// <summary>
        /// Data is the request body sent with ContentType; GET and DELETE may leave it empty.
        /// </summary>
        Uri QueryUri { get; }
        RequestMethod Method { get; }
        String ContentType { get; }
        String Data { get; }
    }

    /// <summary>
    /// HTTP Request Methods
    /// </summary>
    public enum RequestMethod
    {
        GET,    // HTTP Request 'GET'
        POST,   // HTTP Request 'POST'
        PUT,    // HTTP Request 'PUT'
        DELETE, // HTTP Request 'DELETE'
    }
}
