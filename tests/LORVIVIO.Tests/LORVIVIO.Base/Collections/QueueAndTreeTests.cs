/*
 * Checks PriorityQueue ordering, removal and dequeue on empty, and how QuadTree places items by
 * bounding box, splits nodes through its decision callback and merges them back. Item gives the
 * tree a square box of the given size from its corner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Base.Collections;
using LORVIVIO.Base.Math;
using Xunit;

namespace LORVIVIO.Tests.Base.Collections
{
    /// <summary>
    /// The job queue's priority order and the quad tree that splits map containers.
    /// </summary>
    public class QueueAndTreeTests
    {
        private sealed class Item : IHasBoundingBox2f
        {
            public Item(float x, float y, float size)
            {
                Bound = new BoundingBox2f(new Vector2f(x, y), new Vector2f(x + size, y + size));
            }

            public BoundingBox2f Bound { get; private set; }
        }

        [Fact]
        public void PriorityQueueGivesHighestPriorityFirstThenQueueOrder()
        {
            // The comparer reverses int order, so larger keys come out first; equal keys keep
            // insertion order, as high-1 before high-2 shows.
            PriorityQueue<int, String> queue = new PriorityQueue<int, String>(Comparer<int>.Create((a, b) => b.CompareTo(a)));
            queue.Enqueue(1, "low");
            queue.Enqueue(5, "high-1");
            queue.Enqueue(5, "high-2");
            queue.Enqueue(3, "normal");

            Assert.Equal(new[] { "high-1", "high-2", "normal", "low" }, queue.Select(e => e.Value).ToArray());
            Assert.True(queue.Remove(queue.First(e => e.Value == "normal")));
            // That entry is already gone, so removing an equal pair finds nothing.
            Assert.False(queue.Remove(new KeyValuePair<int, String>(3, "normal")));
            Assert.Equal("high-1", queue.DequeueValue());
            Assert.Equal(2, queue.Count);
            queue.DequeueValue();
            queue.DequeueValue();
            Assert.Throws<InvalidOperationException>(() => queue.DequeueValue());
        }

        [Fact]
        public void TreeSplitsFullNodesAndMergesSparseOnes()
        {
            QuadTree<Item> tree = new QuadTree<Item>(new BoundingBox2f(new Vector2f(0, 0), new Vector2f(100, 100)),
                node => node.Contents.Count > 2 ? QuadTree<Item>.Operation.Split : QuadTree<Item>.Operation.Children);
            // This item covers 45 to 55 on both axes, across the centre at 50, so it fits no
            // quadrant and stays in the root.
            Item straddling = new Item(45, 45, 10);
            foreach (Item item in new[] { straddling, new Item(10, 10, 1), new Item(60, 10, 1), new Item(10, 60, 1), new Item(70, 70, 1), new Item(20, 20, 1), new Item(30, 30, 1) })
                tree.Insert(item, 0);

            List<QuadTreeNode<Item>> nodes = new List<QuadTreeNode<Item>>();
            tree.ForEach(nodes.Add);
            // In visit order: the root holds the straddling item, and the 0 to 50 quadrant got
            // three items at 10, 20 and 30, more than two, so it split: the items at 10 and 20
            // went to its first child, the item at 30 to its last. The other three quadrants hold
            // one item each.
            Assert.Equal(new[] { 1, 0, 2, 0, 0, 1, 1, 1, 1 }, nodes.Select(n => n.Contents.Count).ToArray());
            Assert.Same(straddling, nodes[0].Contents.Single());
            Assert.Equal(7, nodes[0].SubTreeContents.Count());

            tree.MergeLowValueNodes(node => node.SubTreeContents.Count(), 2, 5);
            nodes.Clear();
            tree.ForEach(nodes.Add);
            // After merging, the split quadrant holds its three items again and its children are
            // gone, leaving the root and four quadrants.
            Assert.Equal(new[] { 1, 3, 1, 1, 1 }, nodes.Select(n => n.Contents.Count).ToArray());
        }
    }
}
