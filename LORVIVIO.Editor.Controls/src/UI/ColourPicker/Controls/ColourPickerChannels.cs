namespace LORVIVIO.Editor.UI.ColourPicker.Controls
{
    /// <summary>
    /// Defines a value indicating the channels to display on the colour picker.
    /// </summary>
    public enum ColourPickerChannels
    {
        /// <summary>
        /// No channels should be displayed.
        /// </summary>
        None,

        /// <summary>
        /// Only the rgb channels should be visible.
        /// </summary>
        Rgb,

        /// <summary>
        /// Only the hsv channels should be visible.
        /// </summary>
        Hsv,

        /// <summary>
        /// All channels should be visible.
        /// </summary>
        All,

        /// <summary>
        /// Specifies that the colour selector should use the default channels; which is to
        /// show all channels.
        /// </summary>
        Default = All
    } // LORVIVIO.Editor.UI.ColourPicker.Controls.ColourPickerChannels {Enum}
} // LORVIVIO.Editor.UI.ColourPicker.Controls
