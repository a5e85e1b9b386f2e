using System;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using LORVIVIO.Base.Attributes;
using LORVIVIO.Base.Extensions;

namespace LORVIVIO.Editor.Extensions
{
    /// <summary>
    /// Provides extension methods for the <see cref="Enum"/> class.
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>
        /// Gets the Icon for the specified enum based on the <see cref="DisplayIconAttribute"/> that this enum is decorated with.
        /// </summary>
        /// <param name="value">
        /// The enum to gets the Icon for.
        /// </param>
        /// <returns>
        /// The Icon that represents this enum.
        /// </returns>
        public static BitmapSource GetDisplayIcon(this Enum value)
        {
            // GetDisplayIcon throws when the attribute is missing; use TryGetDisplayIcon when an
            // enum value may lack one.
            DisplayIconAttribute attr = value.GetAttributeOfType<DisplayIconAttribute>();
            if (attr == null)
            {
                throw new AttributeNotFoundException($"{value.GetType().Name}.{value.ToString()} is missing the DisplayIconAttribute.");
            }

            return attr.GetIcon();
        }

        /// <summary>
        /// Tries to gets the Icon for the specified enum based on the <see cref="DisplayIconAttribute"/> that this enum is decorated with.
        /// </summary>
        /// <param name="value">
        /// The enum to gets the Icon for.
        /// </param>
        /// <param name="iconSource">
        /// The icon that represents this enum.
        /// </param>
        /// <returns>
        /// True if the Icon was successfully gotten; false otherwise.
        /// </returns>
        public static bool TryGetDisplayIcon(this Enum value, out BitmapSource iconSource)
        {
            // Only a missing attribute gives false here; an attribute with an empty source still
            // throws from GetIcon.
            DisplayIconAttribute attr = value.GetAttributeOfType<DisplayIconAttribute>();
            if (attr == null)
            {
                iconSource = null;
                return false;
            }

            iconSource = attr.GetIcon();
            return true;
        }
    }
}
