/*
 * Frame-time statistics for a capture, the same four floats as FpsResult. DataContract
 * serialization fills them through the parameterless constructor and setters, and
 * CreateFromElement fills them from XML. The factory reads min, max, average and std from the
 * value attribute of same-named children.
 */
using System;
using System.Xml.Linq;
using System.Globalization;
using System.Runtime.Serialization;

namespace LORVIVIO.Model.Statistics.Captures
{
    [DataContract]
    public class FrametimeResult
    {
        #region Properties
        [DataMember]
        public float Min { get; set; }

        [DataMember]
        public float Max { get; set; }

        [DataMember]
        public float Average { get; set; }

        [DataMember]
        public float StandardDeviation { get; set; }
        #endregion

        #region Constructor(s)
        public FrametimeResult()
        {
        }
        #endregion // Constructor(s)

        #region Public Methods
        /// <summary>
        /// Same rules as FpsResult.CreateFromElement: min, max, average and std must all be present
        /// or ArgumentNullException is thrown.
        /// </summary>
        internal static FrametimeResult CreateFromElement(XElement elem)
        {
            // Each child is checked before its attribute is read, in the order min, max, average,
            // std. The first missing one throws, and the partly filled result is never returned.
            FrametimeResult msResult = new FrametimeResult();
            XElement minEl = elem.Element("min");
            if (minEl == null)
                throw new ArgumentNullException("MS element is missing the min sub-element.");
            // This is parsed with InvariantCulture, so '16.6' gives 16.6 on every machine locale.
            // A comma is read as a thousands separator, so '16,6' would give 166.
            msResult.Min = float.Parse(minEl.Attribute("value").Value, CultureInfo.InvariantCulture);

            XElement maxEl = elem.Element("max");
            if (maxEl == null)
                throw new ArgumentNullException("MS element is missing the max sub-element.");
            msResult.Max = float.Parse(maxEl.Attribute("value").Value, CultureInfo.InvariantCulture);

            XElement avgEl = elem.Element("average");
            if (avgEl == null)
                throw new ArgumentNullException("MS element is missing the average sub-element.");
            msResult.Average = float.Parse(avgEl.Attribute("value").Value, CultureInfo.InvariantCulture);

            XElement stdEl = elem.Element("std");
            if (stdEl == null)
                throw new ArgumentNullException("MS element is missing the std sub-element.");
            msResult.StandardDeviation = float.Parse(stdEl.Attribute("value").Value, CultureInfo.InvariantCulture);

            return (msResult);
        }
        #endregion // Public Methods
    } // FrametimeResult
} // LORVIVIO.Model.Statistics.Captures namespace
