using System;

namespace LORVIVIO.Editor.Controls.Exceptions
{
	/// <summary>
	/// Provides a <see cref="IExceptionHandler" /> object that is used to process
	/// an unhandled exception from the main thread by creating an exception window
	/// and displaying this to the user.
	/// </summary>
	internal class WindowUnhandledExceptionHandler : IExceptionHandler
	{
		/// <summary>
		/// The <see cref="IExceptionWindowFactory" /> object that gives us the correct exception window to display.
		/// </summary>
		private readonly IExceptionWindowFactory _exceptionWindowFactory;

		/// <summary>
		/// Initializes a new instance of the <see cref="WindowUnhandledExceptionHandler" /> class.
		/// </summary>
		/// <param name="exceptionWindowFactory">
		/// The <see cref="IExceptionWindowFactory" /> object that gives us the correct exception window to display.
		/// </param>
		public WindowUnhandledExceptionHandler(IExceptionWindowFactory exceptionWindowFactory)
		{
			if (exceptionWindowFactory == null)
			{
				throw new ArgumentNullException("exceptionWindowFactory");
			}

			this._exceptionWindowFactory = exceptionWindowFactory;
		}

		/// <summary>
		/// Processes the provided exception by creating a modal exception window and waiting for it
		/// to close before returning.
		/// </summary>
		/// <param name="ex">
		/// The exception to handle.
		/// </param>
		public void HandleException(Exception ex)
		{
			// ShowDialog blocks until the window closes, which lets the queuing wrapper show
			// exceptions one after another.
			this._exceptionWindowFactory.CreateExceptionWindow(ex).ShowDialog();
		}
	}
}
