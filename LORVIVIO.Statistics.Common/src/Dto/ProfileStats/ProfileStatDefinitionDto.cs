using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.ProfileStats
{
    /// <summary>
    /// Profile stat defintion.
    /// </summary>
    [DataContract(IsReference=true)]
    public class ProfileStatDefinitionDto
    {
        #region Properties
        /// <summary>
        /// Profile stat tellavo id
        /// </summary>
        [DataMember(Name="tellavoId")]
        public Int32 TellavoId { get; set; }

        /// <summary>
        /// Profile stat name
        /// </summary>
        [DataMember(Name = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Profile stat type
        /// </summary>
        [DataMember(Name = "type")]
        public string Type { get; set; }

        /// <summary>
        /// Default value.
        /// </summary>
        [DataMember(Name = "defaultValue")]
        public string DefaultValue { get; set; }

        /// <summary>
        /// Comment related to the definition.
        /// </summary>
        [DataMember(Name = "comment")]
        public string Comment { get; set; }
        #endregion // Properties
    } // ProfileStatDefinitionDto
} // LORVIVIO.Statistics.Common.Dto.ProfileStats namespace
