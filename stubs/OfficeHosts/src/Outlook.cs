// Stands in for the Microsoft Outlook application (ProgId "Outlook.Application"): mail items with
// their recipients and attachments, kept in the drafts folder when saved and the outbox when sent.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace OfficeHosts.Outlook
{
    /// <summary>
    /// Outlook's application object. The folders are shared by every instance, as one Outlook
    /// serves every caller on the machine.
    /// </summary>
    [ProgId("Outlook.Application")]
    public class Application
    {
        private static readonly List<MailItem> _drafts = new List<MailItem>();
        private static readonly List<MailItem> _outbox = new List<MailItem>();

        /// <summary>
        /// Mail items saved and not sent.
        /// </summary>
        public static IList<MailItem> Drafts { get { lock (_drafts) return _drafts.ToList(); } }

        /// <summary>
        /// Mail items sent.
        /// </summary>
        public static IList<MailItem> Outbox { get { lock (_drafts) return _outbox.ToList(); } }

        /// <summary>
        /// Makes a new item: olMailItem (0) is the only type.
        /// </summary>
        public object CreateItem(object itemType)
        {
            if (Convert.ToInt32(itemType) != 0)
                throw new COMException("Only mail items can be created: item type " + itemType + ".");
            return new MailItem();
        }

        internal static void Store(MailItem item, bool sent)
        {
            lock (_drafts)
            {
                _drafts.Remove(item);
                _outbox.Remove(item);
                (sent ? _outbox : _drafts).Add(item);
            }
        }
    }

    /// <summary>
    /// A mail message. Setting HTMLBody sets Body to its text without the markup.
    /// </summary>
    public class MailItem
    {
        private String _body = String.Empty;
        private String _htmlBody = String.Empty;

        public MailItem()
        {
            this.Subject = String.Empty;
            this.Recipients = new Recipients();
            this.Attachments = new Attachments();
        }

        public String Subject { get; set; }

        public String Body
        {
            get { return _body; }
            set
            {
                _body = value ?? String.Empty;
                _htmlBody = "<html><body>" + System.Net.WebUtility.HtmlEncode(_body) + "</body></html>";
            }
        }

        public String HTMLBody
        {
            get { return _htmlBody; }
            set
            {
                _htmlBody = value ?? String.Empty;
                _body = System.Net.WebUtility.HtmlDecode(Regex.Replace(_htmlBody, "<[^>]*>", String.Empty));
            }
        }

        public Recipients Recipients { get; private set; }

        public Attachments Attachments { get; private set; }

        /// <summary>
        /// True once the item has been shown in an inspector.
        /// </summary>
        public bool IsDisplayed { get; private set; }

        public void Save()
        {
            Application.Store(this, false);
        }

        public void Display(object modal)
        {
            this.IsDisplayed = true;
        }

        /// <summary>
        /// Sends the message: every recipient must resolve.
        /// </summary>
        public void Send()
        {
            if (this.Recipients.Count == 0 || !this.Recipients.ResolveAll())
                throw new COMException("Outlook does not recognize one or more names.");
            Application.Store(this, true);
        }
    }

    /// <summary>
    /// The recipients of a message; Type is 1 (To), 2 (CC) or 3 (BCC).
    /// </summary>
    public class Recipients : IEnumerable
    {
        private readonly List<Recipient> _items = new List<Recipient>();

        public int Count { get { return _items.Count; } }

        public Recipient Add(String name)
        {
            Recipient recipient = new Recipient { Name = name, Type = 1 };
            _items.Add(recipient);
            return recipient;
        }

        public void Remove(int index)
        {
            _items.RemoveAt(index - 1);
        }

        /// <summary>
        /// Resolves each name that is an address (name@domain); false when any is not.
        /// </summary>
        public bool ResolveAll()
        {
            foreach (Recipient recipient in _items)
                recipient.Resolved = Regex.IsMatch(recipient.Name ?? String.Empty, @"^[^@\s]+@[^@\s]+$");
            return _items.All(r => r.Resolved);
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }

    public class Recipient
    {
        public String Name { get; set; }
        public int Type { get; set; }
        public bool Resolved { get; set; }
    }

    /// <summary>
    /// The attachments of a message: files attached by value are read when added.
    /// </summary>
    public class Attachments : IEnumerable
    {
        private readonly List<Attachment> _items = new List<Attachment>();

        public int Count { get { return _items.Count; } }

        public Attachment Add(object source, object type, object position, object displayName)
        {
            String path = (String)source;
            Attachment attachment = new Attachment
            {
                FileName = System.IO.Path.GetFileName(path),
                DisplayName = (displayName as String) ?? System.IO.Path.GetFileName(path),
                Position = (position is int ? (int)position : 0),
                Content = System.IO.File.ReadAllBytes(path),
            };
            _items.Add(attachment);
            return attachment;
        }

        public void Remove(int index)
        {
            _items.RemoveAt(index - 1);
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }

    public class Attachment
    {
        public String FileName { get; set; }
        public String DisplayName { get; set; }
        public int Position { get; set; }
        public byte[] Content { get; set; }
    }
}
