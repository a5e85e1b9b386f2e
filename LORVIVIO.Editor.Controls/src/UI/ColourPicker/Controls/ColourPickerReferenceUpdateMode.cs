namespace LORVIVIO.Editor.UI.ColourPicker.Controls
{
    /// <summary>
    /// Defines a value indicating at what time the reference colour should be updated.
    /// </summary>
    public enum ColourPickerReferenceUpdateMode
    {
        /// <summary>
        /// The reference colour should never be updated.
        /// </summary>
        None,

        /// <summary>
        /// The reference colour should always track the selected colour.
        /// </summary>
        OnSelectedColourChanged,

        /// <summary>
        /// Specifies that the colour selector should use the default update mode; which is to
        /// track the selected colour.
        /// </summary>
        Default = OnSelectedColourChanged
    } // LORVIVIO.Editor.UI.ColourPicker.Controls.ColourPickerReferenceUpdateMode {Enum}
} // LORVIVIO.Editor.UI.ColourPicker.Controls
