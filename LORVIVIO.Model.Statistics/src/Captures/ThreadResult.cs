/*
 * Reads one thread's name and min, max, average and std timing figures from an XML element, or
 * takes them as given through the value constructor. Missing figures stay at zero. The
 * parameterless constructor leaves every property at its default.
 */
using System;
using System.Xml.Linq;
using System.Globalization;

namespace LORVIVIO.Model.Statistics.Captures
{
    /// <summary>
    /// Timing figures for one thread; each one read from XML is zero when its child is absent.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class ThreadResult
    {
        #region Properties
        /// <summary>
        /// Null when built from XML without a name child.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string Name { get; set; }

        [System.Runtime.Serialization.DataMember]
        public float Min { get; set; }

        [System.Runtime.Serialization.DataMember]
        public float Max { get; set; }

        [System.Runtime.Serialization.DataMember]
        public float Average { get; set; }

        [System.Runtime.Serialization.DataMember]
        public float StandardDeviation { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public ThreadResult()
        {
        }

        /// <summary>
        /// Floats parse with the invariant culture, and an unparsable value throws for the whole
        /// thread. TestResults then logs it and skips the thread.
        /// </summary>
        public ThreadResult(XElement element)
        {
            XElement nameElement = element.Element("name");
            if (nameElement != null)
            {
                // Takes the element's text content, unlike the figures, which come from a value
                // attribute.
                Name = nameElement.Value;
            }

            XElement minElement = element.Element("min");
            // The child and its value attribute must both be present, so a bare min element also
            // leaves Min at zero.
            if (minElement != null && minElement.Attribute("value") != null)
            {
                // With the invariant culture, a value of "2.75" always gives 2.75, whatever the
                // machine's regional settings.
                Min = float.Parse(minElement.Attribute("value").Value, CultureInfo.InvariantCulture);
            }

            XElement maxElement = element.Element("max");
            if (maxElement != null && maxElement.Attribute("value") != null)
            {
                Max = float.Parse(maxElement.Attribute("value").Value, CultureInfo.InvariantCulture);
            }

            XElement averageElement = element.Element("average");
            if (averageElement != null && averageElement.Attribute("value") != null)
            {
                Average = float.Parse(averageElement.Attribute("value").Value, CultureInfo.InvariantCulture);
            }

            XElement stdElement = element.Element("std");
            if (stdElement != null && stdElement.Attribute("value") != null)
            {
                // Stored as read, with no check that it is non-negative.
                StandardDeviation = float.Parse(stdElement.Attribute("value").Value, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Stores the figures exactly as passed, with no parsing and no check that min, average and
        /// max are in order.
        /// </summary>
        public ThreadResult(String name, float min, float max, float average, float std)
        {
            Name = name;
            Min = min;
            Max = max;
            Average = average;
            StandardDeviation = std;
        }
        #endregion // Constructor(s)
    } // ThreadResult
}
