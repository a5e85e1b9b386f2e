using System;
using System.Windows.Input;
using System.Xml.Linq;
using LORVIVIO.Editor;
using LORVIVIO.Editor.Model;

namespace LORVIVIO.Editor.Controls.MapViewport.Annotations
{
    /// <summary>
    /// Represents a single comment that can be added to a annotation.
    /// </summary>
    public class AnnotationComment : UndoablePropertyChangedBase
    {
        #region Fields
        /// <summary>
        /// Private field for the <see cref="AcceptEditCommand"/> property.
        /// </summary>
        private readonly ICommand _acceptEditCommand;
        
        /// <summary>
        /// Private field for the <see cref="BeginEditCommand"/> property.
        /// </summary>
        private readonly ICommand _beginEditCommand;

        /// <summary>
        /// Private field for the <see cref="CancelEditCommand"/> property.
        /// </summary>
        private readonly ICommand _cancelEditCommand;

        /// <summary>
        /// Private field for the <see cref="CreatedTimestamp"/> property.
        /// </summary>
        private readonly DateTime _createdTimestamp;

        /// <summary>
        /// Private field for the <see cref="IsEditing"/> property.
        /// </summary>
        private bool _isEditing;

        /// <summary>
        /// Private field for the <see cref="Message"/> property.
        /// </summary>
        private string _message;

        /// <summary>
        /// Private field for the <see cref="OriginalMessage"/> property.
        /// </summary>
        private string _originalMessage;

        /// <summary>
        /// Private field for the <see cref="ModifiedTimestamp"/> property.
        /// </summary>
        private DateTime? _modifiedTimestamp;

