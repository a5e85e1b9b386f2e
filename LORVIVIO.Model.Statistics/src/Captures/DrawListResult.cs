/*
 * Holds one named draw-list metric as whole-number min, max and average counts plus a fractional
 * standard deviation. It can be filled through the parameterless constructor and setters, or from
 * an XML element. The XML constructor reads the child elements name, min, max, average and std,
 * taking each number from a value attribute. Any child or attribute that is absent leaves its
 * property at null or zero.
 */
using System;
using System.Xml.Linq;
using System.Globalization;
using System.Runtime.Serialization;

namespace LORVIVIO.Model.Statistics.Captures
{
    [DataContract]
    public class DrawListResult
    {
        #region Properties
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public uint Min { get; set; }

        [DataMember]
        public uint Max { get; set; }

        [DataMember]
        public uint Average { get; set; }

        [DataMember]
        public float StandardDeviation { get; set; }
        #endregion

        #region Constructors
        public DrawListResult()
        {
        }

        public DrawListResult(XElement element)
        {
            XElement nameElem = element.Element("name");
            if (nameElem != null)
            {
                Name = nameElem.Value;
            }

            XElement minElem = element.Element("min");
            if (minElem != null && minElem.Attribute("value") != null)
            {
                // uint.Parse accepts only unsigned whole numbers, so a value such as "12" gives
                // 12, while "12.5" or "-1" throws and stops construction.
                Min = uint.Parse(minElem.Attribute("value").Value);
            }

            XElement maxElem = element.Element("max");
            if (maxElem != null && maxElem.Attribute("value") != null)
            {
                Max = uint.Parse(maxElem.Attribute("value").Value);
            }

            XElement avgElem = element.Element("average");
            if (avgElem != null && avgElem.Attribute("value") != null)
            {
                Average = uint.Parse(avgElem.Attribute("value").Value);
            }

            XElement stdElem = element.Element("std");
            if (stdElem != null && stdElem.Attribute("value") != null)
            {
                StandardDeviation = float.Parse(stdElem.Attribute("value").Value, CultureInfo.InvariantCulture);
            }
        }
        #endregion
    } // DrawListResult
} // LORVIVIO.Model.Statistics.Captures namespace
