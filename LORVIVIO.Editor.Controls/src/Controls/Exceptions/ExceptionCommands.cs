using System.Windows.Input;

namespace LORVIVIO.Editor.Controls.Exceptions
{
	/// <summary>
	/// Represents a set of commands used in the <see cref="RsExceptionWindow" /> class.
	/// </summary>
	public sealed class ExceptionCommands
	{
		#region Fields
		/// <summary>
		/// One lock guards the lazy creation of every command below.
		/// </summary>
		private static object _syncRoot = new object();

		private static RoutedCommand _continueCommand;
		private static RoutedCommand _logBugCommand;
		private static RoutedCommand _quitCommand;
		private static RoutedCommand _sendEmailCommand;
		private static RoutedCommand _showApplicationLogCommand;
		#endregion // Fields

		#region Constructor
		public ExceptionCommands() { }
		#endregion // Constructor

		#region Properties
		/// <summary>
		/// Gets the command that tells the command handler that the 'Continue' button was clicked.
		/// </summary>
		public static RoutedCommand Continue
		{
			get
			{
				// Double-checked creation: the outer test skips the lock once the command exists,
				// and the inner test stops two threads that both passed the outer test from
				// creating two instances. The other properties follow the same pattern.
				if (_continueCommand == null)
				{
					lock (_syncRoot)
					{
						if (_continueCommand == null)
						{
							_continueCommand = new RoutedCommand("ContinueCommand", typeof(ExceptionCommands));
						}
					}
				}

				return _continueCommand;
			}
		}

		/// <summary>
		/// Gets the command that tells the command handler that the 'Log Bug' button was clicked.
		/// </summary>
		public static RoutedCommand LogBug
		{
			get
			{
				if (_logBugCommand == null)
				{
					lock (_syncRoot)
					{
						if (_logBugCommand == null)
						{
							_logBugCommand = new RoutedCommand("LogBugCommand", typeof(ExceptionCommands));
						}
					}
				}

				return _logBugCommand;
			}
		}

		/// <summary>
		/// Gets the command that tells the command handler that the 'Quit' button was clicked.
		/// </summary>
		public static RoutedCommand Quit
		{
			get
			{
				if (_quitCommand == null)
				{
					lock (_syncRoot)
					{
						if (_quitCommand == null)
						{
							_quitCommand = new RoutedCommand("QuitCommand", typeof(ExceptionCommands));
						}
					}
				}

				return _quitCommand;
			}
		}

		/// <summary>
		/// Gets the command that tells the command handler that the 'Send Email' button was clicked.
		/// </summary>
		public static RoutedCommand SendEmail
		{
			get
			{
				if (_sendEmailCommand == null)
				{
					lock (_syncRoot)
					{
						if (_sendEmailCommand == null)
						{
							_sendEmailCommand = new RoutedCommand("SendEmailCommand", typeof(ExceptionCommands));
						}
					}
				}

				return _sendEmailCommand;
			}
		}

		/// <summary>
		/// Gets the command that tells the command handler that the 'Show Application Log' button was clicked.
		/// </summary>
		public static RoutedCommand ShowApplicationLog
		{
			get
			{
				if (_showApplicationLogCommand == null)
				{
					lock (_syncRoot)
					{
						if (_showApplicationLogCommand == null)
						{
							_showApplicationLogCommand = new RoutedCommand("ShowApplicationLogCommand", typeof(ExceptionCommands));
						}
					}
				}

				return _showApplicationLogCommand;
			}
		}
		#endregion // Properties
	}
} // LORVIVIO.Editor.Controls.Exceptions
