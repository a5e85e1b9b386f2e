using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Services.Deployment.Contracts.DataContracts.Tracking
{

    /// <summary>
    /// A sync of a machine.
    /// </summary>
    [DataContract]
    public class SyncEvent
    {
    }

} // LORVIVIO.Services.Deployment.Contracts.DataContracts.Tracking namespace
