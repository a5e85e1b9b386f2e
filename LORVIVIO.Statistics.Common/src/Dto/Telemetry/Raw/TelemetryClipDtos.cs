/*
 * Holds a list of clip telemetry entries for XML serialization, with ClipTelemetryStats as the
 * root element and one TelemetryClip element per entry.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using LORVIVIO.Statistics.Common.Dto;


namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Raw
{
    /// <summary>
    /// XML Serialization class
    /// </summary>
    [Serializable]
    [XmlRoot("ClipTelemetryStats")]
    public class TelemetryClipDtos : IDtos<TelemetryClipDto>
    {
        #region Properties

        /// <summary>
        /// List of clip telemetry items
        /// </summary>
        [XmlElement("TelemetryClip")]
        public List<TelemetryClipDto> Items { get; set; }
        #endregion

        #region Constructor(s)
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create this type when reading
        /// XML.
        /// </summary>
        public TelemetryClipDtos()
        {            
            // Items starts empty rather than null, so callers can add to it right away.
            Items = new List<TelemetryClipDto>(); 
        }
        #endregion
    }
}
