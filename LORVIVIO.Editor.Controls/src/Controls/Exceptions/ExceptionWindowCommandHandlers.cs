using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;
using LORVIVIO.Editor.Controls.Extensions;
using LORVIVIO.Interop.Bugstar;
using LORVIVIO.Interop.Bugstar.Application;
using LORVIVIO.Interop.Microsoft.Office;
using LORVIVIO.Interop.Microsoft.Office.Outlook;
using LORVIVIO.Editor.Controls.RsCommentWindow;
using BugstarApplication = LORVIVIO.Interop.Bugstar.Application.BugstarApplication;
using IApplication = LORVIVIO.Configuration.IApplication;

namespace LORVIVIO.Editor.Controls.Exceptions
{
	/// <summary>
	/// Provides a <see cref="IExceptionWindowCommandHandlers" /> objects used to support :
	///     - Continuing past a handled exception.
	///     - Opening the universal log tool to view the application log file.
	///     - Generating a bug in bugstar describing the problem.
	///     - Generating an email describing the problem.
	///     - Quitting the application when an unhandled exception occurs.
	///     
	/// This command handler generates bugs and emails that contain the exception information
	/// along with the application log.
	/// </summary>
	public class ExceptionWindowCommandHandlers : IExceptionWindowCommandHandlers
	{
		/// <summary>
		/// The <see cref="IBugstarInfoProvider" /> object that provides information about what project/component to create bugs
		/// in.
		/// </summary>
		private readonly IBugstarInfoProvider _bugstarInfoProvider;

		/// <summary>
		/// The object that provides addresses in the to and cc fields when sending emails.
		/// </summary>
		private readonly IEmailRecipientProvider _emailRecipientProvider;
		
		/// <summary>
		/// The name of the product this is being used in.
		/// </summary>
		private readonly string _productName;

		/// <summary>
		/// The name of the project this is being used on.
		/// </summary>
		private readonly string _projectName;

		/// <summary>
		/// The configured Universal Log application that should be launched when the 'Show Application Log' command is performed.
		/// </summary>
		private readonly IApplication _universalLogApplicationConfig;

		/// <summary>
		/// Initializes a new instance of the <see cref="ExceptionWindowCommandHandlers"/>.
		/// </summary>
		/// <param name="bugstarInfoProvider">
		/// The <see cref="IBugstarInfoProvider" /> object that provides information about what project/component to create bugs
		/// in.
		/// </param>
		/// <param name="universalLogApplicationConfig">
		/// The configured Universal Log application that should be launched when the 'Show Application Log' command is
		/// performed.
		/// </param>
		/// <param name="emailRecipientProvider">
		/// The object that provides addresses in the to and cc fields when sending emails.
		/// </param>
		/// <param name="productName">
		/// The name of the product this is being used in.
		/// </param>
		/// <param name="projectName">
		/// The name of the project this is being used in.
		/// </param>
		public ExceptionWindowCommandHandlers(
			IBugstarInfoProvider bugstarInfoProvider,
			IApplication universalLogApplicationConfig,
			IEmailRecipientProvider emailRecipientProvider,
			string productName,
			string projectName)
		{
			// The Bugstar provider and the log tool config are required, while the email recipient
			// provider may be null and is null-checked where it is used.
			if (bugstarInfoProvider == null)
			{
				throw new ArgumentNullException(@"bugstarInfoProvider");
			}

			if (universalLogApplicationConfig == null)
			{
				throw new ArgumentNullException(@"universalLogApplicationConfig");
			}

			this._bugstarInfoProvider = bugstarInfoProvider;
			this._emailRecipientProvider = emailRecipientProvider;
			// Null names fall back to placeholder text so the bug summary and email subject always
			// have a prefix.
			this._productName = productName ?? @"Unknown Product";
			this._projectName = projectName ?? @"Unknown";
			this._universalLogApplicationConfig = universalLogApplicationConfig;
		}

		#region IExceptionWindowCommandHandlers Implementation

		/// <summary>
		/// Gets a value indicating whether the <see cref="IExceptionWindowCommandHandlers.OnContinue"/> method can be called.
		/// </summary>
		public bool CanContinue
		{
			get { return true; }
		}

		/// <summary>
		/// Gets a value indicating whether the <see cref="IExceptionWindowCommandHandlers.OnGenerateBug"/> method can be
		/// called.
		/// </summary>
		public bool CanGenerateBug
		{
			get { return true; }
		}

