/*
 * Holds one min, max and average triple of unsigned counts, built from three values or read from
 * an XML element whose min, max and average children each carry a value attribute. The setters are
 * private, so the values are fixed once a constructor returns.
 */
using System;
using System.Xml.Linq;

namespace LORVIVIO.Model.Statistics.Captures
{
    [System.Runtime.Serialization.DataContract]
    public class PedAndVehicleStat
    {
        #region Properties
        [System.Runtime.Serialization.DataMember]
        public uint Min { get; private set; }

        [System.Runtime.Serialization.DataMember]
        public uint Max { get; private set; }

        [System.Runtime.Serialization.DataMember]
        public uint Average { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        internal PedAndVehicleStat()
        {
        }

        public PedAndVehicleStat(uint min, uint max, uint average)
        {
            this.Min = min;
            this.Max = max;
            this.Average = average;
        }

        /// <summary>
        /// A missing child or attribute leaves its property at 0. A present value that is not a
        /// plain unsigned integer, such as "-1" or "3.5", makes uint.Parse throw, and the
        /// constructor fails.
        /// </summary>
        public PedAndVehicleStat(XElement element)
        {
            XElement minElement = element.Element("min");
            if (minElement != null && minElement.Attribute("value") != null)
            {
                Min = uint.Parse(minElement.Attribute("value").Value);
            }

            XElement maxElement = element.Element("max");
            if (maxElement != null && maxElement.Attribute("value") != null)
            {
                Max = uint.Parse(maxElement.Attribute("value").Value);
            }

            XElement averageElement = element.Element("average");
            if (averageElement != null && averageElement.Attribute("value") != null)
            {
                Average = uint.Parse(averageElement.Attribute("value").Value);
            }
        }
        #endregion // Constructor(s)
    } // PedAndVehicleStat
}
