namespace LORVIVIO.Editor.UI.ColourPicker.Controls
{
    /// <summary>
    /// Defines a value indicating the position to place a set of channel sliders.
    /// </summary>
    public enum ColourPickerChannelPlacement
    {
        /// <summary>
        /// The colour channels (sliders) should be placed to the left of the colour pad.
        /// </summary>
        Left,

        /// <summary>
        /// The colour channels (sliders) should be placed above the colour pad.
        /// </summary>
        Top,

        /// <summary>
        /// The colour channels (sliders) should be to the right of the colour pad.
        /// This is the default value.
        /// </summary>
        Right,

        /// <summary>
        /// The colour channels (sliders) should be placed below the colour pad.
        /// </summary>
        Bottom,

        /// <summary>
        /// Specifies that the colour selector should use the default placement; which is to
        /// the right of the colour pad.
        /// </summary>
        Default = Right
    } // LORVIVIO.Editor.UI.ColourPicker.Controls.ColourPickerChannelPlacement {Enum}
} // LORVIVIO.Editor.UI.ColourPicker.Controls
