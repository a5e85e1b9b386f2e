using System;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.SceneXml;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats;

namespace LORVIVIO.Model.Map3
{
    /// <summary>
    /// One drawable of an archetype's drawable LOD chain.
    /// </summary>
    public class MapDrawableLOD : IMapDrawableLOD
    {
        #region Properties
        /// <summary>
        /// Name of the drawable.
        /// </summary>
        public String Name { get; private set; }

        /// <summary>
        /// Level of the chain this drawable stands at.
        /// </summary>
        public MapDrawableLODLevel LodLevel { get; private set; }

        /// <summary>
        /// Distance the drawable is shown up to.
        /// </summary>
        public float LodDistance { get; private set; }

        /// <summary>
        /// Count of polygons in the drawable.
        /// </summary>
        public uint PolygonCount { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Creates the LOD from the scene object that stands at the given level.
        /// </summary>
        public MapDrawableLOD(TargetObjectDef sceneObject, MapDrawableLODLevel lodLevel)
        {
            this.Name = sceneObject.Name;
            this.LodLevel = lodLevel;
            this.LodDistance = sceneObject.GetLODDistance();
            this.PolygonCount = (uint)System.Math.Max(0, sceneObject.PolyCount);
        }

        /// <summary>
        /// Creates the LOD from its statistics record.
        /// </summary>
        public MapDrawableLOD(DrawableLodStatDto dto)
        {
            this.LodLevel = dto.LodLevel;
            this.LodDistance = dto.LodDistance;
            this.PolygonCount = dto.PolygonCount;
        }
        #endregion // Constructor(s)
    } // MapDrawableLOD
} // LORVIVIO.Model.Map3 namespace
