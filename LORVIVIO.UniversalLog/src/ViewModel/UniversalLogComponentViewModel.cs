using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;

namespace LORVIVIO.UniversalLog.ViewModel
{

    /// <summary>
    /// Abstract universal log component type.
    /// </summary>
    public abstract class UniversalLogComponentViewModel : INotifyPropertyChanged
    {

        #region Fields

        /// <summary>
        /// The actual data row this view model is wrapping.
        /// </summary>
        private DataRow row;

        /// <summary>
        /// Private field for the <see cref="NotVisible"/> property.
        /// </summary>
        private bool notVisible;

        #endregion // Fields

        #region Events

        /// <summary>
        /// Property changed event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion // Events

        #region Public methods

        /// <summary>
        /// The component type
        /// </summary>
        public abstract UniversalLogComponentTypes ComponentType { get; }

        #endregion // Public methods

        #region Constructors

        /// <summary>
        /// Initialises class using given row.
        /// </summary>
        protected UniversalLogComponentViewModel(DataRow row)
        {
            this.row = row;
        }

        #endregion // Constructors

        #region Properties

        /// <summary>
        /// The actual data row this view model is wrapping.
        /// </summary>
        public DataRow Row
        {
            get { return row; }
            set { this.SetProperty(ref row, value, "Row"); }
        }

        /// <summary>
        /// Data associated with the "Message" field, with wide string values returned correctly.
        /// </summary>
        public string Message
        {
            get
            {
                // The "as" cast gives null both for DBNull and for any value that is not a string.
                string message = row["Message"] as string;
                if (message == null)
                {
                    return null;
                }
                else
                {
                    // Newlines are removed, so a multi-line message is shown on a single line.
                    message = message.Replace("\n", "");
                    // "&amp;" is decoded first, so "&amp;lt;" comes out as "<" rather than "&lt;".
                    // For example, "a &amp;lt; b" becomes "a < b".
                    message = message.Replace("&amp;", "&");
                    message = message.Replace("&lt;", "<");
                    message = message.Replace("&gt;", ">");
                    message = message.Replace("&apos;", "'");
                    message = message.Replace("&quot;", "\"");
                    return message;
                }
            }
        }

        /// <summary>
        /// Data associated with the "Type" field.
        /// </summary>
        public string Type
        {
            get { return row["Type"] as string; }
        }

        /// <summary>
        /// Data associated with the "Timestamp" field, shown as a string.
        /// </summary>
        public string TimeStamp
        {
            // A DBNull timestamp shows as an empty string, while the DateTime property throws on
            // it.
            get { return row["Timestamp"].ToString(); }
        }

        /// <summary>
        /// Data associated with the "Timestamp" field.
        /// </summary>
        public DateTime DateTime
        {
            // This cast throws if the column holds DBNull or a value that is not a DateTime.
            // CreateComponents sorts on this value.
            get { return (DateTime)row["Timestamp"]; }
        }

        /// <summary>
        /// Data associated with the "Context" field.
        /// </summary>
        public string Context
        {
            get { return row["Context"].ToString(); }
        }

        /// <summary>
        /// Data associated with the "ObjectContext" field.
        /// </summary>
        public string ObjectContext
        {
            get
            {
                // A DataRow indexer gives DBNull.Value for a missing value, not null, so a DBNull
                // field falls through and returns an empty string.
                if (row["ObjectContext"] == null)
                {
                    return null;
                }
                else
                {
                    return row["ObjectContext"].ToString();
                }
            }
        }

        /// <summary>
        /// Specifies whether this component is visible or not
        /// </summary>
        public bool NotVisible
        {
            get { return this.notVisible; }
            set
            {
                this.SetProperty(ref this.notVisible, value, "NotVisible");
            }
        }

        #endregion // Properties

        #region Static Methods

        /// <summary>
        /// Static method for creating a new universal log component view model that
        /// wraps the specified data row.
        /// </summary>
        public static UniversalLogComponentViewModel Create(DataRow row)
        {
            // Matching is ordinal, so it is case-sensitive: "Error" is not matched.
            string type = row["Type"] as string;
            if (String.CompareOrdinal(type, "message") == 0)
            {
                return new MessageViewModel(row);
            }
            else if (String.CompareOrdinal(type, "error") == 0)
            {
                return new ErrorViewModel(row);
            }
            else if (String.CompareOrdinal(type, "warning") == 0)
            {
                return new WarningViewModel(row);
            }
            else if (String.CompareOrdinal(type, "debug") == 0)
            {
                return new DebugMessageViewModel(row);
            }
            else if (String.CompareOrdinal(type, "profile") == 0)
            {
                // "profile" and "profile_end" share one view model, and the flag marks the end
                // entry.
                return new ProfilingViewModel(row, false);
            }
            else if (String.CompareOrdinal(type, "profile_end") == 0)
            {
                return new ProfilingViewModel(row, true);
            }

            // Rows of any other type give null, and callers skip them.
            return null;
        }

        #endregion // Static Methods

        #region Private Methods

        /// <summary>
        /// Setter for this classes data members. This also takes care of firing the correct
        /// property changed events.
        /// </summary>
        /// <typeparam name="T">
        /// The instance type.
        /// </typeparam>
        /// <param name="field">
        /// The field that needs to be updated.
        /// </param>
        /// <param name="value">
        /// The new value for the data member.
        /// </param>
        /// <param name="names">
        /// The property names which also need to be updated when the field property changes.
        /// </param>
        private void SetProperty<T>(ref T field, T value, params string[] names)
        {
            // Setting a value equal to the current one raises no notification.
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }

            field = value;
            // The handler is copied to a local so that an unsubscribe between the null check and
            // the call cannot make it null.
            PropertyChangedEventHandler handlers = this.PropertyChanged;
            if (handlers == null || names == null)
            {
                return;
            }

            foreach (string name in names)
            {
                handlers(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion // Private Methods
    }
}
