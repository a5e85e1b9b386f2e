/*
 * Tests how HierarchicalModelBase models report, record and undo their changes. TestModel exposes
 * one property per setter form and attribute, plus two owned collections. CreatePaired joins a new
 * model to a CommandManager, whose Undo and Redo return false once there is nothing left to take
 * back or redo. Each test changes the model, then checks the PropertyChanging and PropertyChanged
 * events raised, the IsModified flag and what the manager can undo. A child model shares its
 * root's history and batch state.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using LORVIVIO.Base.Editor;
using LORVIVIO.Base.Editor.Collections;
using LORVIVIO.Base.Editor.Command;
using Xunit;

namespace LORVIVIO.Tests.BaseEditor
{
    public class ModelBaseTests
    {
        #region Test Model
        /// <summary>
        /// Each property below goes through a different SetPropertyValue form or attribute, so one
        /// model covers the paths the tests check.
        /// </summary>
        private class TestModel : HierarchicalModelBase
        {
            private string m_name;
            private double m_size;
            private string m_note;
            private string m_definition;
            private int m_count;
            private ModelObservableCollection<string> m_items;
            private ModelObservableCollection<string> m_log;

            public TestModel(IModel parent)
                : base(parent)
            {
                // The name given to each collection is the property name the owner's
                // PropertyChanged reports when that collection changes, as CollectionChange checks
                // for "Items".
                m_items = new ModelObservableCollection<string>(this, "Items");
                m_log = new ModelObservableCollection<string>(this, "Log");
            }

            public string Name
            {
                get { return m_name; }
                set { SetPropertyValue(value, () => this.Name, new PropertySetDelegate(v => m_name = (string)v)); }
            }

            [CollapsableProperty]
            public double Size
            {
                get { return m_size; }
                // Unlike Name's setter, this overload also takes the current value m_size; the
                // test expects consecutive changes to collapse into one undo step.
                set { SetPropertyValue(value, m_size, () => this.Size, new PropertySetDelegate(v => m_size = (double)v)); }
            }

            [NotDirtyProperty]
            public string Note
            {
                get { return m_note; }
                set { SetPropertyValue(value, () => this.Note, new PropertySetDelegate(v => m_note = (string)v)); }
            }

            [DontRegister]
            public string Definition
            {
                get { return m_definition; }
                set { SetPropertyValue(value, () => this.Definition, new PropertySetDelegate(v => m_definition = (string)v)); }
            }

            public int Count
            {
                get { return m_count; }
            }

            public bool SetCount(int value)
            {
                // Ref form: writes the field, returns whether the value changed, and raises
                // PropertyChanged for each name given; the test expects no undo step from it.
                return SetPropertyValue(ref m_count, value, "Count", "Total");
            }

            /// <summary>
            /// With this attribute the collection's changes are recorded for undo; Log, without it,
            /// only marks the owner modified.
            /// </summary>
            [UndoableProperty]
            public ModelObservableCollection<string> Items
            {
                get { return m_items; }
            }

            public ModelObservableCollection<string> Log
            {
                get { return m_log; }
            }
        }

        /// <summary>
        /// The pair object is not kept; only its CommandManager is handed back for the test to undo
        /// and redo with. Tests that need no undo construct TestModel(null) directly.
        /// </summary>
        private static TestModel CreatePaired(out CommandManager manager)
        {
            TestModel model = new TestModel(null);
            manager = new ModelCommandManagerPair(model).CommandManager;
            return model;
        }
        #endregion // Test Model

        [Fact]
        public void PropertyChange_RaisesEventsAndMarksModified()
        {
            TestModel model = new TestModel(null);
            List<string> raised = new List<string>();
            model.PropertyChanging += (s, e) => raised.Add("changing " + e.PropertyName);
            model.PropertyChanged += (s, e) =>
            {
                ModelPropertyChangedEventArgs<string> typed = (ModelPropertyChangedEventArgs<string>)e;
                // Name starts null, so OldValue prints empty and the expected text is "changed
                // Name >a".
                raised.Add("changed " + e.PropertyName + " " + typed.OldValue + ">" + typed.NewValue);
            };
            List<bool> states = new List<bool>();
            model.ModifiedStateChanged += (m, e) => states.Add(e.IsModified);

            model.Name = "a";

            Assert.Equal(new[] { "changing Name", "changed Name >a" }, raised);
            Assert.True(model.IsModified);
            // ModifiedStateChanged fires once, on the first change from clean to modified.
            Assert.Equal(new[] { true }, states);
        }

        [Fact]
        public void UndoRedo_PropertyChange_ThroughCommandManager()
        {
            CommandManager manager;
            TestModel model = CreatePaired(out manager);
            model.Name = "a";
            model.Name = "b";
            PropertyChangedEventArgs undoArgs = null;
            // Subscribed after both sets, so only the events raised by Undo are captured.
            model.PropertyChanged += (s, e) => undoArgs = e;

            Assert.True(manager.Undo());
            Assert.Equal("a", model.Name);
            // Undo raises PropertyChanged with UndoPropertyChangedEventArgs whose NewValue is the
            // restored value, here "a".
            Assert.Equal("a", ((UndoPropertyChangedEventArgs)undoArgs).NewValue);
            Assert.True(model.IsModified);
            Assert.True(manager.Undo());
            Assert.Null(model.Name);
            // Back at the starting state the model counts as clean again, so IsModified follows
            // the position in the history and does not just stay set.
            Assert.False(model.IsModified);
            Assert.False(manager.Undo());

            Assert.True(manager.Redo());
            Assert.Equal("a", model.Name);
            Assert.True(model.IsModified);
        }

        [Fact]
        public void CollectionChange_NotifiesOwnerAndUndoes()
        {
            CommandManager manager;
            TestModel model = CreatePaired(out manager);
            int countWhenChanging = -1;
            // Read inside the handler, the count is still 0, showing CollectionChanging comes
            // before the item is added.
            model.Items.CollectionChanging += (s, e) => countWhenChanging = model.Items.Count;
            EditorCollectionChangedEventArgs ownerArgs = null;
            model.PropertyChanged += (s, e) => ownerArgs = e as EditorCollectionChangedEventArgs;

            model.Items.Add("x");

            Assert.Equal(0, countWhenChanging);
            Assert.Equal("Items", ownerArgs.PropertyName);
            Assert.Equal(NotifyCollectionChangedAction.Add, ownerArgs.CollectionChangedArgs.Action);
            Assert.True(model.IsModified);
            Assert.True(manager.Undo());
            Assert.Empty(model.Items);
            Assert.True(manager.Redo());
            Assert.Equal(new[] { "x" }, model.Items);
        }

        [Fact]
        public void Attributes_SteerUndoAndModifiedState()
        {
            CommandManager manager;
            TestModel model = CreatePaired(out manager);

            // Collapsable: consecutive changes are one step.
            model.Size = 1;
            // Size goes 0, 1, 2 as one collapsed step, so a single Undo restores 0.
            model.Size = 2;
            // DontRegister: changed, but not undoable.
            model.Definition = "d";
            Assert.True(manager.Undo());
            Assert.Equal(0d, model.Size);
            Assert.Equal("d", model.Definition);
            // False here means neither the Definition change nor a second Size step was recorded.
            Assert.False(manager.Undo());

            // NotDirty: does not mark the model modified.
            TestModel clean = new TestModel(null);
            // This model has no manager; Note is still stored, but IsModified stays false.
            clean.Note = "n";
            Assert.Equal("n", clean.Note);
            Assert.False(clean.IsModified);
        }

        [Fact]
        public void RefForm_ReportsChangeRaisesEveryNameAndIsNotUndoable()
        {
            CommandManager manager;
            TestModel model = CreatePaired(out manager);
            List<string> names = new List<string>();
            model.PropertyChanged += (s, e) => names.Add(e.PropertyName);

            Assert.True(model.SetCount(3));
            // The same value again returns false and raises nothing, so names holds only the first
            // call's two entries.
            Assert.False(model.SetCount(3));

            Assert.Equal(new[] { "Count", "Total" }, names);
            Assert.True(model.IsModified);
            // Undo returns false: the ref form recorded no step even though the model is modified.
            Assert.False(manager.Undo());
        }

        [Fact]
        public void SameValue_DoesNothing()
        {
            CommandManager manager;
            TestModel model = CreatePaired(out manager);
            model.Name = "a";
            // IsModified can be cleared by hand; the equal-value set below must not set it again.
            model.IsModified = false;
            int raised = 0;
            model.PropertyChanged += (s, e) => raised++;

            model.Name = "a";

            Assert.Equal(0, raised);
            Assert.False(model.IsModified);
        }

        [Fact]
        public void BatchBlock_IsOneUndoStep()
        {
            CommandManager manager;
            TestModel model = CreatePaired(out manager);
            EditorCompositeChangedEventArgs composite = null;
            // The ?? keeps the last composite args seen, so events of other types raised
            // afterwards don't overwrite it with null.
            model.PropertyChanged += (s, e) => composite = (e as EditorCompositeChangedEventArgs) ?? composite;

            using (new BatchUndoRedoBlock(model))
            {
                // IsBatching is true only while the block is open; leaving the using block ends
                // the batch.
                Assert.True(model.IsBatching);
                model.Name = "a";
                model.Items.AddRange(0, new[] { "x", "y" });
            }

            Assert.False(model.IsBatching);
            // The composite step carries the tag "Name", though it also holds the Items change.
            Assert.Equal("Name", composite.Command.Tag);
            Assert.True(manager.Undo());
            Assert.Null(model.Name);
            Assert.Empty(model.Items);
            // The Name set and the AddRange made one step, so a second Undo finds nothing.
            Assert.False(manager.Undo());
            Assert.True(manager.Redo());
            Assert.Equal(new[] { "x", "y" }, model.Items);
            Assert.Equal("a", model.Name);
        }

        [Fact]
        public void Child_MarksParentModifiedAndSharesItsHistory()
        {
            CommandManager manager;
            TestModel root = CreatePaired(out manager);
            // Constructed with root as parent, so it needs no manager of its own.
            TestModel child = new TestModel(root);

            using (new BatchUndoRedoBlock(root))
            {
                // The block opened on root also puts the child in batch mode.
                Assert.True(child.IsBatching);
                child.Name = "c";
                root.Name = "r";
            }

            Assert.True(root.IsModified);
            // One Undo takes back both the child's and the root's change, as both were recorded in
            // the root's batch.
            Assert.True(manager.Undo());
            Assert.Null(child.Name);
            Assert.Null(root.Name);
        }

        [Fact]
        public void Save_MovesTheCleanPoint()
        {
            CommandManager manager;
            TestModel model = CreatePaired(out manager);
            model.Name = "a";
            // Clearing IsModified makes the state with Name "a" the clean point.
            model.IsModified = false;
            model.Name = "b";

            manager.Undo();
            // Undo back to "a" reaches the clean point, so the model is clean; one more Undo
            // leaves it and the model is modified again, and Redo returns to it.
            Assert.False(model.IsModified);
            manager.Undo();
            Assert.True(model.IsModified);
            manager.Redo();
            Assert.False(model.IsModified);
        }

        [Fact]
        public void NewChange_EndsRedoHistory()
        {
            CommandManager manager;
            TestModel model = CreatePaired(out manager);
            model.Name = "a";
            manager.Undo();

            // A new change after Undo drops the redo history, so Redo has nothing and "b" stays.
            model.Name = "b";

            Assert.False(manager.Redo());
            Assert.Equal("b", model.Name);
        }

        [Fact]
        public void Collections_NotUndoableOrSilent()
        {
            CommandManager manager;
            TestModel model = CreatePaired(out manager);

            // Without [UndoableProperty] the change marks the owner modified but is not undoable.
            model.Log.Add("l");
            Assert.True(model.IsModified);
            Assert.False(manager.Undo());

            // In silent mode nothing is raised or recorded.
            model.IsModified = false;
            int raised = 0;
            model.Items.CollectionChanged += (s, e) => raised++;
            using (new ModelCollectionSilentBlock(model.Items))
            {
                // Inside the silent block this Add raises no CollectionChanged and records no
                // step, yet "x" stays in the list.
                model.Items.Add("x");
            }
            model.Items.Add("y");
            Assert.Equal(1, raised);
            // Only "y" was recorded, so Undo removes it and leaves the silently added "x".
            Assert.True(manager.Undo());
            Assert.Equal(new[] { "x" }, model.Items);
        }
    }
}
