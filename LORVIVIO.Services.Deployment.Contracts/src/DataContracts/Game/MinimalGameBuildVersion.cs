using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Services.Deployment.Contracts.DataContracts.Game
{

    /// <summary>
    /// A game build version with the fewest details (for the minimal query service).
    /// </summary>
    [DataContract]
    public class MinimalGameBuildVersion
    {
    }

} // LORVIVIO.Services.Deployment.Contracts.DataContracts.Game namespace
