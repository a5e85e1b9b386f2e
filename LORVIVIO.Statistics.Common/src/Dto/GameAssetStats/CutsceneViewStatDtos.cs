/*
 * Holds CutsceneViewStatDto items. With no XML attributes, XmlSerializer names the root after the
 * class and wraps the list in an Items element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.GameAssetStats
{
    [Serializable]
    public class CutsceneViewStatDtos :
        IDtos<CutsceneViewStatDto>,
        IDto
    {
        #region Properties
        public List<CutsceneViewStatDto> Items
        {
            get;
            set;
        }
        #endregion // Properties

        #region Constructor(s)
        public CutsceneViewStatDtos()
        {
            // Set here so a new instance holds an empty list.
            this.Items = new List<CutsceneViewStatDto>();
        }
        #endregion // Constructor(s)
    }

} // LORVIVIO.Statistics.Common.Dto.GameAssetStats namespace
