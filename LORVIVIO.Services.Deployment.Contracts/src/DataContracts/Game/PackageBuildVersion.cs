using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Services.Deployment.Contracts.DataContracts.Game
{

    /// <summary>
    /// A packaged game build version of a studio.
    /// </summary>
    [DataContract]
    public class PackageBuildVersion
    {
    }

} // LORVIVIO.Services.Deployment.Contracts.DataContracts.Game namespace
