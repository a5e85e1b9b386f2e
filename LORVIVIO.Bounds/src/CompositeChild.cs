/*
 * Pairs a bound object with the collision type flags that apply to it and the transform that
 * places it in its parent composite. BoundObjectConverter applies that transform to the child's
 * vertices and groups the results by the flags value.
 */
using LORVIVIO.Base.Math;

namespace LORVIVIO.Bounds
{
    /// <summary>
    /// A composite child node
    /// </summary>
    public class CompositeChild
    {
        #region Properties

        public BNDFile.CollisionType CollisionType
        {
            get;
            private set;
        }

        public BoundObject BoundObject
        {
            get;
            private set;
        }

        /// <summary>
        /// Applied to the child's vertices by BoundObjectConverter.CompositeToBVHMap once the child
        /// has been converted to a bvh.
        /// </summary>
        public Matrix34f BoundToParentTransform
        {
            get;
            private set;
        }

        #endregion Properties

        #region Constructor(s)

        public CompositeChild(BNDFile.CollisionType collisionType, BoundObject boundObject, Matrix34f boundToParentTransform)
        {
            this.CollisionType = collisionType;
            this.BoundObject = boundObject;
            this.BoundToParentTransform = boundToParentTransform;
        }

        #endregion Constructor
    }
}
