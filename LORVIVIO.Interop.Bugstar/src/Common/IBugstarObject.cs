/*
 * Contract for a Bugstar entity that exposes its connection, REST query and numeric Id, and that
 * supports equality with other entities.
 */
using System;
using LORVIVIO.Base.Net;

namespace LORVIVIO.Interop.Bugstar.Common
{

    public interface IBugstarObject : IEquatable<IBugstarObject>
    {
        BugstarConnection Connection { get; }

        IRestQuery Query { get; }

        UInt32 Id { get; }
    }
} // LORVIVIO.Interop.Bugstar.Common namespace
