using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using LORVIVIO.Base.Logging;
using LORVIVIO.Editor.Exceptions;

namespace LORVIVIO.Editor.Controls.Exceptions
{
	/// <summary>
	/// Displays information about an exception to the user.
	/// </summary>
	public partial class RsExceptionWindow : RsWindow
	{
		#region Constants

		private const string HelpUrl = @"https://help.example/display/TOOLS/Tools+Exception+Dialog";

		#endregion

		#region Fields

		/// <summary>
		/// The command handlers that the controls on this window will invoke.
		/// </summary>
		private readonly IExceptionWindowCommandHandlers _commandHandlers;

		/// <summary>
		/// The exception that is represented by this window.
		/// </summary>
		private readonly Exception _exception;

		/// <summary>
		/// A string containing the details of the exception, formatted in a way that displays them as required.
		/// </summary>
		private readonly string _exceptionDetails;

		/// <summary>
		/// The array of button to display in the window.
		/// </summary>
		private readonly ExceptionWindowButtons _visibleButtons;

		/// <summary>
		/// The last known height for the window when it was in its expanded state.
		/// </summary>
		private double _expandedWindowHeight;

		/// <summary>
		/// The last known minimum height for the window when it was in its expanded state.
		/// </summary>
		private double _expandedWindowMinHeight;

		#endregion

		#region Constructor and Destructor
		/// <summary>
		/// Initializes a new instance of the <see cref="RsExceptionWindow"/> class.
		/// </summary>
		/// <param name="exception">
		/// The exception that is creating this window.
		/// </param>
		/// <param name="commandHandlers">
		/// The <see cref="IExceptionWindowCommandHandlers" /> instance whose methods will be invoked when a button on this
		/// window is clicked.
		/// </param>
		/// <param name="visibleButtons">
		/// A set of flags that defines which buttons are visible.
		/// </param>
		public RsExceptionWindow(Exception exception, IExceptionWindowCommandHandlers commandHandlers, ExceptionWindowButtons visibleButtons)
		{
			if (exception == null)
			{
				throw new ArgumentNullException("exception");
			}

			if (commandHandlers == null)
			{
				throw new ArgumentNullException("commandHandlers");
			}

			this._commandHandlers = commandHandlers;
			this._exception = exception;
			ExceptionFormatter formatter = new ExceptionFormatter(exception);
			// Lines are joined with "\n" for the text box, while emails and bugs join them with
			// Environment.NewLine.
			this._exceptionDetails = string.Join("\n", formatter.Format());
			this._visibleButtons = visibleButtons;

			// The window is its own data context, so the XAML binds straight to the Show* and
			// Exception* properties; this is set before InitializeComponent so the bindings
			// resolve right away.
			this.DataContext = this;
			InitializeComponent();

			this.CommandBindings.Add(new CommandBinding(ExceptionCommands.Quit, this.OnQuit));
			this.CommandBindings.Add(new CommandBinding(ExceptionCommands.Continue, this.OnContinue));
			this.CommandBindings.Add(new CommandBinding(ExceptionCommands.LogBug, this.OnLogBug));
			this.CommandBindings.Add(new CommandBinding(ExceptionCommands.SendEmail, this.OnSendEmail));
			this.CommandBindings.Add(new CommandBinding(ExceptionCommands.ShowApplicationLog, this.OnShowApplicationLog));
		}
		#endregion

		#region Properties

		/// <summary>
		/// Gets a string containing the details of the exception, formatted in a way that displays them as required.
		/// </summary>
		public string ExceptionDetails
		{
			get
			{
				return this._exceptionDetails;
			}
		}

