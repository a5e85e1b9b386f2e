#region Imports
using System.Xml.Serialization;
#endregion // Imports

namespace LORVIVIO.Base.Media
{
    /// <summary>
    /// Encapsulates a set of default colours, such as transparent.
    /// </summary>
    public static class Colors
    {
        /// <summary>
        /// Gets the state of a colour that has no color or opacity (== fully transparent).
        /// </summary> 
        public static readonly LORVIVIO.Base.Media.Color Transparent = new Color(1f, 1f, 1f, 0f);

        /// <summary>
        /// Raw Color White.
        /// </summary> 
        public static readonly LORVIVIO.Base.Media.Color White = new Color(1f, 1f, 1f, 1f);

        /// <summary>
        /// Raw Color Black.
        /// </summary> 
        public static readonly LORVIVIO.Base.Media.Color Black = new Color(0f, 0f, 0f, 1f);
    }

} // LORVIVIO.Base.Media namespace
