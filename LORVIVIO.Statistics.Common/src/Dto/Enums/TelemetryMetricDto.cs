namespace LORVIVIO.Statistics.Common.Dto.Enums
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// Metric value with its display name. Only XML serialization attributes apply here, and the
    /// root element is named "Metric" rather than the class name.
    /// </summary>
    [Serializable]
    [XmlRoot("Metric")]
    public class TelemetryMetricDto
        : EnumDto<TelemetryMetric>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TelemetryMetricDto"/> class.
        /// </summary>
        public TelemetryMetricDto()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TelemetryMetricDto"/> class.
        /// </summary>
        public TelemetryMetricDto(TelemetryMetric metric, String name)
            : base(metric, name)
        {
        }
    }
} // LORVIVIO.Statistics.Common.Dto.Enums namespace
