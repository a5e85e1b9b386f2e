using System;
using LORVIVIO.Base.Math;
using LORVIVIO.Bounds;

namespace LORVIVIO.Pipeline.BoundsProcessor.SceneXml
{
    /// <summary>
    /// A collision node found in a scene, with what the bounds processors need to know of its
    /// parent object.
    /// </summary>
    internal class CollisionObject
    {
        #region Constructor(s)

        internal CollisionObject(String name, String sceneFilename, BNDFile.CollisionType collisionType,
            int compositeOrder, String parentName, bool parentIsObject, bool parentIsDynamic, bool parentIsFragment,
            bool parentIsInAnEntitySet, bool parentIsPartOfLOD, bool isNewDLC, Matrix34f worldToParentTransformMatrix,
            String collisionGroupName, String iplGroupName, String miloParentName)
        {
            this.Name = name;
            this.SceneFilename = sceneFilename;
            this.CollisionType = collisionType;
            this.CompositeOrder = compositeOrder;
            this.ParentName = parentName;
            this.ParentIsObject = parentIsObject;
            this.ParentIsDynamic = parentIsDynamic;
            this.ParentIsFragment = parentIsFragment;
            this.ParentIsInAnEntitySet = parentIsInAnEntitySet;
            this.ParentIsPartOfLOD = parentIsPartOfLOD;
            this.IsNewDLC = isNewDLC;
            this.WorldToParentTransformMatrix = worldToParentTransformMatrix;
            this.CollisionGroupName = collisionGroupName;
            this.IPLGroupName = iplGroupName;
            this.MILOParentName = miloParentName;
        }

        #endregion

        #region Properties

        /// <summary>Lower-cased node name; the key of its bounds in the export zip.</summary>
        internal String Name { get; private set; }

        /// <summary>Scene XML file the node was found in.</summary>
        internal String SceneFilename { get; private set; }

        internal BNDFile.CollisionType CollisionType { get; private set; }

        /// <summary>Position in the composite; Int32.MaxValue when the node sets none.</summary>
        internal int CompositeOrder { get; private set; }

        /// <summary>Lower-cased parent name, or empty when the node has no parent.</summary>
        internal String ParentName { get; private set; }

        internal bool ParentIsObject { get; private set; }

        internal bool ParentIsDynamic { get; private set; }

        /// <summary>The parent belongs to a fragment hierarchy.</summary>
        internal bool ParentIsFragment { get; private set; }

        internal bool ParentIsInAnEntitySet { get; private set; }

        /// <summary>The parent has drawable LOD children.</summary>
        internal bool ParentIsPartOfLOD { get; private set; }

        internal bool IsNewDLC { get; private set; }

        /// <summary>Maps world space into the parent object's space.</summary>
        internal Matrix34f WorldToParentTransformMatrix { get; private set; }

        internal String CollisionGroupName { get; private set; }

        internal String IPLGroupName { get; private set; }

        /// <summary>Name of the MILO (interior) the node sits in, or null.</summary>
        internal String MILOParentName { get; private set; }

        #endregion
    }
}
