using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Services.Deployment.Contracts.DataContracts.Smoketest.Stability
{

    /// <summary>
    /// Kind of stability build.
    /// </summary>
    [DataContract]
    public enum StabilityBuildType
    {
    }

} // LORVIVIO.Services.Deployment.Contracts.DataContracts.Smoketest.Stability namespace
