using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Pipeline.Automation.Common
{
    /// <summary>
    /// What a worker can do: its capability type(s) and its relative power.
    /// </summary>
    [DataContract]
    public class Capability
    {
        #region Properties
        /// <summary>
        /// Capability type flags.
        /// </summary>
        [DataMember]
        public CapabilityType Type { get; set; }

        /// <summary>
        /// Relative machine power (higher takes heavier jobs first).
        /// </summary>
        [DataMember]
        public float Power { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public Capability(CapabilityType type, float power = 1.0f)
        {
            this.Type = type;
            this.Power = power;
        }
        #endregion // Constructor(s)

        #region Public Methods
        /// <summary>
        /// Whether this capability covers the given role.
        /// </summary>
        public bool Supports(CapabilityType role)
        {
            return (role != CapabilityType.None && (role == CapabilityType.AnySuitableMachine || (this.Type & role) == role));
        }

        public override String ToString()
        {
            return (String.Format("{0} ({1})", this.Type, this.Power));
        }
        #endregion // Public Methods
    } // Capability
} // LORVIVIO.Pipeline.Automation.Common namespace

