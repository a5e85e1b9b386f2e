using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.GameAssets
{
    /// <summary>
    /// A collection of <see cref="CutsceneDto"/> objects exchanged as one object.
    /// </summary>
    [XmlRoot("Cutscenes"),
    DataContract(Name = "Cutscenes"),
    Serializable]
    public class CutsceneDtos : IDtos<CutsceneDto>
    {
        #region Properties
        /// <summary>
        /// The cutscenes in the collection.
        /// </summary>
        [DataMember]
        [XmlElement("Cutscene")]
        public List<CutsceneDto> Items { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public CutsceneDtos()
        {
            this.Items = new List<CutsceneDto>();
        }
        #endregion // Constructor(s)
    } // CutsceneDtos
} // LORVIVIO.Statistics.Common.Dto.GameAssets
