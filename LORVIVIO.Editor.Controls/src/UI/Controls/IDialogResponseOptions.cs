using System;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// Represents a object capable of providing info on the buttons to display on a generic
    /// dialog window.
    /// </summary>
    internal interface IDialogResponseOptions
    {
        #region Properties

        /// <summary>
        /// Gets the time after the dialog is shown that the dialog should automatically select
        /// and dismiss the default button.
        /// </summary>
        TimeSpan CountDown { get; }

        /// <summary>
        /// Gets the value describing the button that is the default one.
        /// </summary>
        MessageDialogButton Default { get; }

        /// <summary>
        /// Gets the set of options to display on a generic dialog window when the dialog
        /// invokes this collection.
        /// </summary>
        MessageDialogButton[] Options { get; }

        #endregion Properties
    } // LORVIVIO.Editor.UI.Controls.IDialogResponseOptions {Interface}
} // LORVIVIO.Editor.UI.Controls
