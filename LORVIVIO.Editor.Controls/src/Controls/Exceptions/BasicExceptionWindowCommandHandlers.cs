using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Linq;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Interop.Microsoft.Office;
using LORVIVIO.Interop.Microsoft.Office.Outlook;
using LORVIVIO.Editor.Controls.RsCommentWindow;

namespace LORVIVIO.Editor.Controls.Exceptions
{
	/// <summary>
	/// Provides a very basic <see cref="IExceptionWindowCommandHandlers" /> objects used to support :
	///     - Continuing past a handled exception.
	///     - Opening the universal log tool to view the application log file.
	///     - Quitting the application when an unhandled exception occurs.
	/// </summary>
	public class BasicExceptionWindowCommandHandlers : IExceptionWindowCommandHandlers
	{
		/// <summary>
		/// The object that provides email addresses in the to and cc fields when sending emails.
		/// </summary>
		private readonly IEmailRecipientProvider _emailRecipientProvider;

		/// <summary>
		/// Initializes a new instance of the <see cref="BasicExceptionWindowCommandHandlers"/>.
		/// </summary>
		/// <param name="emailRecipientProvider">
		/// The object that provides email addresses in the to and cc fields when sending emails.
		/// </param>
		public BasicExceptionWindowCommandHandlers(IEmailRecipientProvider emailRecipientProvider)
		{
			// A null provider is allowed; emails are then created with no recipients.
			this._emailRecipientProvider = emailRecipientProvider;
		}

		#region IExceptionWindowCommandHandlers Implementation

		/// <summary>
		/// Gets a value indicating whether the <see cref="IExceptionWindowCommandHandlers.OnContinue"/> method can be called.
		/// </summary>
		public virtual bool CanContinue
		{
			get { return true; }
		}

		/// <summary>
		/// Gets a value indicating whether the <see cref="IExceptionWindowCommandHandlers.OnGenerateBug"/> method can be
		/// called.
		/// </summary>
		public virtual bool CanGenerateBug
		{
			// Bug creation is off here, so the button is hidden and OnGenerateBug throws if it is
			// called anyway.
			get { return false; }
		}

		/// <summary>
		/// Gets a value indicating whether the <see cref="IExceptionWindowCommandHandlers.OnGenerateEmail"/> method can be
		/// called.
		/// </summary>
		public virtual bool CanGenerateEmail
		{
			get { return OutlookApplication.IsOutlookInstalled(); }
		}

		/// <summary>
		/// Gets a value indicating whether the <see cref="IExceptionWindowCommandHandlers.OnShowApplicationLog"/> method can be
		/// called.
		/// </summary>
		public virtual bool CanShowApplicationLog
		{
			get { return true; }
		}

		/// <summary>
		/// Gets a value indicating whether the <see cref="IExceptionWindowCommandHandlers.OnQuit"/> method can be called.
		/// </summary>
		public virtual bool CanQuit
		{
			get { return true; }
		}

		/// <summary>
		/// Called when the "Continue" button/command is executed.
		/// </summary>
		/// <param name="exception">
		/// The <see cref="Exception"/> associated with the window being closed.
		/// </param>
		public virtual void OnContinue(Exception exception)
		{
		}

		/// <summary>
		/// Called when the "Generate Bug" button/command is executed.
		/// </summary>
		/// <param name="exception">
		/// The <see cref="Exception"/> associated with the window being closed.
		/// </param>
		public virtual void OnGenerateBug(Exception exception)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Called when the "Generate Email" button/command is executed.
		/// </summary>
		/// <param name="exception">
		/// The <see cref="Exception"/> associated with the window being closed.
		/// </param>
		public virtual void OnGenerateEmail(Exception exception)
		{
			try
			{
				RsCommentWindow.RsCommentWindow window = RsCommentWindowFactory.GetEmailCommentWindow();
				if (window.ShowDialog() != true)
				{
					return;
				}

				using (IApplication outlook = OutlookApplication.Create())
				{
					using (IMailItem mail = (IMailItem)COMWrapper.Wrap(
						outlook.CreateItem(OlItemType.olMailItem), typeof(IMailItem)))
					{
						ExceptionFormatter exceptionFormatter = new ExceptionFormatter(exception);

						// The subject has no project prefix and the body is not HTML-encoded
						// before it goes into HTMLBody.
						mail.Subject = exceptionFormatter.FormatHeading();
						mail.HTMLBody =
							string.Format(
								CultureInfo.InvariantCulture,
								Resources.ExceptionWindowResources.EmailBodyFormat,
								window.Comment,
								string.Join(Environment.NewLine, exceptionFormatter.Format()),
								Environment.UserName,
								Environment.MachineName);

						string[] toAddresses = this._emailRecipientProvider?.AuthorEmailAddress?.SafeSplit(';', true);
						if (toAddresses != null)
						{
							foreach (string to in toAddresses)
							{
								mail.Recipients.Add(to).Type = (int)OlMailRecipientType.olTo;
							}
						}

						// This reads AuthorEmailAddress again, so the same addresses also appear
						// as CC.
						string[] ccAddresses = this._emailRecipientProvider?.AuthorEmailAddress?.SafeSplit(';', true);
						if (ccAddresses != null)
						{
							foreach (string cc in ccAddresses)
							{
								mail.Recipients.Add(cc).Type = (int)OlMailRecipientType.olCC;
							}
						}

						mail.Recipients.ResolveAll();

						LogFactory.FlushApplicationLog();
						string friendlyName = Path.GetFileName(LogFactory.ApplicationLogFilename);
						mail.Attachments.Add(
							LogFactory.ApplicationLogFilename,
							(int)OlAttachmentType.olByValue,
							mail.Body.Length + 1,
							friendlyName);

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
		public virtual void OnShowApplicationLog(Exception exception)
		{
			LogFactory.FlushApplicationLog();

			try
			{
				// The log file is opened with whatever program the shell links to its file type.
				Process.Start(LogFactory.ApplicationLogFilename);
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
		public virtual void OnQuit(Exception exception)
		{
			// Any application type implementing this interface can be force-exited, not only
			// RsApplication.
			IRsUserInterfaceApplication application = System.Windows.Application.Current as IRsUserInterfaceApplication;
			if (application != null)
			{
				Environment.ExitCode = 1;
				application.ForceExit();
			}
		}
		#endregion // IExceptionWindowCommandHandlers Implementation
	}
}
