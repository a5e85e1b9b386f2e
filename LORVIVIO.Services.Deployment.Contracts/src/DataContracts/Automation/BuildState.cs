using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Services.Deployment.Contracts.DataContracts.Automation
{

    /// <summary>
    /// State of an automation build.
    /// </summary>
    [DataContract]
    public enum BuildState
    {
    }

} // LORVIVIO.Services.Deployment.Contracts.DataContracts.Automation namespace
