/*
 * Immutable record that pairs an archetype name with its heuristic value and exposes both
 * read-only through IGeometryStats.
 */
using System;

namespace LORVIVIO.Model.Map3
{
    internal class GeometryStats : LORVIVIO.Model.Common.IGeometryStats
    {
        /// <summary>
        /// Both values are fixed here, and only code inside this assembly, such as the stats file
        /// reader, can create instances.
        /// </summary>
        internal GeometryStats(string archetypeName, float heuristic)
        {
            archetypeName_ = archetypeName;
            heuristic_ = heuristic;
        }

        #region IGeometryStats Implementation

        public string ArchetypeName
        {
            get { return (archetypeName_); }
        }

        public float Heuristic
        {
            get { return (heuristic_); }
        }

        #endregion // IGeometryStats Implementation

        #region Private Member Data

        private String archetypeName_;
        private float heuristic_;
        #endregion // Private Member Data
    } // GeometryStats
} // LORVIVIO.Model.Map3
