using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Base.Math;

namespace LORVIVIO.SceneXml
{

    /// <summary>
    /// Members the map model reads: object scale, collision baking flags and generic references.
    /// </summary>
    public partial class TargetObjectDef
    {
        #region Constants
        /// <summary>Attribute that forces an object's collision to be baked.</summary>
        public static readonly String ATTR_FORCE_BAKE_COLLISION = "force bake collision";

        /// <summary>Attribute that stops an object's collision from being baked.</summary>
        public static readonly String ATTR_NEVER_BAKE_COLLISION = "never bake collision";
        #endregion // Constants

        #region Properties
        /// <summary>
        /// Scale of the object transform: the length of each of its axes.
        /// </summary>
        public Vector3f ObjectScale
        {
            get
            {
                if (null == this.ObjectTransform)
                    return (null);
                return (new Vector3f(this.ObjectTransform.A.Magnitude(),
                    this.ObjectTransform.B.Magnitude(), this.ObjectTransform.C.Magnitude()));
            }
        }

        /// <summary>
        /// Guids of the objects a generic reference helper points at (for instance the two nodes
        /// of a vehicle link), in parameter order.
        /// </summary>
        public Guid[] GenericReferenceGuids
        {
            get
            {
                if (null == this.ParamBlocks)
                    return (new Guid[0]);
                return (this.ParamBlocks.SelectMany(block => block.Values).OfType<Guid>().ToArray());
            }
        }
        #endregion // Properties

        #region Methods
        /// <summary>Whether the object's collision is always baked.</summary>
        public bool HasForceBakeCollisionFlag() { return (GetAttribute(ATTR_FORCE_BAKE_COLLISION, false)); }

        /// <summary>Whether the object's collision is never baked.</summary>
        public bool HasNeverBakeCollisionFlag() { return (GetAttribute(ATTR_NEVER_BAKE_COLLISION, false)); }
        #endregion // Methods
    } // TargetObjectDef
} // LORVIVIO.SceneXml namespace
