using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Services.Deployment.Contracts.DataContracts.Shared
{

    /// <summary>
    /// A build label (for the minimal query service).
    /// </summary>
    [DataContract]
    public class MinimalLabel
    {
    }

} // LORVIVIO.Services.Deployment.Contracts.DataContracts.Shared namespace
