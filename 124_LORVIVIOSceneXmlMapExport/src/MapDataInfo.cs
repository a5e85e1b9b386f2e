using System;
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
        public String Name { get; private set; }

        /// <summary>Extents of the map data's entities.</summary>
        public BoundingBox3f EntityBoundingBox { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public MapDataInfo(String name)
        {
            this.Name = name;
            this.EntityBoundingBox = new BoundingBox3f();
        }
        #endregion // Constructor(s)
    }

} // LORVIVIO.SceneXml.MapExport namespace
