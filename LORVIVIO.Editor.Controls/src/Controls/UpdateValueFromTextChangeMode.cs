using System;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Describes the possible ways in which the value of a text box may be updated from its
    /// text.
    /// </summary>
    [Flags]
    public enum UpdateValueFromTextChangeMode
    {
        /// <summary>
        /// The value of the text box will never be updated.
        /// </summary>
        None = 0,

        /// <summary>
        /// The value of the text box will be updated as the text changes.
        /// </summary>
        RealTime = 1,

        /// <summary>
        /// The value of the text box will be updated when enter is pressed.
        /// </summary>
        OnEnterPressed = 1 << 1,

        /// <summary>
        /// The value of the text box will be updated when the text box loses focus.
        /// </summary>
        OnLostFocus = 1 << 2,

        /// <summary>
        /// The default updating mode.
        /// </summary>
        Default = RealTime
    } // LORVIVIO.Editor.Controls.UpdateValueFromTextChangeMode {Enum}
} // LORVIVIO.Editor.Controls {Namespace}
