/*
 * Frame-rate statistics for a capture, kept as four floats. DataContract serialization fills them
 * through the parameterless constructor and public setters, and CreateFromElement fills them from
 * XML. The factory reads each statistic from the value attribute of a same-named child of the
 * given element.
 */
using System;
using System.Xml.Linq;
using System.Globalization;
using System.Runtime.Serialization;

namespace LORVIVIO.Model.Statistics.Captures
{

    /// <summary>
    /// Frame-rate summary for one capture.
    /// </summary>
    [DataContract]
    public class FpsResult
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
        public FpsResult()
        {
        }
        #endregion // Constructor(s)

        #region Public Methods
        /// <summary>
        /// Unlike the Cpu and Gpu readers, all four sub-elements are required; a missing one throws
        /// ArgumentNullException with its name in the message instead of defaulting to 0.
        /// </summary>
        internal static FpsResult CreateFromElement(XElement elem)
        {
            // The children are read in the order min, max, average, std. The first one missing in
            // that order is the one reported, and the partly filled object is dropped when the
            // method throws.
            FpsResult fpsResult = new FpsResult();
            XElement minEl = elem.Element("min");
            if (minEl == null)
                throw new ArgumentNullException("Fps element is missing the min sub-element.");
            // InvariantCulture fixes '.' as the decimal point, so '59.9' reads as 59.9 on any
            // machine locale. A comma is taken as a group separator, so '59,9' reads as 599.
            fpsResult.Min = float.Parse(minEl.Attribute("value").Value, CultureInfo.InvariantCulture);

            XElement maxEl = elem.Element("max");
            if (maxEl == null)
                throw new ArgumentNullException("Fps element is missing the max sub-element.");
            fpsResult.Max = float.Parse(maxEl.Attribute("value").Value, CultureInfo.InvariantCulture);

            XElement avgEl = elem.Element("average");
            if (avgEl == null)
                throw new ArgumentNullException("Fps element is missing the average sub-element.");
            fpsResult.Average = float.Parse(avgEl.Attribute("value").Value, CultureInfo.InvariantCulture);

            XElement stdEl = elem.Element("std");
            if (stdEl == null)
                throw new ArgumentNullException("Fps element is missing the std sub-element.");
            fpsResult.StandardDeviation = float.Parse(stdEl.Attribute("value").Value, CultureInfo.InvariantCulture);

            return (fpsResult);
        }
        #endregion // Public Methods
    } // FpsResult
} // LORVIVIO.Model.Statistics.Captures namespace
