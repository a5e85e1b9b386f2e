using System;
using LORVIVIO.Base.Extensions;

namespace LORVIVIO.Editor.Controls.Exceptions
{
    /// <summary>
    /// Provides an implementation of the <see cref="IExceptionHandler"/> that
    /// allows multiple handlers to be used with a single one.
    /// </summary>
    public class CompositeExceptionHandler : IExceptionHandler
    {
        #region Fields
        /// <summary>
        /// The underlying exception handlers.
        /// </summary>
        private readonly IExceptionHandler[] _handlers;
        #endregion

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="CompositeExceptionHandler"/>
        /// to use the specified exception handlers.
        /// </summary>
        /// <param name="handlers">
        /// A collection that represents the handlers used within this composite object.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// The <paramref name="handlers"/> argument is <c>null</c>.
        /// </exception>
        public CompositeExceptionHandler(params IExceptionHandler[] handlers)
        {
            // An empty array is allowed and makes HandleException do nothing.
            if (handlers == null)
            {
                throw new ArgumentNullException("handlers");
            }

            this._handlers = handlers;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Handles the specified exception.
        /// </summary>
        /// <param name="ex">
        /// The exception that should be handled.
        /// </param>
        public void HandleException(Exception ex)
        {
            // Handlers run in the given order; an exception thrown by one stops the rest.
            foreach (IExceptionHandler handler in this._handlers)
            {
                handler.HandleException(ex);
            }
        }
        #endregion
    }
}
