/*
 * Checks that ViewModelBase raises PropertyChanging then PropertyChanged when IsSelected changes,
 * and nothing when it is set to its current value.
 */
using System.Collections.Generic;
using LORVIVIO.Base.Editor;
using Xunit;

namespace LORVIVIO.Tests.BaseEditor
{
    public class ViewModelBaseTests
    {
        private class TestViewModel : ViewModelBase
        {
        }

        [Fact]
        public void PropertyChange_RaisesEventsOnlyOnChange()
        {
            TestViewModel viewModel = new TestViewModel();
            List<string> raised = new List<string>();
            viewModel.PropertyChanging += (s, e) => raised.Add("changing " + e.PropertyName);
            viewModel.PropertyChanged += (s, e) => raised.Add("changed " + e.PropertyName);

            viewModel.IsSelected = true;
            // The second set uses the same value, so no events follow and the list holds one pair.
            viewModel.IsSelected = true;

            Assert.True(viewModel.IsSelected);
            Assert.Equal(new[] { "changing IsSelected", "changed IsSelected" }, raised);
        }
    }
}
