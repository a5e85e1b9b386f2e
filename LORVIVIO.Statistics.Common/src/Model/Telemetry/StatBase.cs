using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Telemetry
{
    /// <summary>
    /// Represents a single telemetry statistic.
    /// </summary>
    [Serializable]
    [DataContract]
    public abstract class StatBase
    {
        #region Properties

        /// <summary>
        /// The hash value of the stat.
        /// </summary>
        [DataMember]
        public uint Hash
        {
            get;
            set;
        }

        /// <summary>
        /// The name of the stat (hash).
        /// </summary>
        [DataMember]
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// The friendly name of the stat (string).
        /// </summary>
        [DataMember]
        public string FriendlyName
        {
            get;
            set;
        }

        #endregion

        #region Constructor(s)

        /// <summary>
        /// Initializes a new instance of the <see cref="StatBase"/> class.
        /// </summary>
        public StatBase()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StatBase"/> class.
        /// </summary>
        /// <param name="hash">The stat hash.</param>
        public StatBase(uint hash)
        {
            // Only the hash is set; Name and FriendlyName stay null.
            this.Hash = hash;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StatBase"/> class.
        /// </summary>
        /// <param name="name">The stat name.</param>
        /// <param name="friendlyName">The stat friendly name.</param>
        public StatBase(string name, string friendlyName)
        {
            // Only the names are set; Hash stays zero.
            this.Name = name;
            this.FriendlyName = friendlyName;
        }

        #endregion // Constructor(s)
    }
} // LORVIVIO.Statistics.Common.Model.Telemetry
