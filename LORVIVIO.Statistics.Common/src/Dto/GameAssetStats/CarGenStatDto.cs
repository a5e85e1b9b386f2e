using System;
using System.Linq;
using System.Runtime.Serialization;
using LORVIVIO.Base.Math;
using LORVIVIO.Model.Common.Map;

namespace LORVIVIO.Statistics.Common.Dto.GameAssetStats
{
    /// <summary>
    /// Car gen DTO. Contains all information that relates to a single CarGeneration node.
    /// </summary>
    /// <see cref="LORVIVIO.Model.Common.Map.CarGen" />
    [DataContract]
    public class CarGenStatDto : DtoBase
    {
        #region Properties

        /// <summary>
        /// Car gen name. Comes from the 'name' variable on the SpinnerObject attribute on the object instance
        /// </summary>
        [DataMember]
        public String Name { get; set; }

        /// <summary>
        /// Car gen position
        /// </summary>
        [DataMember]
        public Vector3f Position { get; set; }

        /// <summary>
        /// Has bPoliceCar attribute set to true
        /// </summary>
        [DataMember]
        public Boolean IsPolice { get; set; }

        /// <summary>
        /// Has bFireTruck attribute set to true
        /// </summary>
        [DataMember]
        public Boolean IsFire { get; set; }

        /// <summary>
        /// Has bAmbulance attribute set to true
        /// </summary>
        [DataMember]
        public Boolean IsAmbulance { get; set; }

        /// <summary>
        /// Has bSpecificModel attribute set to true
        /// </summary>
        [DataMember]
        public Boolean IsSpecificModel { get; set; }

        /// <summary>
        /// Model name or vehicle variation name string value (whichever is used). Null if both are null (e.g. empty string)
        /// </summary>
        [DataMember]
        public String ModelName { get; set; }

        /// <summary>
        /// Has bHighPriority attribute set to true
        /// </summary>
        [DataMember]
        public Boolean IsHighPriority { get; set; }
        #endregion
    } // CarGenStatDto
} // LORVIVIO.Statistics.Common.Dto.GameAssetStats
