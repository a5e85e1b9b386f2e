/*
 * Normalises a collision type's flags before bounds are grouped by it. The first matching branch
 * decides the result, with flags tested in the order 2, 1, 16, 4.
 */
using LORVIVIO.Bounds;

namespace LORVIVIO.Pipeline.BoundsProcessor
{
    internal static class CollisionTypePatcher
    {
        internal static BNDFile.CollisionType PatchCollisionType(BNDFile.CollisionType collisionType)
        {
            if (collisionType.HasFlag((BNDFile.CollisionType)2))
            {
                collisionType |= (BNDFile.CollisionType)96;

                collisionType &= ~(BNDFile.CollisionType)284;
            }
            else if (collisionType.HasFlag((BNDFile.CollisionType)1) &&
                     !collisionType.HasFlag((BNDFile.CollisionType)2))
            {
                collisionType &= ~(BNDFile.CollisionType)500;
            }
            else if (collisionType.HasFlag((BNDFile.CollisionType)16))
            {
                // Flags 16 and 4 each reduce the type to that single flag, dropping every other
                // bit.
                collisionType = (BNDFile.CollisionType)16;
            }
            else if (collisionType.HasFlag((BNDFile.CollisionType)4))
            {
                collisionType = (BNDFile.CollisionType)4;
            }

            // A type carrying none of the four tested flags is returned unchanged.
            return collisionType;
        }
    }
}
