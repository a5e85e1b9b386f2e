namespace LORVIVIO.Editor.UI.ColourPicker.Controls
{
    /// <summary>
    /// Defines a value indicating at what time the colour picker should be updated.
    /// </summary>
    public enum ColourPickerUpdateMode
    {
        /// <summary>
        /// The colour channels labels will not update until values are applied via the
        /// apply button.
        /// </summary>
        None,

        /// <summary>
        /// The colour channels label and any attached control will update instantly.
        /// </summary>
        Realtime,

        /// <summary>
        /// A minor delay will be used when showing updates to the colour channel label
        /// but the attached control will update instantly.
        /// </summary>
        Delay,

        /// <summary>
        /// The colour label will update as soon as the user has finished dragging it.
        /// </summary>
        OnDragFinished,

        /// <summary>
        /// Specifies that the colour selector should use the default update mode; which is to
        /// always update instantly.
        /// </summary>
        Default = Realtime
    } // LORVIVIO.Editor.UI.ColourPicker.Controls.ColourPickerUpdateMode {Enum}
} // LORVIVIO.Editor.UI.ColourPicker.Controls
