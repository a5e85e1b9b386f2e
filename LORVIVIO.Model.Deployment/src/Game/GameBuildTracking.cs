/*
 * Holds one record of a game build (time, machine, major and minor version, platform) as a data
 * contract whose five properties are all serialized by DataContractSerializer.
 */
using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Model.Deployment.Game
{
    [DataContract]
    public class GameBuildTracking
    {
        #region Properties
        [DataMember]
        public DateTime Timestamp { get; set; }

        [DataMember]
        public string MachineName { get; set; }

        [DataMember]
        public int MajorVersion { get; set; }

        [DataMember]
        public int MinorVersion { get; set; }

        [DataMember]
        public string Platform { get; set; }
        #endregion // Properties
    } // GameBuildTracking
} // LORVIVIO.Model.Deployment.Game namespace
