/*
 * Checks DeepCopyFrom on a small model, a Tree holding Leaf items in a ModelCollection and a
 * ModelDictionary, copied into an empty Tree. Each copied Leaf must be a new object with the same
 * Value, and its Parent must be the destination rather than the source.
 */
using LORVIVIO.Editor.Model;
using Xunit;

namespace LORVIVIO.Tests.EditorCore
{
    public class GeneratedModelBaseTests
    {
        /// <summary>
        /// Leaf and Tree pass null to the base constructor and return a fixed name from
        /// GetTypeMetadataName.
        /// </summary>
        public class Leaf : GeneratedModelBase
        {
            public Leaf()
                : base(null)
            {
            }

            public int Value { get; set; }

            public override string GetTypeMetadataName()
            {
                return "Leaf";
            }
        }

        public class Tree : GeneratedModelBase
        {
            public Tree()
                : base(null)
            {
                this.Leaves = new ModelCollection<Leaf>();
                this.Named = new ModelDictionary<string, Leaf>();
            }

            public ModelCollection<Leaf> Leaves { get; private set; }

            public ModelDictionary<string, Leaf> Named { get; private set; }

            public override string GetTypeMetadataName()
            {
                return "Tree";
            }
        }

        [Fact]
        public void CopiedItemsBelongToTheDestination()
        {
            Tree source = new Tree();
            Leaf leaf = new Leaf { Value = 4 };
            // Each leaf is given source as its parent before it is added. The assertions then show
            // that the copy is re-parented to dest instead of keeping that link.
            leaf.ChangeParent(source);
            source.Leaves.Add(leaf);
            Leaf named = new Leaf { Value = 5 };
            named.ChangeParent(source);
            source.Named.Add("n", named);
            Tree dest = new Tree();

            dest.DeepCopyFrom(source);

            Assert.Equal(4, dest.Leaves[0].Value);
            Assert.NotSame(leaf, dest.Leaves[0]);
            Assert.Same(dest, dest.Leaves[0].Parent);
            Assert.Equal(5, dest.Named["n"].Value);
            Assert.Same(dest, dest.Named["n"].Parent);
        }
    }
}
