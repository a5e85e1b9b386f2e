namespace LORVIVIO.Configuration
{
    /// <summary>
    /// A user type from the tools configuration: a name and the flag bits it stands for.
    /// </summary>
    public interface IUsertype
    {
        #region Properties
        /// <summary>
        /// User type name (e.g. "builder_client").
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Flag bits of this user type; a user is of this type when the user's flags share a bit.
        /// </summary>
        uint Flags { get; }
        #endregion // Properties
    }
}
