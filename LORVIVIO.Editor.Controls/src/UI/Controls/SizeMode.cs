namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// Refers to the size of objects, in this case controls and their elements.
    /// </summary>
    public enum SizeMode
    {
        /// <summary>
        /// The small size mode. This make the control smallest possible providing it is still
        /// functional. Some controls ignore this property.
        /// </summary>
        Small = 0,

        /// <summary>
        /// The regular size mode. This makes the control as is specified in the user interface
        /// guidelines. This is the default mode. Some controls ignore this property.
        /// </summary>
        Normal = 1,

        /// <summary>
        /// The large size mode.
        /// </summary>
        Large = 2
    } // LORVIVIO.Editor.UI.Controls.SizeMode
} // LORVIVIO.Editor.UI.Controls Namespace
