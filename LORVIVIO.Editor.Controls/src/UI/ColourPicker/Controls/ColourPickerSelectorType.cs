namespace LORVIVIO.Editor.UI.ColourPicker.Controls
{
    /// <summary>
    /// Defines a value indicating the type of selector to use.
    /// </summary>
    public enum ColourPickerSelectorType
    {
        /// <summary>
        /// No selector should be displayed.
        /// </summary>
        None,

        /// <summary>
        /// The colour wheel should be displayed.
        /// </summary>
        Wheel,

        /// <summary>
        /// The colour cube should be displayed.
        /// </summary>
        Cube,

        /// <summary>
        /// Specifies that the colour selector should use the default selector; which is
        /// the colour wheel.
        /// </summary>
        Default = Wheel
    } // LORVIVIO.Editor.UI.ColourPicker.Controls.ColourPickerSelectorType {Enum}
} // LORVIVIO.Editor.UI.ColourPicker.Controls
