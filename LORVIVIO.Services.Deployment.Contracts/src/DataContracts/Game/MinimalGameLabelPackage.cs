using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Services.Deployment.Contracts.DataContracts.Game
{

    /// <summary>
    /// The labels of a game branch's package (for the minimal query service).
    /// </summary>
    [DataContract]
    public class MinimalGameLabelPackage
    {
    }

} // LORVIVIO.Services.Deployment.Contracts.DataContracts.Game namespace
