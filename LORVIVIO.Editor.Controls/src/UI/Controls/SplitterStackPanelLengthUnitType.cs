namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// Specifies the type of unit that a splitter stack panel item has for its length.
    /// </summary>
    public enum SplitterStackPanelLengthUnitType
    {
        /// <summary>
        ///  The item uses all the remaining size that is left for the dimension.
        /// </summary>
        Fill,

        /// <summary>
        /// The item uses the exact amount of space that remains.
        /// </summary>
        Stretch
    } // LORVIVIO.Editor.UI.Controls.SplitterStackPanelLengthUnitType {Enum}
} // LORVIVIO.Editor.UI.Controls
