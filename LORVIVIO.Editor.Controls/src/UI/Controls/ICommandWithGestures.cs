using System.Windows.Input;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// When implemented, represents an <see cref="System.Windows.Input.ICommand"/> instance
    /// that has a set of input gestures.
    /// </summary>
    public interface ICommandWithGestures
    {
        /// <summary>
        /// Gets the collection of input gestures associated with this <see cref="ICommand"/> object.
        /// </summary>
        InputGestureCollection InputGestures { get; }
    } // LORVIVIO.Editor.UI.Controls.ICommandWithGestures {Interface}
} // LORVIVIO.Editor.UI.Controls
