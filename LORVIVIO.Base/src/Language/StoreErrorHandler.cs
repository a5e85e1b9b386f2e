/*
 * Collects the syntax errors and warnings reported through IErrorHandler into two separate
 * in-memory lists, so they can be read back once the reporting code has finished. A validator
 * calls SyntaxError or SyntaxWarning once for each problem it finds, and callers then enumerate
 * SyntaxErrors and SyntaxWarnings to see the results in the order they were reported. Nothing is
 * ever cleared, so reusing one instance across several runs keeps adding to the same lists.
 */
using System.Collections.Generic;

namespace LORVIVIO.Base.Language
{
    /// <summary>
    /// Defines an object that can get syntax errors collected by classes
    /// implementing the ISchemaValidator2 interface.
    /// </summary>
    public class StoreErrorHandler : IErrorHandler
    {
        #region Member Data

        /// <summary>
        /// Private field containing the collection of syntax errors that have occurred.
        /// </summary>
        private readonly ICollection<ISyntaxError> _syntaxErrors;

        /// <summary>
        /// Private field containing the collection of syntax warnings that have occurred.
        /// </summary>
        private readonly ICollection<ISyntaxError> _syntaxWarnings;

        #endregion // Member Data

        #region Constructor

        /// <summary>
        /// Default constructor for this object.
        /// </summary>
        public StoreErrorHandler()
        {
            // Both lists keep insertion order and accept duplicates and nulls, because the handler
            // methods add items without checking them.
            _syntaxErrors = new List<ISyntaxError>();
            _syntaxWarnings = new List<ISyntaxError>();
        }

        #endregion // Constructor

        #region Properties

        /// <summary>
        /// Gets all of the syntax errors found.
        /// </summary>
        public IEnumerable<ISyntaxError> SyntaxErrors
        {
            // Returns the live list rather than a copy, so items reported later appear in any
            // enumeration that has not yet started.
            get { return _syntaxErrors; }
        }

        /// <summary>
        /// Gets all of the syntax warnings found.
        /// </summary>
        public IEnumerable<ISyntaxError> SyntaxWarnings
        {
            get { return _syntaxWarnings; }
        }

        #endregion // Properties

        #region IErrorHandler Implementation

        /// <summary>
        /// Called when a syntax error is encountered.
        /// </summary>
        /// <param name="syntaxError"></param>
        public void SyntaxError(ISyntaxError syntaxError)
        {
            // A null argument is stored as-is, and so is the same error reported twice.
            _syntaxErrors.Add(syntaxError);
        }

        /// <summary>
        /// Called when a syntax warning is encountered.
        /// </summary>
        /// <param name="syntaxWarning"></param>
        public void SyntaxWarning(ISyntaxError syntaxWarning)
        {
            _syntaxWarnings.Add(syntaxWarning);
        }

        #endregion // IErrorHandler Implementation
    } // StoreErrorHandler
} // LORVIVIO.Base.Language
