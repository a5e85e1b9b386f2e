namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// When implemented, represents an <see cref="System.Windows.Input.ICommand"/> instance
    /// that has an icon associated with it.
    /// </summary>
    public interface ICommandWithIcon
    {
        /// <summary>
        /// Gets the icon template that displays on a control bound to this
        /// <see cref="System.Windows.Input.ICommand"/> object.
        /// </summary>
        IconTemplate IconTemplate { get; }
    } // LORVIVIO.Editor.UI.Controls.ICommandWithIcon {Interface}
} // LORVIVIO.Editor.UI.Controls
