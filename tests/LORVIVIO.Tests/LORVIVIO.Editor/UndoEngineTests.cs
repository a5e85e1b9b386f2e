/*
 * Checks that UndoEngine records changes made through model types created with an
 * IUndoEngineProvider. Each Add, indexer set, Move, Remove and undoable property set is one step.
 * Steps are undone newest first and redone in the order they were made. An UndoRedoBatch turns its
 * changes into a single step, and a new change after an undo clears what could be redone. A null
 * refused by NonNullModelCollection leaves no step.
 */
using System;
using System.Linq;
using LORVIVIO.Editor.Model;
using Xunit;

namespace LORVIVIO.Tests.EditorCore
{
    public class UndoEngineTests
    {
        /// <summary>
        /// Each Document owns one UndoEngine, and every model object given that document records
        /// into it.
        /// </summary>
        private class Document : IUndoEngineProvider
        {
            public UndoEngine UndoEngine { get; } = new UndoEngine();
        }

        /// <summary>
        /// The setter goes through SetUndoableProperty, so each assignment becomes a step whose
        /// undo restores the previous value.
        /// </summary>
        private class Comment : UndoablePropertyChangedBase
        {
            private string _text;

            public Comment(IUndoEngineProvider provider)
                : base(provider)
            {
            }

            public string Text
            {
                get { return _text; }
                set { this.SetUndoableProperty(ref _text, value, "Text"); }
            }
        }

        [Fact]
        public void CollectionChangesAreUndoneAndRedoneInOrder()
        {
            Document doc = new Document();
            ModelCollection<string> items = new ModelCollection<string>(doc);
            items.Add("a");
            items.Add("b");
            // This makes four steps in order: two Adds, "a" replaced by "c", then a move from
            // index 0 to 1 that turns [c, b] into [b, c].
            items[0] = "c";
            items.Move(0, 1);

            Assert.Equal(new[] { "b", "c" }, items);
            Assert.True(doc.UndoEngine.Undo());
            Assert.Equal(new[] { "c", "b" }, items);
            // Undoing the replacement puts "a" back at index 0.
            Assert.True(doc.UndoEngine.Undo());
            Assert.Equal(new[] { "a", "b" }, items);
            Assert.True(doc.UndoEngine.Undo());
            Assert.True(doc.UndoEngine.Undo());
            Assert.Empty(items);
            Assert.False(doc.UndoEngine.CanUndo);

            // Four redos reapply the steps in the order they were made, which reaches [b, c] again
            // with nothing left to redo.
            doc.UndoEngine.Redo();
            doc.UndoEngine.Redo();
            doc.UndoEngine.Redo();
            doc.UndoEngine.Redo();
            Assert.Equal(new[] { "b", "c" }, items);
            Assert.False(doc.UndoEngine.CanRedo);
        }

        [Fact]
        public void BatchIsOneStepAndANewChangeDropsTheRedoHistory()
        {
            Document doc = new Document();
            ModelCollection<int> items = new ModelCollection<int>(doc);
            // Add, AddRange of two items and RemoveAt all land in one step named "fill", which is
            // closed when the using block disposes the batch.
            using (new UndoRedoBatch(doc.UndoEngine, "fill"))
            {
                items.Add(1);
                items.AddRange(new[] { 2, 3 });
                items.RemoveAt(0);
            }

            Assert.Equal(new[] { 2, 3 }, items);
            // One Undo reverts the whole batch, and no earlier step remains.
            doc.UndoEngine.Undo();
            Assert.Empty(items);
            Assert.False(doc.UndoEngine.CanUndo);

            doc.UndoEngine.Redo();
            Assert.Equal(new[] { 2, 3 }, items);

            doc.UndoEngine.Undo();
            // Adding after the undo drops the batch from the redo list.
            items.Add(9);
            Assert.False(doc.UndoEngine.CanRedo);
        }

        [Fact]
        public void DictionaryAndPropertyChangesAreUndoneAndRedone()
        {
            Document doc = new Document();
            ModelDictionary<string, int> values = new ModelDictionary<string, int>(doc);
            Comment comment = new Comment(doc);
            // This makes five steps on one engine: Add, indexer overwrite, Remove, then two sets
            // of Text. Undo walks back across the comment and the dictionary alike.
            values.Add("x", 1);
            values["x"] = 2;
            values.Remove("x");
            comment.Text = "first";
            comment.Text = "second";

            doc.UndoEngine.Undo();
            Assert.Equal("first", comment.Text);
            doc.UndoEngine.Undo();
            // The first set replaced null, the field's default, so undoing it restores null.
            Assert.Null(comment.Text);
            doc.UndoEngine.Undo();
            // Undoing Remove puts the key back with its last value, 2.
            Assert.Equal(2, values["x"]);
            doc.UndoEngine.Undo();
            Assert.Equal(1, values["x"]);
            doc.UndoEngine.Undo();
            Assert.Empty(values);

            doc.UndoEngine.Redo();
            doc.UndoEngine.Redo();
            // The first two redos re-add x and set it to 2. The third removes x, and the last two
            // reapply "first" and "second".
            Assert.Equal(2, values["x"]);
            doc.UndoEngine.Redo();
            doc.UndoEngine.Redo();
            doc.UndoEngine.Redo();
            Assert.False(values.ContainsKey("x"));
            Assert.Equal("second", comment.Text);
        }

        [Fact]
        public void NonNullCollectionRejectsNullWithoutRecordingIt()
        {
            Document doc = new Document();
            NonNullModelCollection<string> items = new NonNullModelCollection<string>(doc);
            // The exception comes before anything is recorded. For AddRange, even the valid "a"
            // ahead of the null is not kept, because the collection ends empty.
            Assert.Throws<ArgumentNullException>(() => items.Add(null));
            Assert.Throws<ArgumentNullException>(() => items.AddRange(new[] { "a", null }));
            Assert.Empty(items);
            Assert.False(doc.UndoEngine.CanUndo);
        }

        [Fact]
        public void FixedSizeArrayRecordsThroughItsInnerCollectionAndRefusesOverflow()
        {
            Document doc = new Document();
            // The array is created with capacity 2, so a third Add throws
            // FixedSizeArrayOverflowException.
            FixedSizeArray<int> array = new FixedSizeArray<int>(doc, 2);
            array.Add(1);
            array.Add(2);
            Assert.Throws<LORVIVIO.Editor.Exceptions.FixedSizeArrayOverflowException>(() => array.Add(3));

            // The set at index 1 is recorded, and one Undo brings back 2.
            array[1] = 5;
            doc.UndoEngine.Undo();
            Assert.Equal(new[] { 1, 2 }, array.ToArray());
        }
    }
}
