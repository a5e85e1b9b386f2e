/*
 * Builds and sends plain-text email notifications over SMTP. Subclasses set Subject and Body in
 * their constructors, and callers then call Send. Send turns the recipients into a de-duplicated
 * address list, rewriting any address whose redirect pattern matches. It sends one message to all
 * of them through the current studio's ExchangeServer. Nothing is sent when no address remains or
 * no server is configured, and only the missing server is logged; a failure while sending is
 * logged, not thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Text.RegularExpressions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;

namespace LORVIVIO.Pipeline.Automation.Common.Notifications
{
    /// <summary>
    /// A notification sent by email.
    /// </summary>
    public interface IEmailNotification
    {
        String Subject { get; }
        String Body { get; }
        void Send(IEnumerable<IEmailRecipient> recipients, IDictionary<String, EmailRedirect> redirects);
    } // IEmailNotification

    /// <summary>
    /// Email notification through the studio's mail server (the studio's ExchangeServer setting).
    /// </summary>
    public abstract class EmailNotification : IEmailNotification
    {
        protected static readonly String LOG_CTX = "Email Notification";

        public String Subject { get; protected set; }
        public String Body { get; protected set; }
        protected ILog Log { get; private set; }
        protected CommandOptions Options { get; private set; }

        protected EmailNotification(ILog log, CommandOptions options)
        {
            this.Log = log;
            this.Options = options;
        }

        /// <summary>
        /// Send to the recipients, each redirected when its address matches a redirect's pattern.
        /// </summary>
        public virtual void Send(IEnumerable<IEmailRecipient> recipients, IDictionary<String, EmailRedirect> redirects = null)
        {
            ICollection<String> addresses = new List<String>();
            foreach (IEmailRecipient recipient in recipients)
            {
                // Name is used only when Email is null, so a recipient whose Email is an empty
                // string is skipped rather than falling back to Name.
                String address = recipient.Email ?? recipient.Name;
                if (String.IsNullOrEmpty(address))
                    continue;
                if (null != redirects)
                {
                    // Keys are case-insensitive regular expressions, tried in the dictionary's
                    // enumeration order, and the first match wins. With no match, FirstOrDefault
                    // yields a default pair whose Value is null, which the next check detects. For
                    // example, a key of ".*" sends every recipient to that one redirect's Email.
                    KeyValuePair<String, EmailRedirect> redirect = redirects.FirstOrDefault(r => Regex.IsMatch(address, r.Key, RegexOptions.IgnoreCase));
                    if (null != redirect.Value)
                        address = redirect.Value.Email;
                }
                // De-duplication runs after redirecting, so several recipients redirected to one
                // address give a single To entry. The string comparison is case-sensitive.
                if (!addresses.Contains(address))
                    addresses.Add(address);
            }
            if (!addresses.Any())
                return;

            // Each link of the configuration chain is null-checked, so a missing options object,
            // config or current studio counts as having no server.
            String server = (null != Options && null != Options.Config && null != Options.Config.CurrentStudio) ?
                Options.Config.CurrentStudio.ExchangeServer : null;
            if (String.IsNullOrEmpty(server))
            {
                Log.Message("No mail server set; notification '{0}' for {1} not sent.", this.Subject, String.Join(", ", addresses));
                return;
            }
            try
            {
                using (MailMessage message = new MailMessage())
                {
                    // The sender is the automation mailbox at the server's host name. MailAddress
                    // throws on a malformed result, and the catch below logs that failure.
                    message.From = new MailAddress(String.Format("automation@{0}", server));
                    foreach (String address in addresses)
                        message.To.Add(address);
                    message.Subject = this.Subject;
                    message.Body = this.Body;
                    // The message goes by SMTP to the same host on the client's default port. Both
                    // using blocks dispose the client and the message once Send returns or throws.
                    using (SmtpClient client = new SmtpClient(server))
                        client.Send(message);
                }
            }
            catch (Exception ex)
            {
                Log.ToolException(ex, "Error sending notification '{0}'.", this.Subject);
            }
        }

        /// <summary>
        /// Each paragraph is followed by a blank line, so a non-empty result ends with two line
        /// breaks. A null sequence yields an empty string.
        /// </summary>
        protected static String Paragraphs(IEnumerable<String> paragraphs)
        {
            StringBuilder sb = new StringBuilder();
            foreach (String paragraph in paragraphs ?? Enumerable.Empty<String>())
                sb.AppendLine(paragraph).AppendLine();
            return (sb.ToString());
        }
    } // EmailNotification
} // LORVIVIO.Pipeline.Automation.Common.Notifications namespace
