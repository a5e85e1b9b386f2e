/*
 * Counts how many command executions are in progress: Lock raises a counter and returns a scope
 * whose Dispose lowers it again, so IsLocked stays true while any returned scope remains
 * undisposed.
 */
using System;

namespace LORVIVIO.Editor.UI.Input
{
    public class CommandEntryLock
    {
        private int _lockCount;

        public CommandEntryLock()
        {
        }

        public bool IsLocked => (_lockCount > 0);

        internal IDisposable Lock()
        {
            ++_lockCount;
            return new LockScope(this);
        }

        private void UnLock()
        {
            --_lockCount;
        }

        private class LockScope : IDisposable
        {
            private readonly CommandEntryLock _entryLock;

            public LockScope(CommandEntryLock entryLock)
            {
                _entryLock = entryLock;
            }

            public void Dispose()
            {
                _entryLock.UnLock();
            }
        }
    }
}
