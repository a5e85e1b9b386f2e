/*
 * Checks that ContainerLocation values held as objects in an ArrayList sort by their Guid ids,
 * compared through the non-generic IComparable.
 */
using System;
using System.Collections;
using LORVIVIO.Editor.Controls.Commands;
using Xunit;

namespace LORVIVIO.Tests.EditorControls
{
    /// <summary>
    /// The order of menu container locations.
    /// </summary>
    public class ContainerLocationTests
    {
        [Fact]
        public void BoxedLocationsSortByTheirIds()
        {
            ContainerLocation first = new ContainerLocation(new Guid("00000000-0000-0000-0000-000000000001"));
            ContainerLocation second = new ContainerLocation(new Guid("00000000-0000-0000-0000-000000000002"));
            // Added in reverse order, so a sort that changed nothing would fail.
            ArrayList locations = new ArrayList { second, first };

            locations.Sort();

            Assert.Equal(new object[] { first, second }, locations.ToArray());
        }
    }
}
