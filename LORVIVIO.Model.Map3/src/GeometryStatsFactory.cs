/*
 * Builds geometry stats collections from a file path and turns any exception from construction
 * into a null result.
 */
using System;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.Model.Map3
{
    public class GeometryStatsFactory : LORVIVIO.Model.Common.IGeometryStatsFactory
    {
        public GeometryStatsFactory()
        {
        }

        #region IGeometryStatsFactory Implementation

        /// <returns></returns>
        public LORVIVIO.Model.Common.IGeometryStatsCollection CreateFromFile(String pathname)
        {
            try
            {
                // The collection catches its own read and parse errors, so a bad or missing file
                // still gives a collection rather than null.
                return (new GeometryStatsCollection(pathname));
            }
            catch
            {
                return null;
            }
        }
        #endregion // IGeometryStatsFactory Implementation
    } // GeometryStatsFactory
} // LORVIVIO.Model.Map3 namespace
