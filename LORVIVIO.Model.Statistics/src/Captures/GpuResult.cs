/*
 * One named GPU timing, held as a name and a float time. It is built empty for serialization, from
 * explicit values, or from XML, where both children are optional and each missing one leaves its
 * default.
 */
using System;
using System.Xml.Linq;
using System.Globalization;
using System.Runtime.Serialization;

namespace LORVIVIO.Model.Statistics.Captures
{
    [DataContract]
    public class GpuResult
    {
        #region Properties
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public float Time { get; set; }
        #endregion

        #region Constructors
        public GpuResult()
        {
        }

        /// <summary>
        /// Missing name leaves Name null; missing time or its attribute leaves Time at 0.
        /// </summary>
        public GpuResult(XElement element)
        {
            XElement nameElem = element.Element("name");
            if (nameElem != null)
            {
                Name = nameElem.Value;
            }

            XElement timeElem = element.Element("time");
            if (timeElem != null && timeElem.Attribute("value") != null)
            {
                // Only the value attribute is read, and it is parsed with InvariantCulture, so
                // '0.25' yields 0.25 whatever the machine's culture.
                Time = float.Parse(timeElem.Attribute("value").Value, CultureInfo.InvariantCulture);
            }
        }

        public GpuResult(string name, float time)
        {
            Name = name;
            Time = time;
        }
        #endregion
    }
} // LORVIVIO.Model.Statistics.Captures namespace
