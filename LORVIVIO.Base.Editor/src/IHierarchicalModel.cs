namespace LORVIVIO.Base.Editor
{
    /// <summary>
    /// IHierarchicalModel for all models that are containable within a tree structure
    /// </summary>
    public interface IHierarchicalModel : IModel
    {
        /// <summary>
        /// Check if the Model is a part of a tree structure
        /// </summary>
        IModel ParentModel { get; set; }
    }
}
