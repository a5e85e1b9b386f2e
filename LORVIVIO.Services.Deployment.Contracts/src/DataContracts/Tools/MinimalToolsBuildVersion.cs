using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Services.Deployment.Contracts.DataContracts.Tools
{

    /// <summary>
    /// A tools build version with the fewest details (for the minimal query service).
    /// </summary>
    [DataContract]
    public class MinimalToolsBuildVersion
    {
    }

} // LORVIVIO.Services.Deployment.Contracts.DataContracts.Tools namespace
