/*
 * Checks that cloning a FixedSizeArray of FixedSizeArrays makes each filled row a new object with
 * equal contents. A null slot that follows a filled one must stay null, and the count must not
 * change.
 */
using LORVIVIO.Editor.Model;
using Xunit;

namespace LORVIVIO.Tests.EditorCore
{
    public class FixedSizeArrayTests
    {
        [Fact]
        public void CloneKeepsAnEmptySlotAfterAContainer()
        {
            FixedSizeArray<FixedSizeArray<int>> rows = new FixedSizeArray<FixedSizeArray<int>>(
                new[] { new FixedSizeArray<int>(new[] { 1, 2 }), null });

            FixedSizeArray<FixedSizeArray<int>> clone = (FixedSizeArray<FixedSizeArray<int>>)rows.Clone();

            Assert.Equal(2, clone.Count);
            Assert.Equal(new[] { 1, 2 }, clone[0]);
            Assert.NotSame(rows[0], clone[0]);
            Assert.Null(clone[1]);
        }
    }
}