		/// <summary>
		/// Gets a string containing the type of the exception, formatted in a way that displays them as required.
		/// </summary>
		public string ExceptionType
		{
			get
			{
				return this._exception.GetType().FullName;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the continue button is visible.
		/// </summary>
		public bool ShowContinue
		{
			get
			{
				// A button is shown only when the caller asks for it and the handler supports it.
				return this._visibleButtons.HasFlag(ExceptionWindowButtons.Continue) && this._commandHandlers.CanContinue;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the log bug button is visible.
		/// </summary>
		public bool ShowGenerateBug
		{
			get
			{
				return this._visibleButtons.HasFlag(ExceptionWindowButtons.GenerateBug) && this._commandHandlers.CanGenerateBug;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the log bug email is visible.
		/// </summary>
		public bool ShowGenerateEmail
		{
			get
			{
				return this._visibleButtons.HasFlag(ExceptionWindowButtons.GenerateEmail) &&
					   this._commandHandlers.CanGenerateEmail;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the show application log button is visible.
		/// </summary>
		public bool ShowApplicationLog
		{
			get
			{
				return this._visibleButtons.HasFlag(ExceptionWindowButtons.ShowApplicationLog) && this._commandHandlers.CanShowApplicationLog;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the quit button is visible.
		/// </summary>
		public bool ShowQuit
		{
			get
			{
				return this._visibleButtons.HasFlag(ExceptionWindowButtons.Quit) && this._commandHandlers.CanQuit;
			}
		}

		/// <summary>
		/// Gets the instance of the exception that is assigned to this window.
		/// </summary>
		public Exception ThrownException
		{
			get
			{
				return this._exception;
			}
		}

		#endregion

		#region Methods

		protected override void HandleContextHelp()
		{
			Process.Start(HelpUrl);
		}
		#endregion

		#region Event Handlers

		/// <summary>
		/// Adjust the window height when the details toggle changes from collapsed to expanded.
		/// </summary>
		/// <param name="sender">
		/// Event sender.
		/// </param>
		/// <param name="e">
		/// Event arguments.
		/// </param>
		private void DetailsToggle_OnExpanded(object sender, RoutedEventArgs e)
		{
			// While expanded the window can be resized by hand, so height is managed here rather
			// than by SizeToContent.
			this.ResizeMode = ResizeMode.CanResize;
			this.DetailsTextBox.Visibility = Visibility.Visible;
			this.SizeToContent = SizeToContent.Manual;

			// A zero height means this is the first expansion: the text box's minimum height and
			// vertical margins are added, for example 200 + 4 + 0 = 204 pixels, and the result
			// becomes the minimum height. Later expansions restore the height the user last had.
			if (this._expandedWindowHeight == 0)
			{
				this.Height += this.DetailsTextBox.MinHeight + this.DetailsTextBox.Margin.Top + this.DetailsTextBox.Margin.Bottom;
				this._expandedWindowMinHeight = this.Height;
			}
			else
			{
				this.Height = this._expandedWindowHeight;
			}

			this.MinHeight = this._expandedWindowMinHeight;
		}

		/// <summary>
		/// Adjust the window height when the details toggle changes from expanded to collapsed.
		/// </summary>
		/// <param name="sender">
		/// Event sender.
		/// </param>
		/// <param name="e">
		/// Event arguments.
		/// </param>
		private void DetailsToggle_OnCollapsed(object sender, RoutedEventArgs e)
		{
			// The expanded height is saved before collapsing so the next expansion can restore it.
			this._expandedWindowHeight = this.Height;
			// The minimum height is cleared so SizeToContent can shrink the window back to its
			// collapsed size.
			this.MinHeight = 0;

			this.ResizeMode = ResizeMode.NoResize;
			this.DetailsTextBox.Visibility = Visibility.Collapsed;
			this.SizeToContent = SizeToContent.Height;
		}

		/// <summary>
		/// Called when the continue button is clicked.
		/// </summary>
		/// <param name="s">
		/// The sender of this event.
		/// </param>
		/// <param name="e">
		/// The event args that describes the routed event that was invoked.
		/// </param>
		private void OnContinue(object s, ExecutedRoutedEventArgs e)
		{
			this._commandHandlers.OnContinue(this._exception);
			this.Close();
		}

		/// <summary>
		/// Called when the show application log button is clicked.
		/// </summary>
		/// <param name="sender">
		/// The sender of the event.
		/// </param>
		/// <param name="e">
		/// The event args that describes the routed event that was invoked.
		/// </param>
		private void OnShowApplicationLog(object sender, ExecutedRoutedEventArgs e)
		{
			// This and the log bug and email handlers leave the window open, so the user can still
			// choose Continue or Quit afterwards.
			this._commandHandlers.OnShowApplicationLog(this._exception);
		}

		/// <summary>
		/// Called when the log bug button is clicked.
		/// </summary>
		/// <param name="s">
		/// The sender of this event.
		/// </param>
		/// <param name="e">
		/// The event args that describes the routed event that was invoked.
		/// </param>
		private void OnLogBug(object s, ExecutedRoutedEventArgs e)
		{
			this._commandHandlers.OnGenerateBug(this._exception);
		}

		/// <summary>
		/// Called when the quit button is clicked.
		/// </summary>
		/// <param name="s">
		/// The sender of this event.
		/// </param>
		/// <param name="e">
		/// The event args that describes the routed event that was invoked.
		/// </param>
		private void OnQuit(object s, ExecutedRoutedEventArgs e)
		{
			this._commandHandlers.OnQuit(this._exception);
			// Close runs after OnQuit, so it only matters when the handler found no application to
			// exit.
			this.Close();
		}

		/// <summary>
		/// Called when the log bug email button is clicked.
		/// </summary>
		/// <param name="s">
		/// The sender of this event.
		/// </param>
		/// <param name="e">
		/// The event args that describes the routed event that was invoked.
		/// </param>
		private void OnSendEmail(object s, ExecutedRoutedEventArgs e)
		{
			this._commandHandlers.OnGenerateEmail(this._exception);
		}
		#endregion
	}
}
