using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.ExportStats
{
    /// <summary>
    /// The image build step of a map export, over the sections it built.
    /// </summary>
    [DataContract]
    public class ImageBuildStatDto : DtoBase
    {
        #region Properties
        /// <summary>
        /// Id the server gave the record; null until it is created.
        /// </summary>
        [DataMember]
        public Int64? Id { get; set; }

        [DataMember]
        public List<String> MapSectionIdentifiers { get; set; }

        [DataMember]
        public DateTime Start { get; set; }

        [DataMember]
        public DateTime? End { get; set; }

        [DataMember]
        public Boolean Success { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public ImageBuildStatDto()
        {
            this.MapSectionIdentifiers = new List<String>();
        }
        #endregion // Constructor(s)
    } // ImageBuildStatDto
} // LORVIVIO.Statistics.Common.Dto.ExportStats namespace
