using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Services.Deployment.Contracts.DataContracts.Shared
{

    /// <summary>
    /// An event of a game or tools build.
    /// </summary>
    [DataContract]
    public class BuildEvent
    {
    }

} // LORVIVIO.Services.Deployment.Contracts.DataContracts.Shared namespace
