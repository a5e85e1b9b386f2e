using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.GameAssetStats.Bundles
{
    /// <summary>
    /// A collection of <see cref="ArchetypeStatBundle"/> objects exchanged as one object.
    /// </summary>
    [XmlRoot("ArchetypeStatBundles"),
    DataContract(Name = "ArchetypeStatBundles"),
    Serializable]
    public class ArchetypeStatBundles : IDtos<ArchetypeStatBundle>
    {
        #region Properties
        /// <summary>
        /// The archetype stat bundles in the collection.
        /// </summary>
        [DataMember]
        [XmlElement("ArchetypeStatBundle")]
        public List<ArchetypeStatBundle> Items { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public ArchetypeStatBundles()
        {
            this.Items = new List<ArchetypeStatBundle>();
        }
        #endregion // Constructor(s)
    } // ArchetypeStatBundles
} // LORVIVIO.Statistics.Common.Dto.GameAssetStats.Bundles
