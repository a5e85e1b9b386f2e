/*
 * Field-only attribute that tags a field with one Endianness value, LittleEndian or BigEndian,
 * given at construction.
 */
using LORVIVIO.Platform;
using System;

namespace LORVIVIO.Platform.Attributes
{
    [AttributeUsage(AttributeTargets.Field)]
    public class PlatformEndiannessAttribute : Attribute
    {
        public PlatformEndiannessAttribute(Endianness endianness)
        {
            this.Endianness = endianness;
        }

        /// <summary>
        /// The private setter keeps the value fixed after construction.
        /// </summary>
        public Endianness Endianness
        {
            get;
            private set;
        }
    } // LORVIVIO.Platform.Attributes.PlatformEndiannessAttribute {Class}
} // Namespace
