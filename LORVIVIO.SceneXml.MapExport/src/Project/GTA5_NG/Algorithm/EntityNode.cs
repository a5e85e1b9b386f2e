/*
 * Wraps an Entity so that code working with IHasBoundingBox2f can use the entity's 2D bound.
 */
using LORVIVIO.Base.Collections;
using LORVIVIO.Base.Math;

namespace LORVIVIO.SceneXml.MapExport.Project.GTA5_NG.Algorithm
{
    internal class EntityNode : IHasBoundingBox2f
    {
        #region Properties
        public Entity Entity { get; set; }
        public BoundingBox2f Bound
        {
            // Builds a new box from the current Entity.WorldBoundingBox on every read, so it
            // tracks later changes; a null Entity throws here.
            get { return new BoundingBox2f(Entity.WorldBoundingBox); }
        }
        #endregion //Properties

        #region Constructor(s)
        public EntityNode(Entity e)
        {
            Entity = e;
        }
        #endregion //Constructor(s)
    }
}
