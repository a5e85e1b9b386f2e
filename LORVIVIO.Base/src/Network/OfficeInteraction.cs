using System;

namespace LORVIVIO.Base.Network
{

    public class OfficeInteraction
    {
        #region Static Controller Methods
        /// <summary>
        /// Create an email using Outlook.
        /// </summary>
        /// <param name="recipients">List of recipient email addresses.</param>
        /// <param name="subject">Subject line.</param>
        /// <param name="body">Body contents.</param>
        /// <param name="attachments">Collection of attachment filenames.</param>
        public static void CreateEmail(String[] recipients, String subject, 
            String body, String[] attachments) 
        {
            // This starts, or attaches to, Outlook through COM by its class ID. It throws if
            // Outlook is not installed.
            Microsoft.Office.Interop.Outlook.Application outlookApp = (Microsoft.Office.Interop.Outlook.Application)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("0006F03A-0000-0000-C000-000000000046")));
            Microsoft.Office.Interop.Outlook.MailItem mailItem = (Microsoft.Office.Interop.Outlook.MailItem)outlookApp.CreateItem(Microsoft.Office.Interop.Outlook.OlItemType.olMailItem);
            // recipients and attachments must not be null. Pass empty arrays when there are none.
            foreach (String recipient in recipients)
                mailItem.Recipients.Add(recipient);
            mailItem.Body = body;
            mailItem.Subject = subject;
            // Each attachment must be a path to an existing file, or Outlook throws part-way
            // through and leaves the mail half-built.
            foreach (String attachment in attachments)
                mailItem.Attachments.Add(attachment, Type.Missing, Type.Missing, Type.Missing);

            // The mail is only shown to the user and never sent here. The user decides whether to
            // send it.
            mailItem.Display(Type.Missing);
        }
        #endregion // Static Controller Methods
    }

} // End of namespace
