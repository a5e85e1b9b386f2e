namespace LORVIVIO.Base.Editor.Collections
{
    /// <summary>
    /// Defines the members that need to be present in an ObservableEditorCollection
    /// </summary>
    internal interface IModelCollection
    {
        /// <summary>
        /// Indicates whether or not the observablecollection is in ignoreevents mode.
        /// </summary>
        bool InSilentMode { get; set; }
    }
}
