namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Represents the method that is called when a authenticated operation is performed and the
    /// user needs to provide some credentials.
    /// </summary>
    /// <param name="e">
    /// The event arguments for the event that passes all of the context to the user interface through.
    /// </param>
    /// <returns>
    /// A value indicating whether the login was successful.
    /// </returns>
    public delegate bool LoginAttemptDelegate(LoginAttemptData e);
}
