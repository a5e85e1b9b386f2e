namespace LORVIVIO.Editor.UI.ColourPicker.Controls.Primitives
{
    /// <summary>
    /// Defines a set of different parts that can make up a colour channel slider.
    /// </summary>
    public enum ColourChannelSliderPart
    {
        /// <summary>
        /// The actual slider.
        /// </summary>
        Slider,

        /// <summary>
        /// The text box that shows the sliders value.
        /// </summary>
        TextBox
    } // LORVIVIO.Editor.UI.ColourPicker.Controls.Primitives.ColourChannelSliderPart {Enum}
} // LORVIVIO.Editor.UI.ColourPicker.Controls.Primitives
