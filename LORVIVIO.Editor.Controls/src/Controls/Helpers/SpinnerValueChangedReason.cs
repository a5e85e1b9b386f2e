using System;

namespace LORVIVIO.Editor.Controls.Helpers
{
    /// <summary>
    /// Represents the possible reasons why the value of a spinner can be changed.
    /// </summary>
    public enum SpinnerValueChangedReason
    {
        /// <summary>
        /// The change in value was caused by a direct setting from an extract source.
        /// </summary>
        External,

        /// <summary>
        /// The change in value was caused by the buttons on the spinner.
        /// </summary>
        Button,

        /// <summary>
        /// The change in value was caused by the text box on the spinner.
        /// </summary>
        Text
    } // LORVIVIO.Editor.Controls.Helpers.SpinnerValueChangedReason {Enum}
} // LORVIVIO.Editor.Controls.Helpers {Namespace}
