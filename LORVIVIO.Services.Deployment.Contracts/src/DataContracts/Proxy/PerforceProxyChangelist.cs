using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Services.Deployment.Contracts.DataContracts.Proxy
{

    /// <summary>
    /// The changelist a studio's Perforce proxy has reached.
    /// </summary>
    [DataContract]
    public class PerforceProxyChangelist
    {
    }

} // LORVIVIO.Services.Deployment.Contracts.DataContracts.Proxy namespace
