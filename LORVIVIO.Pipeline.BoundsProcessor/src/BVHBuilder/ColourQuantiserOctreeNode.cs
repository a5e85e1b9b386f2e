using System;

namespace LORVIVIO.Pipeline.BoundsProcessor.BVHBuilder
{
    internal class ColourQuantiserOctreeNode
    {
        internal ColourQuantiserOctreeNode()
        {
            // Always eight slots, one per octant; null until a colour reaches it.
            Children = new ColourQuantiserOctreeNode[8];
            // -1 until a palette table is built from this leaf.
            PaletteIndex = -1;
        }

        /// <summary>
        /// Colour for leaf nodes
        /// </summary>
        internal ColourRGB Colour
        {
            get;
            set;
        }

        /// <summary>
        /// Is this a leaf node?
        /// </summary>
        internal bool IsLeaf
        {
            get;
            set;
        }

        /// <summary>
        /// The depth of this node in the octree
        /// </summary>
        internal Int32 Level
        {
            get;
            set;
        }

        /// <summary>
        /// The cumulative number of pixels associated with this node's colour
        /// </summary>
        internal ulong PixelCount
        {
            get;
            set;
        }

        /// <summary>
        /// The colour index in the newly generated palette table
        /// </summary>
        internal Int32 PaletteIndex
        {
            get;
            set;
        }

        internal ColourQuantiserOctreeNode[] Children
        {
            get;
            set;
        }

        /// <summary>
        /// Link in the per-level reducible list held by the quantiser.
        /// </summary>
        internal ColourQuantiserOctreeNode NextNode
        {
            get;
            set;
        }
    }
}
