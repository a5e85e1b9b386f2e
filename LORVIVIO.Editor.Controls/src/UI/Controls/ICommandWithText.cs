namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// When implemented, represents an <see cref="System.Windows.Input.ICommand"/> instance
    /// that has a string associated with it.
    /// </summary>
    public interface ICommandWithText
    {
        /// <summary>
        /// Gets the string that displays on a control bound to this
        /// <see cref="System.Windows.Input.ICommand"/> object.
        /// </summary>
        string Text { get; }
    } // LORVIVIO.Editor.UI.Controls.ICommandWithText {Interface}
} // LORVIVIO.Editor.UI.Controls
