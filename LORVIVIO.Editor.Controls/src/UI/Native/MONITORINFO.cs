using System;
using System.Runtime.InteropServices;

namespace LORVIVIO.Editor.UI.Native
{
    /// <summary>
    /// Contains information about a display monitor.
    /// </summary>
    /// <remarks>
    /// The <see cref="W:GetMonitorInfo"/> function stores information into a <see cref="MONITORINFO"/>
    /// structure or a MONITORINFOEX structure.
    /// The <see cref="MONITORINFO"/> structure is a subset of the MONITORINFOEX
    /// structure.
    /// The MONITORINFOEX structure contains additional information about a display
    /// monitor.
    /// </remarks>
    [StructLayout(LayoutKind.Sequential)]
    internal struct MONITORINFO
    {
        /// <summary>
        /// The size, in bytes, of the structure.
        /// </summary>
        public uint Size { get; set; }

        /// <summary>
        /// A RECT structure that specifies the display monitor rectangle, expressed in virtual-screen
        /// coordinates.
        /// </summary>
        /// <remarks>
        /// Note that if the monitor is not the primary display monitor, some of the rectangle's
        /// coordinates may be negative values.
        /// </remarks>
        public RECT Monitor { get; set; }

        /// <summary>
        /// A RECT structure that specifies the working area rectangle of the display monitor, expressed
        /// in virtual-screen coordinates.
        /// </summary>
        /// <remarks>
        /// Note that if the monitor is not the primary display monitor, some of the rectangle's
        /// coordinates may be negative values.
        /// </remarks>
        public RECT Work { get; set; }

        /// <summary>
        /// A set of flags that represent attributes of the display monitor.
        /// </summary>
        public uint Flags { get; set; }

        #region Operator Overloads
        /// <summary>
        /// Indicates whether the values of two <see cref="MONITORINFO"/> objects are not equal.
        /// </summary>
        /// <param name="info1">
        /// The first info object to compare.
        /// </param>
        /// <param name="info2">
        /// The second info object to compare.
        /// </param>
        /// <returns>
        /// true if info1 and info2 are not equal; otherwise, false.
        /// </returns>
        public static bool operator !=(MONITORINFO info1, MONITORINFO info2)
        {
            // This defers to Equals(MONITORINFO), so both operators compare all four fields.
            return !info1.Equals(info2);
        }

        /// <summary>
        /// Indicates whether the values of two <see cref="MONITORINFO"/> objects are equal.
        /// </summary>
        /// <param name="info1">
        /// The first info object to compare.
        /// </param>
        /// <param name="info2">
        /// The second info object to compare.
        /// </param>
        /// <returns>
        /// true if info1 and info2 are equal; otherwise, false.
        /// </returns>
        public static bool operator ==(MONITORINFO info1, MONITORINFO info2)
        {
            return info1.Equals(info2);
        }
        #endregion Operator Overloads

        #region Methods
        /// <summary>
        /// Indicates whether this instance and a specified object are equal.
        /// </summary>
        /// <param name="obj">
        /// The other object to compare.
        /// </param>
        /// <returns>
        /// true if this instance and obj are equal; otherwise, false.
        /// </returns>
        public override bool Equals(Object obj)
        {
            // Null, or a boxed value of another type, compares unequal.
            if (obj is MONITORINFO)
            {
                // The cast selects the typed overload. Passing obj uncast would call this method
                // again.
                return this.Equals((MONITORINFO)obj);
            }

            return false;
        }

        /// <summary>
        /// Returns a value indicating whether this instance is equal to a specified
        /// <see cref="MONITORINFO"/> object.
        /// </summary>
        /// <param name="other">
        /// The other object to compare.
        /// </param>
        /// <returns>
        /// true if this instance has the same value as the other; otherwise, false.
        /// </returns>
        public bool Equals(MONITORINFO other)
        {
            // Size is compared too, so an instance whose Size was never set differs from one
            // filled by GetMonitorInfo, even when both rectangles match.
            if (this.Size != other.Size)
            {
                return false;
            }

            if (this.Flags != other.Flags)
            {
                return false;
            }

            if (this.Monitor != other.Monitor)
            {
                return false;
            }

            return this.Work == other.Work;
        }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>
        /// A 32-bit signed integer that is the hash code for this instance.
        /// </returns>
        public override int GetHashCode()
        {
            // This uses the field-based ValueType hash. Equal instances hold the same field
            // values, so the hash stays consistent with Equals.
            return base.GetHashCode();
        }
        #endregion Methods
    }
} // LORVIVIO.Editor.UI.Native
