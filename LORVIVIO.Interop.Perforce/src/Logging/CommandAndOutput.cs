/*
 * Delegate types whose signatures match the echo, error and tagged-output methods of
 * IPerforceServiceCallbackFunc, so those methods can be bound to them.
 */
using System;
using System.Collections.Generic;
using Perforce.P4;

namespace LORVIVIO.Interop.Perforce.Logging
{
    public delegate void PerforceCommandEchoCallback(String data);

    public delegate void PerforceErrorCallback(UInt32 cmdId, PerforceErrorSeverity severity, Int32 errorNumber, String message);

    public delegate void PerforceTaggedOutputCallback(UInt32 cmdId, Int32 objId, IDictionary<String, String> taggedObj);
} // LORVIVIO.Interop.Perforce.Logging namespace
