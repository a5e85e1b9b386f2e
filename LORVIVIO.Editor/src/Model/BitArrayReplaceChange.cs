/*
 * Records a batch of single-bit writes to a ModelBitArray as one undoable change. Redo writes each
 * recorded value in order, and Undo writes the opposite values in reverse order.
 * CreateChangeArguments reports the whole batch as one Replace notification.
 */
using System.Collections.Generic;
using System.Linq;

namespace LORVIVIO.Editor.Model
{
    /// <summary>
    /// A change to one or more bits of a <see cref="ModelBitArray"/>.
    /// </summary>
    internal class BitArrayReplaceChange : ChangeBase
    {
        #region Fields
        private readonly ModelBitArray _bitArray;
        private readonly List<Change> _changes;
        private readonly IUndoEngineProvider _undoEngineProvider;
        #endregion

        #region Constructors
        public BitArrayReplaceChange(IUndoEngineProvider undoEngineProvider, ModelBitArray bitArray, IEnumerable<Change> changes)
        {
            if (bitArray == null)
            {
                throw new SmartArgumentNullException(() => bitArray);
            }

            _undoEngineProvider = undoEngineProvider;
            _bitArray = bitArray;
            // Copied into a list so the change no longer depends on the caller's sequence; a null
            // sequence makes ToList throw.
            _changes = changes.ToList();
        }
        #endregion

        #region Methods
        public override IChangeEventArgs CreateChangeArguments()
        {
            // The start index is the first recorded change's index, or 0 when none were recorded,
            // and the Change objects themselves are passed as the changed items.
            return new UndoEngineCollectionChangedEventArgs(
                _undoEngineProvider,
                _bitArray,
                System.Collections.Specialized.NotifyCollectionChangedAction.Replace,
                _changes.Count > 0 ? _changes[0].Index : 0,
                _changes.Cast<object>().ToList());
        }

        public override void Redo()
        {
            foreach (Change change in _changes)
            {
                _bitArray.Set(change.Index, change.Value);
            }
        }

        public override void Undo()
        {
            // Only bits that flipped are recorded, so the old value is the opposite one.
            for (int i = _changes.Count - 1; i >= 0; i--)
            {
                // Walking backwards matters when an index is recorded twice. With (3, true) then
                // (3, false), undo first sets bit 3 to true and then to false, which restores its
                // value from before both writes.
                _bitArray.Set(_changes[i].Index, !_changes[i].Value);
            }
        }
        #endregion

        #region Classes
        /// <summary>
        /// One bit set to a new value.
        /// </summary>
        internal class Change
        {
            /// <summary>
            /// Index and Value are fixed at creation, so a recorded change cannot be altered
            /// afterwards.
            /// </summary>
            public Change(int index, bool value)
            {
                this.Index = index;
                this.Value = value;
            }

            public int Index { get; }

            public bool Value { get; }
        }
        #endregion
    } // LORVIVIO.Editor.Model.BitArrayReplaceChange {Class}
} // LORVIVIO.Editor.Model {Namespace}
