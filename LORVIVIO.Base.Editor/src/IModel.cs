using System.ComponentModel;
using LORVIVIO.Base.Editor.Command;

namespace LORVIVIO.Base.Editor
{
    /// <summary>
    /// Handler for IModel.ModifiedStateChanged; receives the model whose IsModified state changed,
    /// so a single handler can serve several models.
    /// </summary>
    public delegate void ModifiedStateChangedEventHandler(IModel model, ModifiedStateChangedEventArgs e);

    /// <summary>
    /// The Interface for any Model, will allow the underlying systems to properly add the 
    /// inter-model GUID and will also make sure that undo/redo will work correctly.
    /// </summary>
    public interface IModel : INotifyPropertyChanging, INotifyPropertyChanged
    {
        /// <summary>
        /// Event gets fired when the modified state of the model changes
        /// </summary>
        event ModifiedStateChangedEventHandler ModifiedStateChanged;

        /// <summary>
        /// Indicates whether the model has been modified since the last save operation.
        /// </summary>
        bool IsModified { get; set; }

        /// <summary>
        /// Indicates whether the model is currently in batch mode
        /// </summary>
        bool IsBatching { get; }

        /// <summary>
        /// Sends off an PropertyChangedEvent to all listeners
        /// </summary>
        void SendPropertyChangedEvent(EditorPropertyChangedEventArgs e);
        
        /// <summary>
        /// Sends off an CompositeChangedEvent to all listeners
        /// </summary> 
        void SendCompositePropertyChangedEvent(EditorCompositeChangedEventArgs e);

        /// <summary>
        /// Sends off an CollectionChangedEvent to all listeners
        /// </summary>
        void SendCollectionChangedEvent(EditorCollectionChangedEventArgs e);

        /// <summary>
        /// Sends off an ModifiedStateChanged event to all listeners
        /// </summary>
        void SendModifiedStateChangedEvent(ModifiedStateChangedEventArgs e);
    }
}