		/// <summary>
		/// Gets a value indicating whether the <see cref="IExceptionWindowCommandHandlers.OnGenerateEmail"/> method can be
		/// called.
		/// </summary>
		public bool CanGenerateEmail
		{
			// Checked on every read, so the email button is shown only on machines with Outlook
			// installed.
			get { return OutlookApplication.IsOutlookInstalled(); }
		}

		/// <summary>
		/// Gets a value indicating whether the <see cref="IExceptionWindowCommandHandlers.OnShowApplicationLog"/> method can be
		/// called.
		/// </summary>
		public bool CanShowApplicationLog
		{
			get { return true; }
		}

		/// <summary>
		/// Gets a value indicating whether the <see cref="IExceptionWindowCommandHandlers.OnQuit"/> method can be called.
		/// </summary>
		public bool CanQuit
		{
			get { return true; }
		}

		/// <summary>
		/// Called when the "Continue" button/command is executed.
		/// </summary>
		/// <param name="exception">
		/// The <see cref="Exception"/> associated with the window being closed.
		/// </param>
		public void OnContinue(Exception exception)
		{
		}

		/// <summary>
		/// Called when the "Generate Bug" button/command is executed.
		/// </summary>
		/// <param name="exception">
		/// The <see cref="Exception"/> associated with the window being closed.
		/// </param>
		public void OnGenerateBug(Exception exception)
		{
			BugstarApplication bugstarInstance = new BugstarApplication();
			// Bugs go through a running Bugstar instance, so the user is told and nothing is built
			// when it is not running.
			if (!bugstarInstance.IsBugstarRunning())
			{
				RsMessageBox.Show(
					Resources.WindowResources.BugstarNotRunningMessage,
					Resources.WindowResources.BugstarNotRunningCaption);

				return;
			}

			ExceptionFormatter formatter = new ExceptionFormatter(exception);

			try
			{
				PendingBug pendingBug = new PendingBug();
				pendingBug.Project = this._bugstarInfoProvider.BugstarProjectName;
				pendingBug.Summary = string.Format("{0} - {1}", this._productName, formatter.FormatHeading());
				pendingBug.Description = string.Join(Environment.NewLine, formatter.Format());
				pendingBug.Category = BugCategory.A;

				// The provider's default CC list and tags are added after the fixed "Exception"
				// tag, so every bug carries at least that one tag.
				this._bugstarInfoProvider.DefaultBugCCList.ForEach(cc => pendingBug.CCList.Add(cc));

				pendingBug.Tags.Add("Exception");
				this._bugstarInfoProvider.BugstarTags.ForEach(cc => pendingBug.Tags.Add(cc));

				pendingBug.Owner = this._bugstarInfoProvider.DefaultBugOwner;
				pendingBug.ComponentId = this._bugstarInfoProvider.BugstarComponentId;

				// The log is flushed before it is attached so the attachment holds the entries
				// written up to the failure.
				LogFactory.FlushApplicationLog();
				pendingBug.FileAttachments.Add(LogFactory.ApplicationLogFilename);

				// Subclasses hook in here to adjust the bug before the screenshot is added and the
				// bug is created.
				DecorateBug(pendingBug);

				// A screenshot is only possible when the main window is an RsWindow; otherwise the
				// bug is created without one.
				RsWindow window = System.Windows.Application.Current?.MainWindow as RsWindow;
				if (window != null)
				{
					// The bug is created inside the using block because the streamed attachment
					// reads from this stream, which must stay open until CreateBug returns.
					using (MemoryStream stream = new MemoryStream())
					{
						try
						{
							System.Windows.Media.Imaging.BitmapSource image = window.CaptureScreenshot();
							System.Windows.Media.Imaging.PngBitmapEncoder encoder =
								new System.Windows.Media.Imaging.PngBitmapEncoder();
							encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(image));
							encoder.Save(stream);

							// The encoder leaves the position at the end, so it is rewound so the
							// attachment reads the whole PNG.
							stream.Position = 0;

							pendingBug.AddStreamedAttachment("MainWindowScreenshot.png", stream);
						}
						catch (Exception ex)
						{
							LogFactory.ApplicationLog
								.ToolException(ex, "An exception occurred while attempting to capture a screen shot to attach to the bug.");
						}

						bugstarInstance.CreateBug(pendingBug);
					}
				}
				else
				{
					bugstarInstance.CreateBug(pendingBug);
				}
			}
			catch (Exception ex)
			{
				RsMessageBox.Show(Resources.WindowResources.CreateBugFailedMsg);
				return;
			}
		}

