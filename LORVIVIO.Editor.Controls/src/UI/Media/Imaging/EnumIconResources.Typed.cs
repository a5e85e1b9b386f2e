using System;
using System.Collections.Generic;
using System.Reflection;

namespace LORVIVIO.Editor.UI.Media.Imaging
{
    /// <summary>
    /// Builds a resource entry for every value of T at construction, so each member must carry an
    /// icon resources attribute.
    /// </summary>
    public class EnumIconResources<T> where T : Enum
    {
        #region Fields
        /// <summary>
        /// The dictionary containing all the resources.
        /// </summary>
        private readonly Dictionary<T, EnumIconResource> _resources;
        #endregion Fields

        #region Constructors
        public EnumIconResources()
        {
            Array enumValues = Enum.GetValues(typeof(T));
            _resources = new Dictionary<T, EnumIconResource>(enumValues.Length);
            foreach (T value in enumValues)
            {
                _resources[value] = new EnumIconResource(value);
            }
        }
        #endregion Constructors

        #region Methods
        public IconResource GetResource(T value, BaseTheme theme, int size)
        {
            // Throws if value is not a defined member of T, since only defined values are in the
            // table.
            return _resources[value].Group.GetResource(theme, size);
        }

        public bool IsThemeInversionAllowed(T value)
        {
            return _resources[value].AllowThemeInversion;
        }

        private static IconResourcesBaseAttribute GetBaseAttribute(T value)
        {
            // Reads the attribute from the enum field of that name; a combined or undefined value
            // has no such member.
            return GetBaseAttribute(typeof(T).GetMember(value.ToString())[0]);
        }

        private static IconResourcesBaseAttribute GetBaseAttribute(MemberInfo info)
        {
            return info.GetCustomAttribute<IconResourcesBaseAttribute>();
        }
        #endregion Methods

        #region Classes
        private class EnumIconResource
        {
            #region Constructors
            /// <summary>
            /// Initialises a new instance of the <see cref="EnumIconResource"/> class.
            /// </summary>
            public EnumIconResource(T value)
            {
                IconResourcesBaseAttribute attr = GetBaseAttribute(value);
                this.AllowThemeInversion = attr.AllowThemeInversion;
                this.Group = attr.CreateResourceGroup(typeof(T).Assembly);
            }
            #endregion Constructors

            #region Properties
            /// <summary>
            /// Gets a value indicating whether this icon should be allowed to
            /// invert its colours on theme changes.
            /// </summary>
            public bool AllowThemeInversion { get; }

            /// <summary>
            /// Gets the resource group for this rendered icon.
            /// </summary>
            public IconResourceGroup Group { get; }
            #endregion Properties
        }
        #endregion Classes
    } // LORVIVIO.Editor.UI.Media.Imaging.EnumIconResources {Class}
} // LORVIVIO.Editor.UI.Media.Imaging {Namespace}
