/*
 * A log target backed by a file; Copy overwrites the destination by default.
 */
using System;

namespace LORVIVIO.Base.Logging
{
    public interface ILogFileTarget : ILogTarget
    {
        FlushMode FlushMode { get; }
        String Filename { get; }
        void Copy(String destination, bool overwrite = true);

    } // ILogFileTarget
} // LORVIVIO.Base.Logging