		/// <summary>
		/// Called when the "Generate Email" button/command is executed.
		/// </summary>
		/// <param name="exception">
		/// The <see cref="Exception"/> associated with the window being closed.
		/// </param>
		public void OnGenerateEmail(Exception exception)
		{
			try
			{
				RsCommentWindow.RsCommentWindow window = RsCommentWindowFactory.GetEmailCommentWindow();
				// Cancelling the comment window, or closing it with no result, sends nothing.
				if (window.ShowDialog() != true)
				{
					return;
				}

				using (LORVIVIO.Interop.Microsoft.Office.Outlook.IApplication outlook = OutlookApplication.Create())
				{
					using (IMailItem mail = (IMailItem)COMWrapper.Wrap(
						outlook.CreateItem(OlItemType.olMailItem), typeof(IMailItem)))
					{
						ExceptionFormatter exceptionFormatter = new ExceptionFormatter(exception);
						string header = exceptionFormatter.FormatHeading();
						IEnumerable<string> body = exceptionFormatter.Format();
						// Each line is HTML-encoded because the text goes into HTMLBody, where
						// characters such as angle brackets in messages or generic type names
						// would otherwise be read as markup.
						body = body.Select(WebUtility.HtmlEncode);

						mail.Subject = "[" + this._projectName + "] " + header;
						mail.HTMLBody =
							string.Format(
								CultureInfo.InvariantCulture,
								Resources.ExceptionWindowResources.EmailBodyFormat,
								window.Comment,
								string.Join(Environment.NewLine, body),
								Environment.UserName,
								Environment.MachineName);

						// A null provider or address leaves the recipient list empty; several
						// addresses are separated by semicolons.
						string[] toAddresses = this._emailRecipientProvider?.AuthorEmailAddress?.SafeSplit(';', true);
						if (toAddresses != null)
						{
							foreach (string to in toAddresses)
							{
								mail.Recipients.Add(to).Type = (int)OlMailRecipientType.olTo;
							}
						}

						// This reads AuthorEmailAddress again, the same value as the To list, so
						// each such address is added a second time as CC.
						string[] ccAddresses = this._emailRecipientProvider?.AuthorEmailAddress?.SafeSplit(';', true);
						if (ccAddresses != null)
						{
							foreach (string cc in ccAddresses)
							{
								mail.Recipients.Add(cc).Type = (int)OlMailRecipientType.olCC;
							}
						}

						mail.Recipients.ResolveAll();

						// The log is flushed first so the attached copy includes the latest
						// entries.
						LogFactory.FlushApplicationLog();
						string friendlyName = Path.GetFileName(LogFactory.ApplicationLogFilename);
						// The position argument is one past the body length, which places the
						// attachment after the body text.
						mail.Attachments.Add(
							LogFactory.ApplicationLogFilename,
							(int)OlAttachmentType.olByValue,
							mail.Body.Length + 1,
							friendlyName);

						// The mail is saved and opened for the user to review and send; it is
						// never sent automatically.
						mail.Save();
						mail.Display(false);
					}
				}
			}
			catch (Exception ex)
			{
				RsMessageBox.Show(Resources.ExceptionWindowResources.EmailFailedMsg);
				return;
			}
		}

		/// <summary>
		/// Called when the "Show Application Log" button/command is executed.
		/// </summary>
		/// <param name="exception">
		/// The <see cref="Exception"/> associated with the window being closed.
		/// </param>
		public void OnShowApplicationLog(Exception exception)
		{
			// The log is flushed before launching the viewer so it shows the latest entries.
			LogFactory.FlushApplicationLog();

			try
			{
				this._universalLogApplicationConfig.LaunchApplication(LogFactory.ApplicationLogFilename);
			}
			catch (Exception ex)
			{
				RsMessageBox.Show(Resources.WindowResources.ViewApplicationLogFailedMsg);
				return;
			}
		}

		/// <summary>
		/// Called when the "Quit" button/command is executed.
		/// </summary>
		/// <param name="exception">
		/// The <see cref="Exception"/> associated with the window being closed.
		/// </param>
		public void OnQuit(Exception exception)
		{
			RsApplication application = System.Windows.Application.Current as RsApplication;
			if (application != null)
			{
				// A nonzero exit code marks the run as failed for whatever started the process.
				Environment.ExitCode = 1;
				application.ForceExit();
			}
		}
		#endregion // IExceptionWindowCommandHandlers Implementation

		protected virtual void DecorateBug(PendingBug pendingBug)
		{
			
		}
	}
}
