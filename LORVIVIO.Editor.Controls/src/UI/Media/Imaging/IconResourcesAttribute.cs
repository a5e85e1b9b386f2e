/*
 * Marks a field with a location, a directory or an assembly, from which a group of icon resources
 * is loaded, together with whether those icons allow theme inversion. Each field may carry only
 * one instance, and the attribute is not inherited. CreateResourceGroup passes the stored location
 * and the caller's assembly to ResourceFolder.CreateResourceGroup, which does the loading.
 */
using System;
using System.Reflection;

namespace LORVIVIO.Editor.UI.Media.Imaging
{
    /// <summary>
    /// Represents the attribute used to indicate that a users provided a location where the
    /// application should look to find a number of icon resources rather than defining it formally
    /// in resource dictionaries.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
    public class IconResourcesAttribute : IconResourcesBaseAttribute
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="IconResourcesAttribute"/> class.
        /// </summary>
        /// <param name="location">
        /// The location of the icon resources. This can be a directory or an entire assembly.
        /// </param>
        public IconResourcesAttribute(string location)
        {
            // With the one-argument constructor theme inversion defaults to on; use the
            // two-argument constructor with false to turn it off.
            this.AllowThemeInversion = true;
            // Location is stored as given; it is not checked for null or for existence here.
            this.Location = location;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IconResourcesAttribute"/> class.
        /// </summary>
        /// <param name="location">
        /// The location of the icon resources. This can be a directory or an entire assembly.
        /// </param>
        /// <param name="allowThemeInversion">
        /// A value indicating whether theme inversion is supported by default.
        /// </param>
        public IconResourcesAttribute(string location, bool allowThemeInversion)
        {
            this.AllowThemeInversion = allowThemeInversion;
            this.Location = location;
        }
        #endregion // Constructors

        #region Properties
        /// <summary>
        /// Gets a value indicating whether theme inversion is supported by default.
        /// </summary>
        public override bool AllowThemeInversion { get; }

        /// <summary>
        /// Gets a value indicating where the resources are stored. This can be a directory
        /// on the disc or an assembly file.
        /// </summary>
        public string Location { get; }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Creates a new resource group with the resources defined by the use of this attribute.
        /// </summary>
        /// <param name="assembly">
        /// The assembly that the resources are relative to.
        /// </param>
        /// <returns>
        /// A new <see cref="IconResourceGroup"/> with the resources loaded.
        /// </returns>
        public override IconResourceGroup CreateResourceGroup(Assembly assembly)
        {
            // The location is handed over unchanged together with the assembly. This attribute
            // does no loading or caching of its own, so each call asks ResourceFolder again and
            // returns a new group.
            return ResourceFolder.CreateResourceGroup(this.Location, assembly);
        }
        #endregion // Methods
    } // LORVIVIO.Editor.UI.Media.Imaging.IconResourcesAttribute {Class}
} // LORVIVIO.Editor.UI.Media.Imaging {Namespace}
