using System;

namespace LORVIVIO.Services.Persistence.Exceptions
{
    /// <summary>
    /// Exception thrown when an error occurs whilst validating the schema against
    /// the nhibernate mappings.
    /// </summary>
    public class SchemaValidationException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SchemaValidationException"/> class.
        /// </summary>
        /// <param name="message">Exception message.</param>
        public SchemaValidationException(string message)
            : base(message)
        {
        } // Constructor
    } // SchemaValidationException {Class}
} // LORVIVIO.Services.Persistence.Exceptions namespace
