namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Describes one button for a custom message box: its text, the number reported when it is
    /// chosen, and whether it acts on Escape or Enter.
    /// </summary>
    internal class CustomMessageBoxButton
    {
        #region Fields
        /// <summary>
        /// The private field used for the <see cref="Content"/> property.
        /// </summary>
        private string _content;

        /// <summary>
        /// The private field used for the <see cref="IsCancel"/> property.
        /// </summary>
        private bool _isCancel;

        /// <summary>
        /// The private field used for the <see cref="IsDefault"/> property.
        /// </summary>
        private bool _isDefault;

        /// <summary>
        /// The private field used for the <see cref="Value"/> property.
        /// </summary>
        private long _value;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="CustomMessageBoxButton"/> class.
        /// </summary>
        public CustomMessageBoxButton(string content, long value)
        {
            // Content and Value are fixed at construction and have no setters, so a button's label
            // and result cannot change after it is built.
            _content = content;
            // Value is a caller-chosen number returned when this button is pressed; the
            // constructor does not check that it is unique among the buttons of one box.
            _value = value;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the content displayed by the button.
        /// </summary>
        public string Content
        {
            get { return _content; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether pressing the button cancels the window.
        /// </summary>
        public bool IsCancel
        {
            get { return _isCancel; }
            // Both IsCancel and IsDefault start false and may both be set true on the same button;
            // this class does not stop several buttons from claiming the same role.
            set { _isCancel = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether pressing the button closes the window and
        /// invokes the button's command even if the button does not have focus.
        /// </summary>
        public bool IsDefault
        {
            get { return _isDefault; }
            set { _isDefault = value; }
        }

        /// <summary>
        /// Gets the value associated with this button.
        /// </summary>
        public long Value
        {
            get { return _value; }
        }
        #endregion
    } // LORVIVIO.Editor.Controls.CustomMessageBoxButton {Class}
} // LORVIVIO.Editor.Controls {Namespace}
