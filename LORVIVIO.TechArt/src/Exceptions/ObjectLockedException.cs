using System;

namespace LORVIVIO.TechArt.Exceptions
{
    /// <summary>
    /// Thrown when something tries to change an object that has been locked (see
    /// <see cref="LORVIVIO.TechArt.Interfaces.ILockable"/>).
    /// </summary>
    public class ObjectLockedException : InvalidOperationException
    {
        public ObjectLockedException()
            : base("The object is locked and cannot be changed.")
        {
        }

        public ObjectLockedException(String message)
            : base(message)
        {
        }
    }
}
