/*
 * Contract for a stored item that exposes creation and edit times, a Guid identifier and a lock
 * key string, all readable and writable.
 */
using System;

namespace LORVIVIO.TechArt.Interop.MongoDB
{
    public interface IManagedItem
    {
        DateTime CreationTime
        {
            get;
            set;
        }

        DateTime EditTime
        {
            get;
            set;
        }

        Guid Id
        {
            get;
            set;
        }

        string LockKey
        {
            get;
            set;
        }
    }
}
