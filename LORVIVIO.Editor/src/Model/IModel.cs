namespace LORVIVIO.Editor.Model
{
    /// <summary>
    /// When implemented represents a model object that sits in a hierarchy of models.
    /// </summary>
    public interface IModel
    {
        #region Properties
        /// <summary>
        /// Gets the model that owns this one, or null for a root model.
        /// </summary>
        IModel Parent { get; }
        #endregion

        #region Methods
        /// <summary>
        /// Moves this model under the specified parent.
        /// </summary>
        /// <param name="parent">
        /// The new parent model.
        /// </param>
        void ChangeParent(IModel parent);
        #endregion
    } // LORVIVIO.Editor.Model.IModel {Interface}
} // LORVIVIO.Editor.Model {Namespace}
