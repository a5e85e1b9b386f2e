using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Base.Math;

namespace LORVIVIO.SceneXml.MapExport
{
    /// <summary>
    /// Summary of a written map data (IMAP) container: its name and entity extents.
    /// </summary>
    public class MapDataInfo
    {
        #region Properties
        /// <summary>Map data name.</summary>
        public String Name { get; set; }

        /// <summary>Extents of the map data's entities.</summary>
        public BoundingBox3f EntityBoundingBox { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// For XML serialisation of map data info files.
        /// </summary>
        public MapDataInfo()
            : this(String.Empty)
        {
        }

        public MapDataInfo(String name)
        {
            this.Name = name;
            this.EntityBoundingBox = new BoundingBox3f();
        }
        #endregion // Constructor(s)

        #region Static Methods
        /// <summary>
        /// Find the map data whose entity extents overlap those of the named map data; false if
        /// the name is not in the list.
        /// </summary>
        public static bool CheckMapIntersections(String name, ref List<MapDataInfo> mapData, ref List<MapDataInfo> overlappingMaps)
        {
            MapDataInfo map = mapData.FirstOrDefault(m => String.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase));
            if (null == map)
                return (false);

            foreach (MapDataInfo other in mapData)
            {
                if (!ReferenceEquals(other, map) && !other.EntityBoundingBox.IsEmpty &&
                    map.EntityBoundingBox.Intersects(other.EntityBoundingBox) && !overlappingMaps.Contains(other))
                    overlappingMaps.Add(other);
            }
            return (true);
        }
        #endregion // Static Methods
    }

} // LORVIVIO.SceneXml.MapExport namespace
