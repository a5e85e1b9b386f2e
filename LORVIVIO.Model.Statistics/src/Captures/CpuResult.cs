using System;
using System.Xml.Linq;
using System.Globalization;
using System.Runtime.Serialization;

namespace LORVIVIO.Model.Statistics.Captures
{

    /// <summary>
    /// Describes a single result for a metric, e.g. anim_update.
    /// </summary>
    [DataContract]
    public class CpuResult
    {
        #region Properties
        /// <summary>
        /// The name of the metric this result describes, e.g. anim_update.
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Set { get; set; }

        /// <summary>
        /// The minimum value the metric has.
        /// </summary>
        [DataMember]
        public float Min { get; set; }

        /// <summary>
        /// The maximum value the metric has.
        /// </summary>
        [DataMember]
        public float Max { get; set; }

        /// <summary>
        /// The average value the metric has.
        /// </summary>
        [DataMember]
        public float Average { get; set; }

        /// <summary>
        /// The standard deviation for the metric's value.
        /// </summary>
        [DataMember]
        public float StandardDeviation { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Parameterless constructor, for serializers and callers that fill the properties
        /// themselves.
        /// </summary>
        public CpuResult()
        {
        }

        /// <summary>
        /// Constructor that takes an <see cref="XElement"/> which represents XML.
        /// </summary>
        public CpuResult(XElement element)
        {
            XElement nameElem = element.Element("name");
            if (nameElem != null)
            {
                Name = nameElem.Value;
            }

            XElement setElem = element.Element("set");
            if (setElem != null)
            {
                Set = setElem.Value;
            }

            XElement minElem = element.Element("min");
            if (minElem != null && minElem.Attribute("value") != null)
            {
                Min = float.Parse(minElem.Attribute("value").Value, CultureInfo.InvariantCulture);
            }

            XElement maxElem = element.Element("max");
            if (maxElem != null && maxElem.Attribute("value") != null)
            {
                Max = float.Parse(maxElem.Attribute("value").Value, CultureInfo.InvariantCulture);
            }

            XElement avgElem = element.Element("average");
            if (avgElem != null && avgElem.Attribute("value") != null)
            {
                Average = float.Parse(avgElem.Attribute("value").Value, CultureInfo.InvariantCulture);
            }

            XElement stdElem = element.Element("std");
            if (stdElem != null && stdElem.Attribute("value") != null)
            {
                StandardDeviation = float.Parse(stdElem.Attribute("value").Value, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Only Name and Average are set; Min, Max and StandardDeviation stay 0.
        /// </summary>
        public CpuResult( string name, float average)
        {
            Name = name;
            Average = average;
        }
        #endregion
    }
} // LORVIVIO.Model.Statistics.Captures namespace
