using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Services.Deployment.Contracts.DataContracts.Tracking
{

    /// <summary>
    /// The latest sync state of a machine.
    /// </summary>
    [DataContract]
    public class SyncMachineState
    {
    }

} // LORVIVIO.Services.Deployment.Contracts.DataContracts.Tracking namespace
