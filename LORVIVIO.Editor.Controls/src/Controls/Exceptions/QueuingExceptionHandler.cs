using System;
using System.Collections.Generic;

namespace LORVIVIO.Editor.Controls.Exceptions
{
	/// <summary>
	/// Wraps another <see cref="IExceptionHandler"/> so that exceptions are only
	/// passed to the wrapped handler one at a time.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Exceptions are buffered into a queue if they are handled while another
	/// exception is already being shown in the wrapped handler. Once the wrapped
	/// handler completes it is passed the next exception in the queue, which
	/// allows for sequential dialog boxes or other forms of communication.
	/// </para>
	/// </remarks>
	public class QueuingExceptionHandler : IExceptionHandler
	{
		private readonly IExceptionHandler _exceptionHandlerToWrap;
		private readonly Queue<Exception> _pendingExceptionsToShow = new Queue<Exception>();

		private bool _exceptionsBeingHandled;

		/// <summary>
		/// Initializes a new instance of the <see cref="QueuingExceptionHandler"/> class,
		/// using a specified inner handler to actually process the exceptions.
		/// </summary>
		/// <param name="exceptionHandlerToWrap">The exception handler that should be invoked with each exception.</param>
		public QueuingExceptionHandler(IExceptionHandler exceptionHandlerToWrap)
		{
			if (exceptionHandlerToWrap == null)
			{
				throw new ArgumentNullException("exceptionHandlerToWrap");
			}

			_exceptionHandlerToWrap = exceptionHandlerToWrap;
		}

		/// <summary>
		/// Processes an unhandled exception.
		/// </summary>
		/// <param name="exception">The unhandled exception.</param>
		public void HandleException(Exception exception)
		{
			lock (_pendingExceptionsToShow)
			{
				_pendingExceptionsToShow.Enqueue(exception);
			}

			// This flag is not locked, so the queue is only drained one at a time when all calls
			// come from one thread, such as a nested call while a modal dialog pumps messages; the
			// nested call just enqueues and returns.
			if (_exceptionsBeingHandled)
			{
				// We're already processing exceptions, so just
				// wait around until we're done.
				return;
			}

			try
			{
				_exceptionsBeingHandled = true;

				Exception nextExceptionToShow;
				// The loop keeps taking exceptions queued while the wrapped handler ran, so each
				// one is shown in turn after the current one.
				while (TryGetNextExceptionToShow(out nextExceptionToShow))
				{
					if (nextExceptionToShow == null)
					{
						// This should never happen, but just in case.
						return;
					}

					_exceptionHandlerToWrap.HandleException(nextExceptionToShow);
				}
			}
			finally
			{
				// Resetting in finally means a throwing inner handler does not leave later
				// exceptions queued forever.
				_exceptionsBeingHandled = false;
			}
		}

		private bool TryGetNextExceptionToShow(out Exception exception)
		{
			lock (_pendingExceptionsToShow)
			{
				if (_pendingExceptionsToShow.Count > 0)
				{
					exception = _pendingExceptionsToShow.Dequeue();
					return true;
				}

				exception = null;
				return false;
			}
		}
	}
}
