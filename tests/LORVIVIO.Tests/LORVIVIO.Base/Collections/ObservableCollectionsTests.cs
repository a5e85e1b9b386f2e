/*
 * Checks that ObservableCollection holds back change events between BeginUpdate and EndUpdate, and
 * that ObservableDictionary raises CollectionChanged only for operations that change its contents.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using LORVIVIO.Base.Collections;
using Xunit;

namespace LORVIVIO.Tests.Base.Collections
{
    /// <summary>
    /// Change notifications of the observable collections that the models bind to.
    /// </summary>
    public class ObservableCollectionsTests
    {
        [Fact]
        public void BatchedChangesRaiseOneResetAtTheOutermostEnd()
        {
            ObservableCollection<int> collection = new ObservableCollection<int>();
            List<NotifyCollectionChangedAction> actions = new List<NotifyCollectionChangedAction>();
            collection.CollectionChanged += (sender, e) => actions.Add(e.Action);

            // Between BeginUpdate and EndUpdate the AddRange and Remove raise nothing; EndUpdate
            // then raises a single Reset.
            collection.BeginUpdate();
            collection.AddRange(new[] { 1, 2, 3 });
            collection.Remove(2);
            Assert.Empty(actions);
            collection.EndUpdate();

            Assert.Equal(new List<NotifyCollectionChangedAction> { NotifyCollectionChangedAction.Reset }, actions);
            Assert.Equal(new[] { 1, 3 }, collection);

            collection.BeginUpdate();
            collection.EndUpdate();
            // An extra EndUpdate without a matching BeginUpdate doesn't throw, and the empty batch
            // above raised no Reset; Add then raises a normal Add.
            collection.EndUpdate();
            collection.Add(4);
            Assert.Equal(new List<NotifyCollectionChangedAction> { NotifyCollectionChangedAction.Reset, NotifyCollectionChangedAction.Add }, actions);
        }

        [Fact]
        public void DictionaryNotifiesOnlyRealChanges()
        {
            ObservableDictionary<string, int> dictionary = new ObservableDictionary<string, int>();
            int changes = 0;
            dictionary.CollectionChanged += (sender, e) => ++changes;

            dictionary.Add("a", 1);
            dictionary["b"] = 2;
            Assert.False(dictionary.Remove("missing"));
            dictionary.Remove("a");
            dictionary.Clear();
            dictionary.Clear();

            // The count covers Add, setting new key "b", removing "a" and the first Clear;
            // removing a missing key and clearing an empty dictionary raise nothing, giving 4.
            Assert.Equal(4, changes);
            Assert.Empty(dictionary);
        }
    }
}
