namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// Defines a value indicating the behaviour to use when readjusting the height of a spitter
    /// stack panel item.
    /// </summary>
    public enum SplitterStackPanelResizeBehaviour
    {
        /// <summary>
        /// Adjusts the height of the selected item and all the items below it equally
        /// </summary>
        Standard,

        /// <summary>
        /// Adjusts the height of the selected item and then compensates for that using the
        /// item below it only.
        /// </summary>
        Resolved
    } // LORVIVIO.Editor.UI.Controls.SplitterStackPanelResizeBehaviour {Enum}
} // LORVIVIO.Editor.UI.Controls
