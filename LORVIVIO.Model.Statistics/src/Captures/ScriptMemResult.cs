/*
 * Reads a script memory capture from XML into two MemoryStat values, one from a virtualMem child
 * and one from a physicalMem child. The XML constructor passes each child that is present to
 * GetMemoryStat, which reads min, max, average and std from value attributes and packs them into a
 * MemoryStat. A missing child leaves its property null.
 */
using System;
using System.Xml.Linq;
using System.Globalization;

namespace LORVIVIO.Model.Statistics.Captures
{
    [System.Runtime.Serialization.DataContract]
    public class ScriptMemResult
    {
        #region Properties
        [System.Runtime.Serialization.DataMember]
        public MemoryStat Virtual { get; set; }

        [System.Runtime.Serialization.DataMember]
        public MemoryStat Physical { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public ScriptMemResult()
        {
        }

        public ScriptMemResult(XElement element)
        {
            XElement virtualMem = element.Element("virtualMem");
            if (virtualMem != null)
            {
                Virtual = GetMemoryStat(virtualMem);
            }

            XElement physicalMem = element.Element("physicalMem");
            if (physicalMem != null)
            {
                Physical = GetMemoryStat(physicalMem);
            }
        }
        #endregion // Constructor(s)

        #region Private Methods
        /// <summary>
        /// Each missing child or attribute leaves its local at zero, so an empty element still
        /// yields a MemoryStat of all zeros rather than null.
        /// </summary>
        private MemoryStat GetMemoryStat(XElement element)
        {
            uint min = 0;
            uint max = 0;
            uint average = 0;
            float std = 0.0f;

            XElement minElement = element.Element("min");
            if (minElement != null && minElement.Attribute("value") != null)
            {
                min = uint.Parse(minElement.Attribute("value").Value);
            }

            XElement maxElement = element.Element("max");
            if (maxElement != null && maxElement.Attribute("value") != null)
            {
                max = uint.Parse(maxElement.Attribute("value").Value);
            }

            XElement averageElement = element.Element("average");
            if (averageElement != null && averageElement.Attribute("value") != null)
            {
                average = uint.Parse(averageElement.Attribute("value").Value);
            }

            XElement stdElement = element.Element("std");
            if (stdElement != null && stdElement.Attribute("value") != null)
            {
                // Only std is parsed with the invariant culture, so "2.5" reads as 2.5 whatever
                // the machine's locale. The three integer fields use uint.Parse and throw on a
                // sign, a decimal point or a value above 4294967295.
                std = float.Parse(stdElement.Attribute("value").Value, CultureInfo.InvariantCulture);
            }

            return new MemoryStat(min, max, average, std);
        }
        #endregion // Private Methods
    } // ScriptMemResult
}
