/*
 * Holds a non-negative pixel width and height as two 16-bit values, with value equality, an area,
 * and a hash that packs both sides into one Int32. A private neutral instance with both sides set
 * to Int16.MinValue marks "no size". The public constructors reject negatives, so only that
 * instance reports IsNeutralSize, while default(DeviceSize) is an ordinary 0 by 0 size.
 */
using System;

namespace LORVIVIO.Editor.Imaging
{
    public struct DeviceSize : IEquatable<DeviceSize>
    {
        #region Fields
        private readonly short _width;
        private readonly short _height;

        private static readonly DeviceSize NeutralSizeField = new DeviceSize(Int16.MinValue);
        #endregion

        public DeviceSize(Int16 width, Int16 height)
        {
            if (width < 0)
            {
                throw new ArgumentOutOfRangeException("width");
            }

            if (height < 0)
            {
                throw new ArgumentOutOfRangeException("height");
            }

            _width = width;
            _height = height;
        }

        /// <summary>
        /// Initializes a new instance of the DeviceSize structure.
        /// </summary>
        /// <param name="width"> The width of the DeviceSize. </param>
        /// <param name="height"> The height of the DeviceSize. </param>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// Occurs when either width or height are smaller than 0 or larger than Int16.MaxValue.
        /// </exception>
        public DeviceSize(Int32 width, Int32 height)
        {
            // UInt16.MaxValue / 2 is 32767 by integer division, the same as Int16.MaxValue, so the
            // casts below cannot wrap; a width of 40000 throws here.
            if (width < 0 || width > UInt16.MaxValue / 2)
            {
                throw new ArgumentOutOfRangeException("width");
            }

            if (height < 0 || height > UInt16.MaxValue / 2)
            {
                throw new ArgumentOutOfRangeException("height");
            }

            _width = (Int16)width;
            _height = (Int16)height;
        }

        private DeviceSize(Int16 neutral)
        {
            this._width = neutral;
            this._height = neutral;
        }

        public static DeviceSize NeutralSize
        {
            get { return NeutralSizeField; }
        }

        public Int32 Area
        {
            // Sides are at most 32767, so the product is at most 1,073,676,289 and fits in Int32;
            // the neutral size reports 0 instead of multiplying its negative sides.
            get { return this.IsNeutralSize ? 0 : this._width * this._height; }
        }

        public Int16 Height
        {
            get { return this._height; }
        }

        public Boolean IsNeutralSize
        {
            get { return this._width < 0; }
        }

        public Int16 Width
        {
            get { return this._width; }
        }

        public static Boolean operator ==(DeviceSize size1, DeviceSize size2)
        {
            return size1.Equals(size2);
        }

        public static Boolean operator !=(DeviceSize size1, DeviceSize size2)
        {
            return !size1.Equals(size2);
        }

        public override Boolean Equals(Object obj)
        {
            if (!(obj is DeviceSize))
            {
                return false;
            }

            return this.Equals((DeviceSize)obj);
        }

        public Boolean Equals(DeviceSize other)
        {
            return this._width == other._width && this._height == other._height;
        }

        public override Int32 GetHashCode()
        {
            // Width fills the upper 16 bits and height, read as unsigned, the lower 16, so a 3 by
            // 4 size hashes to 0x00030004; the UInt16 cast stops the neutral size's negative
            // height from sign-extending over the width bits.
            return (Int32)this._width << 16 | (UInt16)this._height;
        }
    } // LORVIVIO.Editor.Imaging.DeviceSize {Struct}
} // LORVIVIO.Editor.Imaging {Namespace}
