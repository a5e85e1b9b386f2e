using System;

namespace LORVIVIO.Editor.Controls.Themes
{
    /// <summary>
    /// Names the theme dictionary of an <see cref="ApplicationTheme"/> field, as a path relative
    /// to the root of this assembly's resources.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public sealed class ThemeRelativePathAttribute : Attribute
    {
        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="ThemeRelativePathAttribute"/> class.
        /// </summary>
        /// <param name="relativePath">
        /// The path of the theme dictionary relative to the assembly's resource root.
        /// </param>
        public ThemeRelativePathAttribute(string relativePath)
        {
            this.RelativePath = relativePath;
        }
        #endregion // Constructors

        #region Properties
        /// <summary>
        /// Gets the path of the theme dictionary relative to the assembly's resource root.
        /// </summary>
        public string RelativePath { get; }
        #endregion // Properties
    } // LORVIVIO.Editor.Controls.Themes.ThemeRelativePathAttribute {Class}
} // LORVIVIO.Editor.Controls.Themes {Namespace}
