using System;

using MongoDB.Driver;


namespace LORVIVIO.TechArt.Interop.MongoDB
{
    public static class ExceptionUtilities
    {
        #region Public Methods
        /// <summary>
        /// Determines if the exception is caused by a loss of connection to the mongodb server or timeout of some shorter in nature.
        /// This is a useful method to determine in combination with CatchUnhandledException as checking a general exception csan
        /// be quite expensive.
        /// </summary>
        public static bool IsConnectionBasedException(Exception e)
        {
            // Only these three types count as connection failures; any other exception, including
            // other Mongo driver errors, returns false.
            return e is TimeoutException ||
                e is MongoConnectionClosedException ||
                e is MongoConnectionException;
        }
        #endregion // Public Methods
    }
} // LORVIVIO.TechArt.Interop.MongoDB namespace
