using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Services.Deployment.Contracts.DataContracts.Automation
{

    /// <summary>
    /// An automation build version.
    /// </summary>
    [DataContract]
    public class AutomationBuildVersion
    {
    }

} // LORVIVIO.Services.Deployment.Contracts.DataContracts.Automation namespace
