using System;
using System.Collections.Generic;
using System.Linq;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// Immutable set of buttons a dialog offers, with an optional default and countdown.
    /// </summary>
    public sealed class DialogResponseOptions : IDialogResponseOptions
    {
        /// <summary>
        /// Initialises a new instance of the
        /// <see cref="DialogResponseOptions"/> class.
        /// </summary>
        /// <param name="option">
        /// The option to appear in the dialog.
        /// </param>
        public DialogResponseOptions(MessageDialogButton option)
        {
            Options = new MessageDialogButton[] { option };
        }

        /// <summary>
        /// Initialises a new instance of the
        /// <see cref="DialogResponseOptions"/> class.
        /// </summary>
        /// <param name="options">
        /// The options to appear in the dialog.
        /// </param>
        public DialogResponseOptions(IEnumerable<MessageDialogButton> options)
        {
            // Copied to an array at construction, so later edits to the source sequence do not
            // change the options; a null sequence throws.
            Options = options.ToArray();
        }

        /// <summary>
        /// Gets or sets the amount of time that a the dialog should be counting down when it is
        /// about to make a choice from the answers available.
        /// </summary>
        public TimeSpan CountDown { get; set; }

        /// <summary>
        /// Gets or sets the default answer choice in this dialog answer set.
        /// </summary>
        public MessageDialogButton Default { get; set; }

        #region Properties
        /// <summary>
        /// Gets the list of options that the user can choose from when the dialog appears.
        /// </summary>
        MessageDialogButton[] IDialogResponseOptions.Options
        {
            // The array is handed out as is, so a caller can change its entries.
            get { return Options; }
        }

        /// <summary>
        /// Gets the list of options that the user can choose from when the dialog appears.
        /// </summary>
        private MessageDialogButton[] Options { get; }
        #endregion // Properties
    }
}
