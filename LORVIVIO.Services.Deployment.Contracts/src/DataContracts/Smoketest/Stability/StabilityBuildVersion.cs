using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Services.Deployment.Contracts.DataContracts.Smoketest.Stability
{

    /// <summary>
    /// A stability build version.
    /// </summary>
    [DataContract]
    public class StabilityBuildVersion
    {
    }

} // LORVIVIO.Services.Deployment.Contracts.DataContracts.Smoketest.Stability namespace
