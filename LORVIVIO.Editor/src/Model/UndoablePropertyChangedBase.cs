using System.Collections.Generic;

namespace LORVIVIO.Editor.Model
{
    /// <summary>
    /// Provides a base class for objects whose property changes can be recorded on the undo
    /// engine of their provider. <see cref="SetUndoableProperty"/> records the change of a
    /// property (undone and redone through the property's setter); the inherited SetProperty
    /// changes a value without recording it.
    /// </summary>
    public abstract class UndoablePropertyChangedBase : NotifyPropertyChangedBase, IUndoEngineProvider
    {
        #region Fields
        private readonly IUndoEngineProvider _undoEngineProvider;
        #endregion

        #region Constructors
        /// <summary>
        /// Initialises a new instance whose changes are recorded by the provider's engine.
        /// </summary>
        /// <param name="undoEngineProvider">The provider of the undo engine; may be null.</param>
        protected UndoablePropertyChangedBase(IUndoEngineProvider undoEngineProvider)
        {
            _undoEngineProvider = undoEngineProvider;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the undo engine recording this object's changes, or null.
        /// </summary>
        public UndoEngine UndoEngine
        {
            get { return _undoEngineProvider?.UndoEngine; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Sets the field to the value, raises the property changes and records the change on
        /// the undo engine. The first name must be the name of the property whose setter calls
        /// this method.
        /// </summary>
        /// <returns>True if the value changed; otherwise false.</returns>
        protected bool SetUndoableProperty<T>(ref T field, T value, params string[] names)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            UndoEngine engine = this.UndoEngine;
            if (engine != null && !engine.PerformingEvent && names != null && names.Length > 0)
            {
                engine.CreateUndoEvent(field, value, this, names[0]);
            }

            return this.SetProperty(ref field, value, names);
        }
        #endregion
    } // LORVIVIO.Editor.Model.UndoablePropertyChangedBase {Class}
} // LORVIVIO.Editor.Model {Namespace}
