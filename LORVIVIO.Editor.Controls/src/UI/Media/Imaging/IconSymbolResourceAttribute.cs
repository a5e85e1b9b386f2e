using System;
using System.Reflection;
using System.Windows.Media;

namespace LORVIVIO.Editor.UI.Media.Imaging
{
    /// <summary>
    /// Only one symbol per field is allowed, and it is not inherited.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public class IconSymbolResourceAttribute : IconResourcesBaseAttribute
    {
        /// <summary>
        ///   Initialises a new instance of the <see cref="IconSymbolResourceAttribute" /> class.
        /// </summary>
        /// <param name="viewboxSize">
        ///   The size of the viewbox.
        /// </param>
        /// <param name="aliased">
        ///   A value indicating whether the resource is aliased.
        /// </param>
        /// <param name="data">
        ///   A string that defines the geometry associated with this resource.
        /// </param>
        public IconSymbolResourceAttribute(double viewboxSize, bool aliased, string data)
        {
            Aliased = aliased;
            // The geometry is parsed as soon as the attribute is built, so malformed path data
            // throws when the attribute is read through reflection.
            Geometry = Geometry.Parse(data);
            ViewboxSize = viewboxSize;
        }

        /// <summary>
        ///   Gets a value indicating whether the resource is aliased.
        /// </summary>
        public bool Aliased { get; }

        /// <summary>
        /// A symbol is never inverted for a theme.
        /// </summary>
        public override bool AllowThemeInversion => false;

        /// <summary>
        ///   Gets the geometry that defines this resource.
        /// </summary>
        public Geometry Geometry { get; }

        /// <summary>
        ///   Gets the size of the viewbox.
        /// </summary>
        public double ViewboxSize { get; }

        /// <summary>
        ///   Creates a resource group containing the symbol resource defined by this attribute.
        /// </summary>
        /// <param name="assembly">
        ///   The assembly the attribute is declared in.
        /// </param>
        /// <returns>
        ///   The resource group containing the symbol resource defined by this attribute.
        /// </returns>
        public override IconResourceGroup CreateResourceGroup(Assembly assembly)
        {
            // Each call builds a new group holding one symbol resource.
            return new IconResourceGroup(new IconResource[] { new SymbolIconResource(ViewboxSize, Aliased, Geometry) });
        }
    }
}
