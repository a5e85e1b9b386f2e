namespace LORVIVIO.Editor.UI.Media
{
    /// <summary>
    /// When implemented, represents an object that contains a set of colour for the current
    /// theme colours. Each colour can be accessed via their <see cref="ThemeResourceId"/> values.
    /// </summary>
    public interface IColourResourceLookup
    {
        #region Indexers
        /// <summary>
        /// Gets the colour and brush lookup for the specified resource identifier.
        /// </summary>
        ColourAndBrush this[ThemeResourceId id] { get; }
        #endregion Indexers
    } // LORVIVIO.Editor.UI.Media.IColourResourceLookup {Interface}
} // LORVIVIO.Editor.UI.Media
