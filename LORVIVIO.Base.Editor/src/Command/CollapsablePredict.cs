namespace LORVIVIO.Base.Editor.Command
{
    /// <summary>
    /// Defines a method that can be used to check whether an undo/redo command that
    /// operates on values of type T can be bypassed as it is equal to another command
    /// that can then be deleted.
    /// </summary>
    /// <typeparam name="T">
    /// The type of the values that are being operated on.
    /// </typeparam>
    /// <param name="oldValue">
    /// The previous value that is in the to be added undo command.
    /// </param>
    /// <param name="newValue">
    /// The new value that is in the to be added undo command.
    /// </param>
    public delegate bool CollapsablePredict<in T>(T oldValue, T newValue);
}