        /// <summary>
        /// Private field for the <see cref="Username"/> property.
        /// </summary>
        private readonly string _username;
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="AnnotationComment"/> class.
        /// </summary>
        /// <param name="message">
        /// The message to use for the comment.
        /// </param>
        /// <param name="undoEngineProvider">
        /// The object to use for registering undo and redo operations.
        /// </param>
        public AnnotationComment(string message, IUndoEngineProvider undoEngineProvider)
            : base(undoEngineProvider)
        {
            // A new comment starts outside edit mode with Message equal to OriginalMessage. It is
            // stamped with the current UTC time and the current user name, and has no modified
            // time.
            this._acceptEditCommand = new RelayCommand(this.OnAcceptEdit, this.CanAcceptEdit);
            this._beginEditCommand = new RelayCommand(this.OnBeginEdit);
            this._cancelEditCommand = new RelayCommand(this.OnCancelEdit);
            this._createdTimestamp = DateTime.UtcNow;
            this._isEditing = false;
            this._message = message;
            this._originalMessage = message;
            this._username = Environment.UserName;
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="AnnotationComment"/> class.
        /// </summary>
        /// <param name="elem">
        /// The XML element the class instance should be loading its data from.
        /// </param>
        /// <param name="undoEngineProvider">
        /// The object to use for registering undo and redo operations.
        /// </param>
        public AnnotationComment(XElement elem, IUndoEngineProvider undoEngineProvider)
            : base(undoEngineProvider)
        {
            // CreatedTimestamp, Message and Username must be present, because .Value on a missing
            // element throws. ModifiedTimestamp may be absent or empty.
            XElement createdTimestampElement = elem.Element("CreatedTimestamp");
            XElement messageElement = elem.Element("Message");
            XElement modifiedTimestampElement = elem.Element("ModifiedTimestamp");
            XElement usernameElement = elem.Element("Username");

            // Timestamps are stored as UTC tick counts, matching ToXElement; non-numeric text
            // makes Int64.Parse throw FormatException.
            long createdTimestamp = Int64.Parse(createdTimestampElement.Value);
            this._createdTimestamp = new DateTime(createdTimestamp, DateTimeKind.Utc);
            // An empty ModifiedTimestamp, as written for a comment never edited, leaves
            // HasBeenEdited false.
            if (modifiedTimestampElement != null && !String.IsNullOrEmpty(modifiedTimestampElement.Value))
            {
                long modifiedTimestamp = Int64.Parse(modifiedTimestampElement.Value);
                this._modifiedTimestamp = new DateTime(modifiedTimestamp, DateTimeKind.Utc);
            }

            this._acceptEditCommand = new RelayCommand(this.OnAcceptEdit, this.CanAcceptEdit);
            this._beginEditCommand = new RelayCommand(this.OnBeginEdit);
            this._cancelEditCommand = new RelayCommand(this.OnCancelEdit);
            this._isEditing = false;
            // The saved text becomes both current and original message, so a loaded comment has no
            // pending edit.
            this._message = messageElement.Value;
            this._originalMessage = this._message;
            this._username = usernameElement.Value;
        }
        #endregion // Constructors

        #region Properties
        /// <summary>
        /// Gets the command object that controls the operation of accepting the current edit.
        /// </summary>
        public ICommand AcceptEditCommand
        {
            get { return this._acceptEditCommand; }
        }

        /// <summary>
        /// Gets the command object that controls the operation of beginning the edit process.
        /// </summary>
        public ICommand BeginEditCommand
        {
            get { return this._beginEditCommand; }
        }

        /// <summary>
        /// Gets the command object that controls the operation of cancelling the current edit.
        /// </summary>
        public ICommand CancelEditCommand
        {
            get { return this._cancelEditCommand; }
        }

        /// <summary>
        /// Gets the timestamp for when this comment was first created.
        /// </summary>
        public DateTime CreatedTimestamp
        {
            // Kept in UTC and converted to local time only when read.
            get { return this._createdTimestamp.ToLocalTime(); }
        }

        /// <summary>
        /// Gets a value indicating whether the current comment can be edited.
        /// </summary>
        public bool Editable
        {
            // Only the author may edit; the stored name is compared case-sensitively with the
            // current process user name.
            get { return this._username == Environment.UserName; }
        }
        
        /// <summary>
        /// Gets a value indicating whether the comment has been edited since being created.
        /// </summary>
        public bool HasBeenEdited
        {
            get { return this._modifiedTimestamp != null; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the comment message is currently being
        /// edited by the user.
        /// </summary>
        public bool IsEditing
        {
            get { return this._isEditing; }
            // Plain change notification: edit mode is not recorded for undo.
            set { this.SetProperty(ref this._isEditing, value, "IsEditing"); }
        }
        
        /// <summary>
        /// The message that makes up the comment.
        /// </summary>
        public string Message
        {
            get { return this._message; }
            // Typing changes Message without an undo entry; only a commit through OriginalMessage
            // is recorded.
            set { this.SetProperty(ref this._message, value, "Message"); }
        }

        /// <summary>
        /// Gets or sets the timestamp for when the comment was last modified.
        /// </summary>
        public DateTime? ModifiedTimestamp
        {
            get
            {
                if (this._modifiedTimestamp == null)
                {
                    return null;
                }
                else
                {
                    return this._modifiedTimestamp.Value.ToLocalTime();
                }
            }

            set
            {
                // Also raises HasBeenEdited, because that value is derived from this field.
                this.SetUndoableProperty(ref this._modifiedTimestamp, value, "ModifiedTimestamp", "HasBeenEdited");
            }
        }

        /// <summary>
        /// The message that makes up the comment prior to the editing phase.
        /// </summary>
        public string OriginalMessage
        {
            get { return this._originalMessage; }
            set
            {
                // Read before the batch opens. While the undo engine is performing an event the
                // modified time is left alone, so only a real commit stamps it.
                bool performingEvent = this.UndoEngine.PerformingEvent;
                // Groups the message change and the timestamp into one batch.
                using (LORVIVIO.Editor.Model.UndoRedoBatch undoAction = new Editor.Model.UndoRedoBatch(this.UndoEngine))
                {
                    // Nothing else happens when SetUndoableProperty reports that the value did not
                    // change.
                    if (this.SetUndoableProperty(ref this._originalMessage, value, "OriginalMessage"))
                    {
                        // Keeps the displayed text in step with the committed text, including when
                        // the commit is undone.
                        this.Message = this.OriginalMessage;
                        if (!performingEvent)
                        {
                            this.ModifiedTimestamp = DateTime.UtcNow;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the name of the user that added this comment to the annotation.
        /// </summary>
        public string Username
        {
            get { return this._username; }
        }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Writes OriginalMessage, not Message, so text still being edited is never saved. An
        /// unedited comment gets an empty ModifiedTimestamp element.
        /// </summary>
        public XElement ToXElement(string name)
        {
            long? modifiedTicks = null;
            if (this._modifiedTimestamp != null)
            {
                modifiedTicks = this._modifiedTimestamp.Value.Ticks;
            }

            return new XElement(name,
                    new XElement("CreatedTimestamp", this._createdTimestamp.Ticks),
                    new XElement("Message", this._originalMessage),
                    new XElement("ModifiedTimestamp", modifiedTicks),
                    new XElement("Username", this._username));
        }

        private bool CanAcceptEdit(object commandParameter)
        {
            // Accept is enabled only while the text differs from the committed message.
            return this.Message != this.OriginalMessage;
        }

        private void OnAcceptEdit(object commandParameter)
        {
            // Committing through OriginalMessage records the change for undo and stamps
            // ModifiedTimestamp.
            this.OriginalMessage = this.Message;
            this.IsEditing = false;
        }

        private void OnBeginEdit(object commandParameter)
        {
            this.IsEditing = true;
        }

        private void OnCancelEdit(object commandParameter)
        {
            // Discards the typed text; since Message is not undoable, nothing reaches the undo
            // history.
            this.Message = this.OriginalMessage;
            this.IsEditing = false;
        }
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.MapViewport.Annotations.AnnotationComment {Class}
} // LORVIVIO.Editor.Controls.MapViewport.Annotations {Namespace}
