using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Services.Deployment.Contracts.DataContracts.Smoketest
{

    /// <summary>
    /// A request to reserve consoles for a build.
    /// </summary>
    [DataContract]
    public class ReserveConsolesRequest
    {
    }

} // LORVIVIO.Services.Deployment.Contracts.DataContracts.Smoketest namespace
