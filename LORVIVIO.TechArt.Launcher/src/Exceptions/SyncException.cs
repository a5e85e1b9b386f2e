using System;

namespace LORVIVIO.TechArt.Launcher.Exceptions
{
    /// <summary>
    /// Syncing the build or its dependencies failed or was stopped.
    /// </summary>
    public class SyncException : Exception
    {
        public SyncException(String message)
            : base(message)
        {
        }

        public SyncException(String message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
} // LORVIVIO.TechArt.Launcher.Exceptions namespace
