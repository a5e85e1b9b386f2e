#region Imports
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
#endregion // Imports

namespace LORVIVIO.Base.Logging
{
    /// <summary>
    /// Represents an immutable logging context.
    /// </summary>
    internal class LogContext
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="LogContext"/> class.
        /// </summary>
        /// <param name="context">
        /// Logging context.
        /// </param>
        /// <param name="parent">
        /// Parent context, or null.
        /// </param>
        public LogContext(String context, LogContext parent)
        {
            // Both fields are set once and never changed afterwards, so a context chain may be
            // shared by several async flows.
            this.Context = context;
            this.Parent = parent;
        }
        #endregion // Constructors
        
        #region Properties
        /// <summary>
        /// Gets the context name.
        /// </summary>
        public String Context { get; private set; }

        /// <summary>
        /// Gets the parent context, or null.
        /// </summary>
        public LogContext Parent { get; private set; }
        #endregion // Properties
    }

    /// <summary>
    /// Represents a stack of logging contexts, backed by an <see cref="AsyncLocal{T}"/>.
    /// </summary>
    internal class LogContextStack : IEnumerable<String>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LogContextStack"/> class.
        /// </summary>
        public LogContextStack()
        {
        }

        #region Properties
        /// <summary>
        /// Gets the current logging context, or null.
        /// </summary>
        public LogContext Current => _currentContext.Value;

        /// <summary>
        /// Gets a value indicating whether the logging context stack contains any values.
        /// </summary>
        public Boolean HasValues => _currentContext.Value != null;
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Pushes an instance of <see cref="LogContext"/> with the specified context onto
        /// the async local current context.
        /// </summary>
        /// <param name="context">
        /// The new logging context.
        /// </param>
        /// <returns>
        /// A disposable structure that restores the current context to its state when this
        /// function was executed.
        /// </returns>
        public IDisposable Push(String context)
        {
            // The new context links to the current one, so pushing never changes an existing
            // chain.
            _currentContext.Value = new LogContext(context, _currentContext.Value);
            
            // Disposing pops whatever context is current when Dispose runs, not the one this Push
            // created, so scopes must be disposed in reverse order on the same async flow.
            // Disposing twice pops twice, and disposing with an empty stack throws
            // NullReferenceException.
            return new DisposableScope(
                () => { _currentContext.Value = _currentContext.Value.Parent; });
        }

        /// <summary>
        /// Returns an enumerator that iterates through the context stack.
        /// </summary>
        /// <returns>
        /// An enumerator that iterates through the context stack.
        /// </returns>
        public IEnumerator<String> GetEnumerator()
        {
            // Enumeration runs from the innermost context out to the outermost and is lazy: the
            // chain is taken when MoveNext is first called, not when GetEnumerator is called.
            LogContext context = _currentContext.Value;
            while (context != null)
            {
                yield return context.Context;
                context = context.Parent;
            }
        }

        /// <summary>
        /// Returns an enumerator that iterates through the context stack.
        /// </summary>
        /// <returns>
        /// An enumerator that iterates through the context stack.
        /// </returns>
        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
        #endregion // Methods

        #region Fields
        /// <summary>
        /// Contains the async local current context.
        /// </summary>
        private readonly AsyncLocal<LogContext> _currentContext = new AsyncLocal<LogContext>();
        #endregion // Fields

        /// <summary>
        /// Disposable object that runs the specified action when it is disposed.
        /// </summary>
        private class DisposableScope : IDisposable
        {
            private readonly Action _disposeAction;

            public DisposableScope(Action disposeAction)
            {
                _disposeAction = disposeAction;
            }

            public void Dispose() => _disposeAction.Invoke();
        }
    }
}
