using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.GameAssetStats.Bundles
{
    /// <summary>
    /// A collection of <see cref="EntityStatBundle"/> objects exchanged as one object.
    /// </summary>
    [XmlRoot("EntityStatBundles"),
    DataContract(Name = "EntityStatBundles"),
    Serializable]
    public class EntityStatBundles : IDtos<EntityStatBundle>
    {
        #region Properties
        /// <summary>
        /// The entity stat bundles in the collection.
        /// </summary>
        [DataMember]
        [XmlElement("EntityStatBundle")]
        public List<EntityStatBundle> Items { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public EntityStatBundles()
        {
            this.Items = new List<EntityStatBundle>();
        }
        #endregion // Constructor(s)
    } // EntityStatBundles
} // LORVIVIO.Statistics.Common.Dto.GameAssetStats.Bundles
