using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace LORVIVIO.Interop.Microsoft.Office.Outlook
{
    #region Enums
    /// <summary>
    /// Values mirror the native attachment type constants and are passed through as numbers, so
    /// they must not be renumbered.
    /// </summary>
    public enum OlAttachmentType
    {
        /// <summary>
        /// The attachment represents an actual file.
        /// </summary>
        olByValue = 1,
        /// <summary>
        /// The attachment is simply a pointer to a file (the path name is stored in the DisplayName property of the Attachment)
        /// </summary>
        olByReference = 4,
        /// <summary>
        /// The attachment represents an Outlook message attached to another item. 
        /// If the attachment represents an Outlook message attached to another item, use the MAPIOBJ argument to pass an item in the 
        /// Add method.
        /// </summary>
        olEmbeddeditem = 5,
        /// <summary>
        /// The attachment represents an OLE document.
        /// </summary>
        olOLE = 6
    } // OlAttachmentType

    /// <summary>
    /// Specifies the message body format 
    /// </summary>
    public enum OlBodyFormat
    {
        /// <summary>
        /// HTML format.
        /// </summary>
        olFormatHTML = 2,
        /// <summary>
        /// Format.
        /// </summary>
        olFormatPlain = 1,
        /// <summary>
        /// RichText format.
        /// </summary>
        olFormatRichText = 3,
        /// <summary>
        /// No specific format.
        /// </summary>
        olFormatUnspecified = 0
    } // OlBodyFormat

    /// <summary>
    /// Defines the basis values used for indicating how to close an inspector.
    /// </summary>
    public enum OlInspectorClose
    {
        /// <summary>
        /// If the item has unsaved changes, discard changes to the item. Discarding changes does not permanently 
        /// remove the item.
        /// </summary>
        olDiscard = 1,
        /// <summary>
        /// If the item has unsaved changes, display a dialog prompting the user to save, discard, or cancel changes.
        /// </summary>
        olPromptForSave = 2,
        /// <summary>
        /// If the item has unsaved changes, save changes before closing the inspector.
        /// </summary>
        olSave = 0
    } // OlInspectorClose

    /// <summary>
    /// Numeric identifiers returned by the native Class property; the values are fixed by the
    /// native library and are not contiguous.
    /// </summary>
    public enum OlObjectClass
    {
        olAction = 32,
        olActions = 33,
        olAddressEntries = 21,
        olAddressEntry = 8,
        olAddressList = 7,
        olAddressLists = 20,
        olApplication = 0,
        olAppointment = 26,
        olAttachment = 5,
        olAttachments = 18,
        olConflict = 102,
        olConflicts = 103,
        olContact = 40,
        olDistributionList = 69,
        olDocument = 41,
        olException = 30,
        olExceptions = 29,
        olExplorer = 34,
        olExplorers = 60,
        olFolder = 2,
        olFolders = 15,
        olFormDescription = 37,
        olInspector = 35,
        olInspectors = 61,
        olItemProperties = 98,
        olItemProperty = 99,
        olItems = 16,
        olJournal = 42,
        olLink = 75,
        olLinks = 76,
        olMail = 43,
        olMeetingCancellation = 54,
        olMeetingRequest = 53,
        olMeetingResponseNegative = 55,
        olMeetingResponsePositive = 56,
        olMeetingResponseTentative = 57,
        olNamespace = 1,
        olNote = 44,
        olOutlookBarGroup = 66,
        olOutlookBarGroups = 65,
        olOutlookBarPane = 63,
        olOutlookBarShortcut = 68,
        olOutlookBarShortcuts = 67,
        olOutlookBarStorage = 64,
        olPages = 36,
        olPanes = 62,
        olPost = 45,
        olPropertyPages = 71,
        olPropertyPageSite = 70,
        olRecipient = 4,
        olRecipients = 17,
        olRecurrencePattern = 28,
        olReminder = 101,
        olReminders = 100,
        olRemote = 47,
        olReport = 46,
        olResults = 78,
        olSearch = 77,
        olSelection = 74,
        olSyncObject = 72,
        olSyncObjects = 73,
        olTask = 48,
        olTaskRequest = 49,
        olTaskRequestAccept = 51,
        olTaskRequestDecline = 52,
        olTaskRequestUpdate = 50,
        olUserProperties = 38,
        olUserProperty = 39,
        olView = 80,
        olViews = 79
    } // OlObjectClass
    /// <summary>
    /// The item types Application.CreateItem makes; values mirror the native constants.
    /// </summary>
    public enum OlItemType
    {
        olMailItem = 0,
    } // OlItemType

    /// <summary>
    /// The kind of a mail recipient; values mirror the native constants.
    /// </summary>
    public enum OlMailRecipientType
    {
        olTo = 1,
        olCC = 2,
        olBCC = 3,
    } // OlMailRecipientType
    #endregion // Enums

    #region Interfaces
    #region ICommon Interface
    /// <summary>
    /// Members shared by every wrapped native object; Dispose is expected to release the underlying
    /// native reference.
    /// </summary>
    [SuppressMessage("Microsoft.Interoperability", "CA1403:AutoDualInterfaceMustBeMarkedComVisible")]
    public interface ICommon : IDisposable
    {
        #region Properties
        IApplication Application { get; }
        OlObjectClass Class { get; }
        object Parent { get; }
        #endregion // Properties
    } // ICommon
    #endregion // ICommon Interface

    #region IApplication Interface
    /// <summary>
    /// Outlook's application object.
    /// </summary>
    [SuppressMessage("Microsoft.Interoperability", "CA1403:AutoDualInterfaceMustBeMarkedComVisible")]
    public interface IApplication : ICommon, IDisposable
    {
        #region Methods
        /// <summary>
        /// Returns the new native item unwrapped; wrap it in the interface of its type (IMailItem
        /// for olMailItem) with COMWrapper.Wrap.
        /// </summary>
        object CreateItem(OlItemType itemType);
        #endregion // Methods
    } // IApplication
    #endregion // IApplication Interface

    #region IItem Interface
    /// <summary>
    /// Members shared by Outlook items.
    /// </summary>
    [SuppressMessage("Microsoft.Interoperability", "CA1403:AutoDualInterfaceMustBeMarkedComVisible")]
    public interface IItem : ICommon, IDisposable
    {
        #region Properties
        IAttachments Attachments { get; }
        /// <summary>
        /// Plain text of the body; setting HTMLBody changes it too.
        /// </summary>
        string Body { get; set; }
        string HTMLBody { get; set; }
        string Subject { get; set; }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Modal is passed as object so that it can be omitted.
        /// </summary>
        void Display(object modal);
        void Save();
        #endregion // Methods
    } // IItem
    #endregion // IItem Interface

    #region IAttachment Interface
    [SuppressMessage("Microsoft.Interoperability", "CA1403:AutoDualInterfaceMustBeMarkedComVisible")]
    public interface IAttachment : ICommon, IDisposable
    {
    } // IAttachment
    #endregion // IAttachment Interface

    #region IRecipient Interface
    [SuppressMessage("Microsoft.Interoperability", "CA1403:AutoDualInterfaceMustBeMarkedComVisible")]
    public interface IRecipient : ICommon, IDisposable
    {
        #region Properties
        /// <summary>
        /// An OlMailRecipientType value (To, CC or BCC) as an integer.
        /// </summary>
        int Type { get; set; }
        #endregion // Properties
    } // IRecipient
    #endregion // IRecipient Interface

    #region ICollection Interface
    [SuppressMessage("Microsoft.Interoperability", "CA1403:AutoDualInterfaceMustBeMarkedComVisible")]
    public interface ICollection : ICommon, IDisposable, IEnumerable
    {
        #region Properties
        /// <summary>
        /// Count is read from the native collection and can change as items are added or removed.
        /// </summary>
        int Count { get; }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Index is one-based like other native Office collections.
        /// </summary>
        void Remove(int index);
        #endregion // Methods
    } // ICollection
    #endregion // ICollection Interface

    #region IAttachments Interface
    /// <summary>
    /// Source, type, position and display name are passed as object so that optional native
    /// arguments can be omitted.
    /// </summary>
    [SuppressMessage("Microsoft.Interoperability", "CA1403:AutoDualInterfaceMustBeMarkedComVisible")]
    public interface IAttachments : ICollection, ICommon, IDisposable, IEnumerable
    {
        #region Methods
        IAttachment Add(
            Object source,
            Object type,
            Object position,
            Object displayName);
        #endregion // Methods
    } // IAttachments
    #endregion // IAttachments Interface

    #region IMailItem Interface
    [SuppressMessage("Microsoft.Interoperability", "CA1403:AutoDualInterfaceMustBeMarkedComVisible")]
    public interface IMailItem : IItem, ICommon, IDisposable
    {
        #region Properties
        /// <summary>
        /// Recipients added here should be resolved with ResolveAll before Send.
        /// </summary>
        IRecipients Recipients { get; }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Forward and Reply return a new item; the original item is not changed.
        /// </summary>
        IMailItem Forward();
        IMailItem Reply();
        void Send();
        #endregion // Methods
    } // IMailItem
    #endregion // IMailItem Interface

    #region IRecipients Interface
    [SuppressMessage("Microsoft.Interoperability", "CA1403:AutoDualInterfaceMustBeMarkedComVisible")]
    public interface IRecipients : ICollection, ICommon, IDisposable
    {
        #region Methods
        IRecipient Add(string name);
        /// <summary>
        /// Returns false when any recipient name cannot be resolved.
        /// </summary>
        bool ResolveAll();
        #endregion // Methods
    } // IRecipients
    #endregion // IRecipients Interface
    #endregion // Interfaces
} // LORVIVIO.Interop.Microsoft.Office.Outlook
