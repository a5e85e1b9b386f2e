/*
 * Memory figures for one named item, split into game and resource, each with a virtual and a
 * physical MemoryStat summary. The XML constructor reads up to four optional sections by element
 * name and passes each one found to GetMemoryStat. GetMemoryStat turns the section's min, max,
 * average and std children into a MemoryStat. Sections that are absent stay null, so callers must
 * check each property before use. The parameterless constructor serves DataContract serialization.
 */
using System;
using System.Xml.Linq;
using System.Globalization;
using System.Runtime.Serialization;

namespace LORVIVIO.Model.Statistics.Captures
{
    [DataContract]
    public class MemoryResult
    {
        #region Properties
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public MemoryStat GameVirtual { get; set; }

        [DataMember]
        public MemoryStat GamePhysical { get; set; }

        [DataMember]
        public MemoryStat ResourceVirtual { get; set; }

        [DataMember]
        public MemoryStat ResourcePhysical { get; set; }
        #endregion

        #region Constructors
        public MemoryResult()
        {
        }

        /// <summary>
        /// Each of the four memory sections is optional; a missing one leaves its property null
        /// rather than a zeroed MemoryStat.
        /// </summary>
        public MemoryResult(XElement element)
        {
            XElement nameElem = element.Element("name");
            if (nameElem != null)
            {
                Name = nameElem.Value;
            }

            XElement gameVirtElem = element.Element("gameVirtual");
            if (gameVirtElem != null)
            {
                // Element names are matched exactly, case included, so a 'GameVirtual' element
                // would be skipped and the property left null.
                GameVirtual = GetMemoryStat(gameVirtElem);
            }

            XElement gamePhysElem = element.Element("gamePhysical");
            if (gamePhysElem != null)
            {
                GamePhysical = GetMemoryStat(gamePhysElem);
            }

            XElement resVirtElem = element.Element("resourceVirtual");
            if (resVirtElem != null)
            {
                ResourceVirtual = GetMemoryStat(resVirtElem);
            }

            XElement resPhysElem = element.Element("resourcePhysical");
            if (resPhysElem != null)
            {
                ResourcePhysical = GetMemoryStat(resPhysElem);
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Any missing child or attribute yields 0 for that field. uint.Parse throws on negatives,
        /// fractions or values over uint.MaxValue, so sizes must be whole non-negative numbers.
        /// </summary>
        private MemoryStat GetMemoryStat(XElement element)
        {
            // Defaults apply per field, so a section holding only <max value="512"/> yields a
            // MemoryStat with min 0, max 512, average 0 and std 0.
            uint min = 0;
            uint max = 0;
            uint avg = 0;
            float std = 0.0f;

            XElement minElem = element.Element("min");
            if (minElem != null && minElem.Attribute("value") != null)
            {
                // Sizes are parsed with the current culture, unlike std, which uses
                // InvariantCulture. A plain value such as '1048576' reads the same either way
                // because it has no separators.
                min = uint.Parse(minElem.Attribute("value").Value);
            }

            XElement maxElem = element.Element("max");
            if (maxElem != null && maxElem.Attribute("value") != null)
            {
                max = uint.Parse(maxElem.Attribute("value").Value);
            }

            XElement avgElem = element.Element("average");
            if (avgElem != null && avgElem.Attribute("value") != null)
            {
                avg = uint.Parse(avgElem.Attribute("value").Value);
            }

            XElement stdElem = element.Element("std");
            if (stdElem != null && stdElem.Attribute("value") != null)
            {
                std = float.Parse(stdElem.Attribute("value").Value, CultureInfo.InvariantCulture);
            }

            // A new MemoryStat is built on every call, so the four section properties never share
            // one instance.
            return (new MemoryStat(min, max, avg, std));
        }
        #endregion
    } // MemoryResult
} // LORVIVIO.Model.Statistics.Captures
