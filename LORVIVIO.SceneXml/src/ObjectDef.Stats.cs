using System;
using LORVIVIO.SceneXml.Statistics;

namespace LORVIVIO.SceneXml
{
    /// <summary>
    /// Object definition: skeleton and geometry statistics the asset models read.
    /// </summary>
    public partial class ObjectDef
    {
        #region Constants
        private static readonly String CLASS_BONE = "bone";
        private static readonly String CLASS_BONEGEOMETRY = "bonegeometry";
        private static readonly String CLASS_BIPED_OBJECT = "biped_object";
        #endregion // Constants

        #region Properties
        /// <summary>
        /// Number of polygons of the object's geometry, from the scene's geometry statistics
        /// (zero when the scene holds none for this object).
        /// </summary>
        public int PolyCount
        {
            get
            {
                DrawableStats stats;
                if (null != this.MyScene && null != this.MyScene.GeometryStatsLookup &&
                    this.MyScene.GeometryStatsLookup.TryGetValue(this.Guid, out stats))
                {
                    return ((int)stats.PolyCount);
                }
                return (0);
            }
        }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Whether the object is a skeleton bone (bone, bone geometry or biped object).
        /// </summary>
        public bool IsBone()
        {
            return (CLASS_BONE == this.Class || CLASS_BONEGEOMETRY == this.Class || CLASS_BIPED_OBJECT == this.Class);
        }
        #endregion // Methods
    } // ObjectDef
} // LORVIVIO.SceneXml namespace
