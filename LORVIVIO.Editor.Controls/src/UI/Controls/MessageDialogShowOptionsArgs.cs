using System;
using System.Collections.Generic;
using LORVIVIO.Editor;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// Represents the arguments use to set the dialog button for a message dialog.
    /// </summary>
    /// <typeparam name="T">
    /// The type of object to generate the button options from.
    /// </typeparam>
    public class MessageDialogShowOptionsArgs<T>
    {
        /// <summary>
        /// The private delegate to generate the name of the button for certain results.
        /// </summary>
        private readonly Func<T, string> _nameGenerator;

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageDialogShowOptionsArgs{T}"/> class.
        /// </summary>
        /// <param name="text">
        /// The message text of the dialog.
        /// </param>
        /// <param name="caption">
        /// The caption text of the dialog.
        /// </param>
        /// <param name="generator">
        /// A generator method used to generate the name of the button for certain results.
        /// </param>
        public MessageDialogShowOptionsArgs(string text, string caption, Func<T, string> generator)
        {
            // Text and caption are fixed at construction, while the options and cancel flag can be
            // set afterwards.
            this.Text = text;
            this.Caption = caption;
            this._nameGenerator = generator;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the dialog can be cancelled.
        /// </summary>
        public bool CanCancel { get; set; }

        /// <summary>
        /// Gets the caption that should be displayed by the dialog.
        /// </summary>
        public string Caption { get; }

        /// <summary>
        /// Gets or sets the enumerable collection to generate the button options from.
        /// </summary>
        public IEnumerable<T> Options { get; set; }

        /// <summary>
        /// Gets the message text that is displayed in the body of the dialog.
        /// </summary>
        public string Text { get; }

        /// <summary>
        /// Creates a button for one option, using the generator passed to the constructor for its
        /// label.
        /// </summary>
        internal MessageDialogButton CreateButton(T result)
        {
            // The generator is called once for each button. A null generator passed at
            // construction throws here.
            return MessageDialogButton.Create(this._nameGenerator(result));
        }
    } // LORVIVIO.Editor.UI.Controls.MessageDialogShowOptionsArgs{T} {Class}
} // LORVIVIO.Editor.UI.Controls {Namespace}
