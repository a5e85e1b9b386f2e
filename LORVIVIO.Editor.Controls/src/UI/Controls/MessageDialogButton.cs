using System;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// A button shown by a message dialog; pressing it closes the dialog with the button's
    /// <see cref="Result"/>.
    /// </summary>
    public class MessageDialogButton
    {
        #region Fields
        /// <summary>
        /// The button that cancels the dialog.
        /// </summary>
        public static readonly MessageDialogButton Cancel = new MessageDialogButton("Cancel");
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="MessageDialogButton"/> class with a result
        /// of its own.
        /// </summary>
        /// <param name="text">
        /// The text shown on the button.
        /// </param>
        protected MessageDialogButton(string text)
        {
            this.Text = text ?? throw new ArgumentNullException(nameof(text));
            this.Result = new MessageDialogResult(text);
        }
        #endregion // Constructors

        #region Properties
        /// <summary>
        /// Gets the result the dialog closes with when this button is pressed.
        /// </summary>
        public MessageDialogResult Result { get; }

        /// <summary>
        /// Gets the text shown on the button.
        /// </summary>
        public string Text { get; }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Creates a button with the specified text.
        /// </summary>
        /// <param name="text">
        /// The text shown on the button.
        /// </param>
        /// <returns>
        /// The new button.
        /// </returns>
        public static MessageDialogButton Create(string text)
        {
            return new MessageDialogButton(text);
        }
        #endregion // Methods
    } // LORVIVIO.Editor.UI.Controls.MessageDialogButton {Class}

    /// <summary>
    /// The result of a message dialog: each button has its own result, and results compare by
    /// identity, so two buttons with the same text still give different results.
    /// </summary>
    public sealed class MessageDialogResult
    {
        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="MessageDialogResult"/> class.
        /// </summary>
        /// <param name="name">
        /// The name of the result, the text of its button.
        /// </param>
        internal MessageDialogResult(string name)
        {
            this.Name = name;
        }
        #endregion // Constructors

        #region Properties
        /// <summary>
        /// Gets the name of the result.
        /// </summary>
        public string Name { get; }
        #endregion // Properties

        #region Methods
        /// <inheritdoc />
        public override string ToString()
        {
            return this.Name;
        }
        #endregion // Methods
    } // LORVIVIO.Editor.UI.Controls.MessageDialogResult {Class}

    /// <summary>
    /// The image a message dialog shows beside its message.
    /// </summary>
    public sealed class MessageDialogImage
    {
        #region Fields
        /// <summary>
        /// No image.
        /// </summary>
        public static readonly MessageDialogImage None = new MessageDialogImage(null);
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="MessageDialogImage"/> class.
        /// </summary>
        /// <param name="iconSource">
        /// The icon shown; null for none.
        /// </param>
        private MessageDialogImage(Primitives.IconSource iconSource)
        {
            this.IconSource = iconSource;
        }
        #endregion // Constructors

        #region Properties
        /// <summary>
        /// Gets the icon shown for this image; null for none.
        /// </summary>
        public Primitives.IconSource IconSource { get; }
        #endregion // Properties
    } // LORVIVIO.Editor.UI.Controls.MessageDialogImage {Class}
} // LORVIVIO.Editor.UI.Controls {Namespace}
