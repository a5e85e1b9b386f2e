using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Services.Deployment.Contracts.DataContracts.Tracking
{

    /// <summary>
    /// An error of a sync.
    /// </summary>
    [DataContract]
    public class SyncError
    {
    }

} // LORVIVIO.Services.Deployment.Contracts.DataContracts.Tracking namespace
