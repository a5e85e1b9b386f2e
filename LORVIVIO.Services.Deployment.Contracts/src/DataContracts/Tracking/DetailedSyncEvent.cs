using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Services.Deployment.Contracts.DataContracts.Tracking
{

    /// <summary>
    /// A sync of a machine with its details.
    /// </summary>
    [DataContract]
    public class DetailedSyncEvent
    {
    }

} // LORVIVIO.Services.Deployment.Contracts.DataContracts.Tracking namespace
