/*
 * Holds the three lists of scene objects gathered for collision baking: collision objects,
 * referenced objects to bake, and milo objects.
 */
using System.Collections.Generic;
using System.Linq;

namespace LORVIVIO.Pipeline.BoundsProcessor.SceneXml
{
    internal class CollisionData
    {
        private CollisionObject[] collisionObjects_;
        private RefObject[] rsRefObjectsToBake_;
        private MiloObject[] miloObjects_;

        internal CollisionData(
            IEnumerable<CollisionObject> collisionObjects,
            IEnumerable<RefObject> rsRefObjectsToBake,
            IEnumerable<MiloObject> miloObjects)
        {
            // ToArray runs each sequence once here, so a deferred query such as the OrderBy built
            // in GetCollisionData is evaluated at construction, and later changes to the source
            // lists are not seen.
            this.collisionObjects_ = collisionObjects.ToArray();
            this.rsRefObjectsToBake_ = rsRefObjectsToBake.ToArray();
            this.miloObjects_ = miloObjects.ToArray();
        }

        internal IEnumerable<CollisionObject> CollisionObjects
        {
            get
            {
                return this.collisionObjects_;
            }
        }

        internal IEnumerable<RefObject> RSRefObjectsToBake
        {
            get
            {
                return this.rsRefObjectsToBake_;
            }
        }

        internal IEnumerable<MiloObject> MiloObjects
        {
            get
            {
                return this.miloObjects_;
            }
        }
    }
}
