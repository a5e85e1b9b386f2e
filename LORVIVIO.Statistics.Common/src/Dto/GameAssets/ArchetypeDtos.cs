/*
 * Holds a list of archetype DTOs under an XML root element named Archetypes, for use with
 * XmlSerializer and binary serialization.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.GameAssets
{
    [XmlRoot("Archetypes"), Serializable]
    public class ArchetypeDtos :
        IDtos<ArchetypeDto>
    {
        #region Properties
        /// <summary>
        /// Each XmlArrayItem maps one derived archetype type to its own element name, which lets
        /// XmlSerializer tell the subclasses apart when it reads the list back.
        /// </summary>
        [XmlArrayItem(typeof(FragmentArchetypeDto)),
        XmlArrayItem(typeof(DrawableArchetypeDto)),
        XmlArrayItem(typeof(InteriorArchetypeDto)),
        XmlArrayItem(typeof(StatedAnimArchetypeDto))]
        public List<ArchetypeDto> Items { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public ArchetypeDtos()
        {
            // Starting with an empty list lets callers add archetypes at once.
            this.Items = new List<ArchetypeDto>();
        }
        #endregion // Constructor(s)
    } // ArchetypeDtos
} // LORVIVIO.Statistics.Common.Dto.GameAssets
