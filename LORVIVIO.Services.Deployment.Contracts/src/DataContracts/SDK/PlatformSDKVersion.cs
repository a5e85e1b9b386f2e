using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Services.Deployment.Contracts.DataContracts.SDK
{

    /// <summary>
    /// A platform SDK version.
    /// </summary>
    [DataContract]
    public class PlatformSDKVersion
    {
    }

} // LORVIVIO.Services.Deployment.Contracts.DataContracts.SDK namespace
