using System;

namespace LORVIVIO.Editor.Model
{
    /// <summary>
    /// When implemented describes a change made through the <see cref="UndoEngine"/>.
    /// </summary>
    public interface IChangeEventArgs
    {
        #region Properties
        /// <summary>
        /// Gets the kind of object that was changed.
        /// </summary>
        ChangeType ChangeType { get; }

        /// <summary>
        /// Gets or sets the reason the change was made (performed, undone or redone).
        /// </summary>
        UndoEngineChangeEventReason Reason { get; set; }

        /// <summary>
        /// Gets the object the change event is raised on.
        /// </summary>
        Object Target { get; }
        #endregion
    } // LORVIVIO.Editor.Model.IChangeEventArgs {Interface}

    /// <summary>
    /// Defines the kinds of object a recorded change can apply to.
    /// </summary>
    public enum ChangeType
    {
        /// <summary>
        /// A property of a model.
        /// </summary>
        Property,

        /// <summary>
        /// A collection.
        /// </summary>
        Collection,

        /// <summary>
        /// A dictionary.
        /// </summary>
        Dictionary,
    } // LORVIVIO.Editor.Model.ChangeType {Enum}

    /// <summary>
    /// Defines the reasons a change reaches its listeners.
    /// </summary>
    public enum UndoEngineChangeEventReason
    {
        /// <summary>
        /// The change was made for the first time.
        /// </summary>
        Performed,

        /// <summary>
        /// The change was undone.
        /// </summary>
        Undo,

        /// <summary>
        /// The change was redone.
        /// </summary>
        Redo,
    } // LORVIVIO.Editor.Model.UndoEngineChangeEventReason {Enum}
} // LORVIVIO.Editor.Model {Namespace}
