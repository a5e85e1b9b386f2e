/*
 * Reduces a set of RGB colours to a smaller palette by octree quantisation. BuildOctree sends each
 * colour down eight levels, choosing a child from one bit of each channel per level, most
 * significant bit first, and sums colours and counts at the leaves. ReduceTreeToSpecifiedLeafCount
 * then folds the deepest non-leaf nodes into leaves until the limit is met. CollapseToPaletteTable
 * must run next: it averages each leaf and gives it a palette index, which GetClosestPaletteIndex
 * then finds from RootNode.
 */
using System.Collections.Generic;
using System.Linq;

namespace LORVIVIO.Pipeline.BoundsProcessor.BVHBuilder
{
    internal class ColourQuantiser
    {
        /// <summary>
        /// Eight levels match 8-bit channels: a node at level L branches on bit 7 - L, and nodes
        /// created at level 8 are leaves.
        /// </summary>
        private readonly int treeDepth_ = 8;

        internal ColourQuantiser()
        {
            // There is one reducible list for each non-leaf level, 0 to 7. leafLevel_ starts one
            // past the last of them and only moves toward the root.
            reduceList_ = new ColourQuantiserOctreeNode[treeDepth_];
            leafLevel_ = treeDepth_;
        }

        internal void BuildOctree(IEnumerable<ColourRGB> colours)
        {
            rootNode_ = new ColourQuantiserOctreeNode();
            rootNode_.Level = 0;
            MakeReducible(0, rootNode_);

            foreach (ColourRGB colour in colours)
            {
                InsertOctreeNode(ref rootNode_, colour, 0);
            }
        }

        internal void ReduceTreeToSpecifiedLeafCount(int maxPaletteSize)
        {
            // A node with a single child frees no leaf when reduced, but it is still popped, so
            // the loop keeps moving toward the root.
            while (totalLeaves_ > maxPaletteSize)
            {
                ReduceTree();
            }
        }

        internal ColourRGB[] CollapseToPaletteTable()
        {
            List<ColourRGB> palette = new List<ColourRGB>();
            CollapseToPaletteTableRecursive(rootNode_, palette);
            return palette.ToArray();
        }

        private void CollapseToPaletteTableRecursive(ColourQuantiserOctreeNode node, ICollection<ColourRGB> palette)
        {
            if (node.IsLeaf)
            {
                ColourRGB paletteColour = new ColourRGB();
                // Leaves hold channel sums, so each entry is the integer mean: a red sum of 300
                // over 2 colours gives 150.
                paletteColour.Red = node.Colour.Red / node.PixelCount;
                paletteColour.Green = node.Colour.Green / node.PixelCount;
                paletteColour.Blue = node.Colour.Blue / node.PixelCount;

                node.PaletteIndex = palette.Count;
                palette.Add(paletteColour);
            }
            else
            {
                foreach (ColourQuantiserOctreeNode childNode in node.Children.Where(childNode => childNode != null))
                {
                    CollapseToPaletteTableRecursive(childNode, palette);
                }
            }
        }

        internal int GetClosestPaletteIndex(ColourQuantiserOctreeNode node, ColourRGB sourceColour)
        {
            if (node.IsLeaf)
            {
                return node.PaletteIndex;
            }
            else
            {
                // This follows the same bit path as insertion, so the colour must have been
                // inserted and the table collapsed first; otherwise PaletteIndex is still -1.
                int octant = GetOctant(sourceColour, treeDepth_ - node.Level - 1);
                return GetClosestPaletteIndex(node.Children[octant], sourceColour);
            }
        }

        internal ColourQuantiserOctreeNode RootNode
        {
            get { return rootNode_; }
        }

        private static int GetOctant(ColourRGB colour, int levelsFromBottom)
        {
            int octant = 0;

            // Red adds 4, green 2 and blue 1. For example, testing bit 128 with red 200, green 100
            // and blue 50 gives octant 4.
            int testBit = 1 << levelsFromBottom;
            if (((int)colour.Red & testBit) == testBit)
            {
                octant += 4;
            }

            if (((int)colour.Green & testBit) == testBit)
            {
                octant += 2;
            }

            if (((int)colour.Blue & testBit) == testBit)
            {
                octant += 1;
            }

            return octant;
        }

        private ColourQuantiserOctreeNode CreateOctreeNode(int level)
        {
            ColourQuantiserOctreeNode newNode = new ColourQuantiserOctreeNode();
            newNode.Level = level;

            newNode.IsLeaf = (level == treeDepth_);

            if (newNode.IsLeaf)
            {
                newNode.Colour = new ColourRGB();
                ++totalLeaves_;
            }
            else
            {
                MakeReducible(level, newNode);
            }

            return newNode;
        }

        private void MakeReducible(int level, ColourQuantiserOctreeNode node)
        {
            // Pushes the node onto its level's list through NextNode, so GetReducible takes the
            // newest node first.
            node.NextNode = reduceList_[level];
            reduceList_[level] = node;
        }

        private void InsertOctreeNode(ref ColourQuantiserOctreeNode node, ColourRGB colour, int level)
        {
            if (node == null)
            {
                node = CreateOctreeNode(level);
            }

            if (node.IsLeaf)
            {
                ++node.PixelCount;
                node.Colour.Red += colour.Red;
                node.Colour.Green += colour.Green;
                node.Colour.Blue += colour.Blue;
            }
            else
            {
                int shift = (treeDepth_ - (level + 1));
                int branchIndex = GetOctant(colour, shift);

                // ref lets a child created on the way down be stored straight into the parent's
                // Children slot.
                InsertOctreeNode(ref node.Children[branchIndex], colour, level + 1);
            }
        }

        private void ReduceTree()
        {
            int numNodesToReduce = 0;

            ColourQuantiserOctreeNode nodeToReduce = GetReducible();

            // Non-leaf nodes have no colour, so new sums start here. The children are always
            // leaves, because deeper levels are emptied first.
            nodeToReduce.Colour = new ColourRGB();

            for (int i = 0; i < nodeToReduce.Children.Length; ++i)
            {
                if (nodeToReduce.Children[i] != null)
                {
                    ++numNodesToReduce;

                    nodeToReduce.Colour.Red += nodeToReduce.Children[i].Colour.Red;
                    nodeToReduce.Colour.Green += nodeToReduce.Children[i].Colour.Green;
                    nodeToReduce.Colour.Blue += nodeToReduce.Children[i].Colour.Blue;
                    nodeToReduce.PixelCount += nodeToReduce.Children[i].PixelCount;

                    nodeToReduce.Children[i] = null;
                }
            }

            nodeToReduce.IsLeaf = true;

            // The children become one leaf, so merging three drops the count by two.
            totalLeaves_ -= (numNodesToReduce - 1);
        }

        private ColourQuantiserOctreeNode GetReducible()
        {
            // Skips empty levels so that the deepest remaining non-leaf nodes are reduced first.
            while (reduceList_[leafLevel_ - 1] == null)
            {
                --leafLevel_;
            }   

            ColourQuantiserOctreeNode node = reduceList_[leafLevel_ - 1];

            reduceList_[leafLevel_ - 1] = reduceList_[leafLevel_ - 1].NextNode;

            return node;
        }

        private int totalLeaves_;
 
        private ColourQuantiserOctreeNode rootNode_;

        private ColourQuantiserOctreeNode[] reduceList_;
            
        private int leafLevel_;
    }
}
