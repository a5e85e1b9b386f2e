/*
 * Reads per-archetype heuristic values from an XML geometry stats file into a sorted lookup, then
 * answers queries by archetype name. All reading happens in the constructor, so queries only see
 * what was parsed then. A missing or malformed file leaves the lookup empty or partly filled
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Globalization;
using System.IO;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.Model.Map3
{
    internal class GeometryStatsCollection : LORVIVIO.Model.Common.IGeometryStatsCollection
    {
        #region Constructor(s)
        internal GeometryStatsCollection(String pathname)
        {
            this.data_ = new SortedDictionary<String, GeometryStats>();

            // A missing file is not treated as an error, so the collection stays empty and only a
            // message is logged.
            if (File.Exists(pathname))
            {
                try
                {
                    XDocument xDoc = XDocument.Load(pathname);
                    // Expected layout is Root/Sections/Item/Archetypes/Item, where each archetype
                    // has a Name element and a Heuristic element with a value attribute. A missing
                    // element throws, and the catch below handles it.
                    foreach (XElement item in xDoc.Root.Element("Sections").Elements("Item"))
                    {
                        foreach (XElement archetype in item.Element("Archetypes").Elements("Item"))
                        {
                            String archetypeName = archetype.Element("Name").Value;
                            // float.Parse uses the invariant culture, so the file's decimal
                            // separator is read the same on every machine.
                            float heuristic = float.Parse(archetype.Element("Heuristic").Attribute("value").Value, CultureInfo.InvariantCulture);

                            // When a name appears more than once, the first heuristic read is kept
                            // and later ones are ignored.
                            if (!this.data_.ContainsKey(archetypeName))
                            {
                                this.data_.Add(archetypeName, new GeometryStats(archetypeName, heuristic));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Entries added before the failure stay in the lookup, so a bad file can still
                    // give partial data.
                    Log.Log__Exception(ex, "Unexpected exception when trying to read data from the geometry stats file.");
                }
            }
            else
                Log.Log__Message("Geometry stats file doesn't exist at '{0}'.", pathname);
        }
        #endregion // Constructor(s)

        #region IGeometryStatsCollection Implementation

        /// <param name="archetypeName"></param>
        /// <returns></returns>
        public bool HasStatsForArchetype(String archetypeName)
        {
            return (this.data_.ContainsKey(archetypeName));
        }

        /// <param name="archetypeName"></param>
        /// <returns></returns>
        public LORVIVIO.Model.Common.IGeometryStats GetStatsForArchetype(String archetypeName)
        {
            // Throws KeyNotFoundException for an unknown name, so check HasStatsForArchetype
            // first.
            return (this.data_[archetypeName] as LORVIVIO.Model.Common.IGeometryStats);
        }

        #endregion // IGeometryStatsCollection Implementation

        #region Private Data
        private SortedDictionary<String, GeometryStats> data_;
        #endregion // Private Data

    } // GeometryStatsCollection
} // LORVIVIO.Model.Map3
