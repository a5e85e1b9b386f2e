/*
 * Checks, when the attribute is constructed, that the given type is an enumeration without
 * FlagsAttribute, and stores it in EnumSource.
 */
#region Imports
using System;
using System.Linq;
using System.Reflection;
#endregion // Imports

namespace LORVIVIO.Base.Metadata.Attributes
{
    /// <summary>
    /// Enum type of this property
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class EnumSourceAttribute : Attribute
    {
        public EnumSourceAttribute(Type enumSource)
        {
            if (!enumSource.IsEnum)
            {
                throw new ArgumentException(
                    String.Format("{0} is not an enumeration!", enumSource));
            }

            // This check runs only for types that passed the enum check above; any FlagsAttribute
            // on the enum rejects it.
            if (enumSource.GetCustomAttributes<FlagsAttribute>().Any())
            {
                throw new ArgumentException("Flag Enum type is not supported!");
            }

            // Set only after both checks pass.
            EnumSource = enumSource;
        }

        /// <summary>
        /// Property enum type
        /// </summary>
        public Type EnumSource { get; private set; }
    }
}
