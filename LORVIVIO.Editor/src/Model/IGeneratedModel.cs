using System;
using System.ComponentModel;

namespace LORVIVIO.Editor.Model
{
    /// <summary>
    /// Represents a set of operations used to pass data in and out of a
    /// model that is generated from an xsd schema file.
    /// </summary>
    public interface IGeneratedModel : IModel, INotifyPropertyChanged, ICloneable, IEquatable<IModel>, IUndoEngineProvider
    {
        /// <summary>
        /// Reset is declared without documentation here; implementations define what state it
        /// restores.
        /// </summary>
        void Reset();

        /// <summary>
        /// A deep clone creates a copy of a model and any models and collections owned
        /// by the target model. This does not create copies of models that are linked
        /// with a LinkAttribute.
        /// </summary>
        object DeepClone();

        /// <summary>
        /// The target model is overwritten with the data from the source model.
        /// </summary>
        void DeepCopyFrom(IGeneratedModel source);

        /// <summary>
        /// Returns a metadata name for the model type. Its format is fixed by the implementation.
        /// </summary>
        string GetTypeMetadataName();

        /// <summary>
        /// Set the undo engine for instances and collections.
        /// </summary>
        void SetUndoEngine(UndoEngine undoEngine);
    } // LORVIVIO.Editor.Model.IGeneratedModel {Interface}
} // LORVIVIO.Editor.Model {Namespace}
