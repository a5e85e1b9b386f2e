/*
 * Checks the event args cSelection raises when it is cleared: the new selection is empty and the
 * previous one lists the items in the order they were added.
 */
using System;
using LORVIVIO.Base.Selection;
using Xunit;

namespace LORVIVIO.Tests.Base.Forms
{
    public class cSelectionTests
    {
        [Fact]
        public void ClearReportsAnEmptySelection()
        {
            cSelection<String> selection = new cSelection<String>();
            selection.Add("a");
            selection.Add("b");
            cSelectionEventArgs changed = null;
            selection.SelectionChangedEvent += (sender, e) => changed = e;

            selection.Clear();

            Assert.Empty(changed.Selection);
            Assert.Equal(new Object[] { "a", "b" }, changed.PreviousSelection);
        }
    }
}
