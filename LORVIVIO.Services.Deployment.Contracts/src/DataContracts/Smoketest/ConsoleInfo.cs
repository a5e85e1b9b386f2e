using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Services.Deployment.Contracts.DataContracts.Smoketest
{

    /// <summary>
    /// A smoketest console; consoles are known by name.
    /// </summary>
    [DataContract]
    public class ConsoleInfo
    {
        /// <summary>
        /// Console name.
        /// </summary>
        [DataMember]
        public String Name { get; set; }
    }

} // LORVIVIO.Services.Deployment.Contracts.DataContracts.Smoketest namespace
