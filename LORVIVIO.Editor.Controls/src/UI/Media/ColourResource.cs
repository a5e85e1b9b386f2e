using System.Windows;

namespace LORVIVIO.Editor.UI.Media
{
    /// <summary>
    /// Represents a resource that while create a new solid colour brush that can be used when
    /// rendering.
    /// </summary>
    public abstract class ColourResource : DependencyObject
    {
        #region Methods

        /// <summary>
        /// Gets the colour and brush represented by this instance using the specified lookup
        /// collection to retrieve all resources that are required.
        /// </summary>
        /// <param name="lookup">
        /// The lookup collection containing all resources for the current theme.
        /// </param>
        /// <returns>
        /// The colour and brush to use when using this resource.
        /// </returns>
        internal abstract ColourAndBrush GetColourAndBrush(IColourResourceLookup lookup);
        #endregion
    }
} // LORVIVIO.Editor.UI.Media
