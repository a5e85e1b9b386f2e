namespace LORVIVIO.TechArt.Interfaces
{
    /// <summary>
    /// Interface that can be used when you want to lock an instance and limit write/mutate access.
    /// </summary>
    public interface ILockable
    {
        /// <summary>
        /// Does a lock operation making this instance immutable/read-only.
        /// </summary>
        void Lock();

        /// <summary>
        /// Gets a value indicating if this instance has been locked.
        /// </summary>
        bool IsLocked { get; }
    }
}
