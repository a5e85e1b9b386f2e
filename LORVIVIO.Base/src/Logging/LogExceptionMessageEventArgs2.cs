/*
 * Carries an exception alongside a log message, always at LogLevel.Error, with or without a
 * context string.
 */
using System; 

namespace LORVIVIO.Base.Logging 
{ 
	public class LogExceptionMessageEventArgs2 : LogMessageEventArgs 
	{ 
		public Exception Exception
		{ 
			get; 
			// Set only by the constructors.
			private set; 
		} 

		public LogExceptionMessageEventArgs2(Exception ex, String msg)
			: base(LogLevel.Error, msg)
		{ 
			this.Exception = ex; 
		} 

		public LogExceptionMessageEventArgs2(Exception ex, String ctx, String msg)
			: base(LogLevel.Error, ctx, msg)
		{ 
			this.Exception = ex; 
		} 
	} 
} 
