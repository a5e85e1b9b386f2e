using System;
using System.Linq;
using System.Net.Mail;
using LORVIVIO.Base;
using LORVIVIO.Base.Windows;
using LORVIVIO.Base.ConfigParser;
using LORVIVIO.Configuration;

namespace LORVIVIO.UniversalLog.Util
{
    /// <summary>
    /// Email class
    /// </summary>
    public static class Email
    {
        /// <summary>
        /// Send email - can be either technical report (with logfile attachments)
        /// or metrics (no attachments).
        /// </summary>
        /// <param name="gv"></param>
        /// <param name="recipients"></param>
        /// <param name="subject"></param>
        /// <param name="body"></param>
        /// <param name="attachments"></param>
        public static void SendEmail(ConfigGameView gv, String[] recipients, String subject, String body, String[] attachments)
        {
            SendEmail(gv, gv.UserEmailAddress, recipients, subject, body, attachments);
        }

        /// <summary>
        /// Send email from the user the tools configuration names, through the mail server the
        /// game configuration names.
        /// </summary>
        public static void SendEmail(IConfig config, String[] recipients, String subject, String body, String[] attachments)
        {
            using (ConfigGameView gv = new ConfigGameView())
                SendEmail(gv, config.EmailAddress, recipients, subject, body, attachments);
        }

        private static void SendEmail(ConfigGameView gv, String from, String[] recipients, String subject, String body, String[] attachments)
        {
            // Create the email message
            MailMessage message = new MailMessage();

            // Set up some strings for the error and success messages
            string recipientsString = "";
            string attachmentsString = "";

            try
            {
                // Set the recipients
                foreach (string recipient in recipients)
                {
                    // An invalid address throws FormatException, which goes to the generic handler
                    // below, so nothing is sent.
                    message.To.Add(new MailAddress(recipient));
                    recipientsString += (recipient + "\n");
                }


                // Add the files we're interested in
                foreach (string file in attachments)
                {
                    // Missing files are left out quietly but still listed in the failure text, so
                    // a manual resend shows what was intended.
                    if (System.IO.File.Exists(file))
                    {
                        message.Attachments.Add(new Attachment(file));
                    }

                    attachmentsString += (file + "\n");
                }

                // Set the body for the email
                message.Body = body;

                // Set the subject for the email
                message.Subject = subject;

                // Set the from address
                message.From = new MailAddress(from);

                // Get an SmtpClient object
                String mailhost = gv.LogMailServerHost;
                int port = gv.LogMailServerPort;
                SmtpClient client = new SmtpClient(mailhost, port);

                // Send the message
                client.Send(message);
            }
            catch (SmtpException)
            {
                String errStr = String.Format("E-mail failed to send, either the server is down or a firewall issue.  You can send it manually:\n\nRecipient(s) were:\n{0}\nBody was:\n{1}\n\nAttachments were:\n{2}", recipientsString, body, attachmentsString);
                System.Windows.MessageBox.Show(errStr, "Error sending e-mail!");
                return;
            }
            catch (Exception ex)
            {
                // Handle generic exceptions
                ExceptionStackTraceDlg mesg = new ExceptionStackTraceDlg(ex, "*tools@studio.example", "NORTALOR Tools");
                mesg.ShowDialog();
                return;
            }
        }
        public static void SendEmail(String[] recipients, String subject, String body, String[] attachments)
        {
            using(ConfigGameView gv = new ConfigGameView())
                SendEmail(gv, recipients, subject, body, attachments);
        }

        public static void SendEmail(String subject, String body, String[] attachments)
        {
            using (ConfigGameView gv = new ConfigGameView())
            {
                String[] logEmailAddresses = gv.ConfigCoreView.GetLogMailAddresses()?.ToArray();
                // With no log mail addresses configured, nothing is sent and no message is shown.
                if (logEmailAddresses == null || logEmailAddresses.Length == 0)
                {
                    return;
                }

                SendEmail(gv, logEmailAddresses, subject, body, attachments);
            }
        }
    }
}
