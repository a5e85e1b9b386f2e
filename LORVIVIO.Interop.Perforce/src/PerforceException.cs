/*
 * Wraps Perforce failures in an exception that carries a list of P4ClientError records, and
 * registers a formatter with ExceptionFormatter that turns such an exception into one text line
 * per error. Most constructors fill ErrorList through SetErrorList, which copies the given list or
 * uses an empty array for null. The constructor taking a P4CommandResult sets LastResult instead
 * and leaves ErrorList null, which is why the formatter checks for null. The constructor taking a
 * message and an inner exception builds its list by walking a P4Exception chain. The formatter
 * recurses into an inner PerforceException, so nested errors are listed after the outer ones.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using Perforce.P4;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.Interop.Perforce
{
    /// <summary>
    /// 
    /// </summary>
    public class PerforceException : Exception
    {
        #region Static Constructor

        /// <summary>
        /// 
        /// </summary>
        static PerforceException()
        {
            // A static constructor runs once, before the type is first used, so the formatter is
            // registered before any PerforceException can reach ExceptionFormatter.
            ExceptionFormatter.RegisterExceptionFormatter<PerforceException>(PerforceExceptionHandler);
        }

        #endregion // Static Constructor

        #region Constructor(s)

        /// <summary>
        /// 
        /// </summary>
        public PerforceException()
        {
            SetErrorList();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="errorList"></param>
        public PerforceException(List<P4ClientError> errorList)
        {
            SetErrorList(errorList);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="message"></param>
        public PerforceException(String message)
            : base(message)
        {
            SetErrorList();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="message"></param>
        /// <param name="errorList"></param>
        public PerforceException(String message, List<P4ClientError> errorList)
            : base(message)
        {
            SetErrorList(errorList);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="message"></param>
        /// <param name="inner"></param>
        public PerforceException(String message, Exception inner)
            : base(message, inner)
        {
            List<P4ClientError> errorList = new List<P4ClientError>();
            if (inner != null)
            {
                P4Exception p4Ex = inner as P4Exception;
                // Follows the NextError chain, and each link becomes one P4ClientError built from
                // its level and message. If inner is not a P4Exception, the cast gives null and
                // the loop does not run.
                for (; p4Ex != null; p4Ex = p4Ex.NextError)
                {
                    P4ClientError error = new P4ClientError(p4Ex.ErrorLevel, p4Ex.Message);
                    errorList.Add(error);
                }
            }

            // Both branches leave ErrorList empty when nothing was collected. An empty list only
            // selects the empty-array form.
            if (errorList.Any())
            {
                SetErrorList(errorList);
            }
            else
            {
                SetErrorList();
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="message"></param>
        /// <param name="inner"></param>
        /// <param name="errorList"></param>
        public PerforceException(string message, Exception inner, List<P4ClientError> errorList)
            : base(message, inner)
        {
            SetErrorList(errorList);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PerforceException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="inner">The inner.</param>
        /// <param name="result">The P4 command result that produced the exception</param>
        public PerforceException(string message, Exception inner, P4CommandResult result)
            : base(message, inner)
        {
            // SetErrorList is not called here, so ErrorList stays null for this constructor.
            LastResult = result;
        }
        #endregion // Constructor(s)

        #region Properties

        /// <summary>
        /// Gets the error list.
        /// </summary>
        /// <value>
        /// The error list.
        /// </value>
        public IEnumerable<P4ClientError> ErrorList { get; private set; }

        /// <summary>
        /// The last result to have been produced by this exception. This can be null.
        /// </summary>
        public P4CommandResult LastResult { get; internal set; }

        #endregion // Properties

        #region Private Static Functions

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        private static IEnumerable<string> PerforceExceptionHandler(Exception ex)
        {
            // The handler is registered only for PerforceException, so any other type is rejected
            // with an ArgumentException.
            if (!(ex is PerforceException))
            {
                throw new ArgumentException("ex");
            }

            ICollection<string> errors = new List<string>();
            PerforceException pex = ex as PerforceException;

            if (pex.ErrorList != null)
            {
                foreach (P4ClientError error in pex.ErrorList)
                {
                    // Each error becomes "Perforce Error {code} : {message}". For example, code 3
                    // with text "no such file" gives "Perforce Error 3 : no such file".
                    errors.Add(String.Format("Perforce Error {0} : {1}", error.ErrorCode, error.ErrorMessage));
                }
            }

            // Only a PerforceException inner is formatted recursively. A P4Exception inner is not,
            // because the message-and-inner constructor already copied its chain into ErrorList.
            if (pex.InnerException != null && pex.InnerException is PerforceException)
            {
                foreach (String innerError in PerforceExceptionHandler(pex.InnerException))
                {
                    errors.Add(innerError);
                }
            }

            return errors;
        }

        #endregion // Private Static Functions

        #region Private Functions

        /// <summary>
        /// 
        /// </summary>
        private void SetErrorList()
        {
            SetErrorList(null);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="errorList"></param>
        private void SetErrorList(List<P4ClientError> errorList)
        {
            if (errorList == null)
            {
                this.ErrorList = new P4ClientError[0];
            }
            else
            {
                List<P4ClientError> strippedList = new List<P4ClientError>();
                // Copies into a new list, so later changes to the caller's list do not alter
                // ErrorList.
                strippedList.AddRange(errorList);
                ErrorList = strippedList;
            }
        }

        #endregion // Private Functions
    }
}
