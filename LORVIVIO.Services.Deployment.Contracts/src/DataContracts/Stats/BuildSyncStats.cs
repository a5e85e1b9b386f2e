using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Services.Deployment.Contracts.DataContracts.Stats
{

    /// <summary>
    /// Sync statistics of a build.
    /// </summary>
    [DataContract]
    public class BuildSyncStats
    {
    }

} // LORVIVIO.Services.Deployment.Contracts.DataContracts.Stats namespace
