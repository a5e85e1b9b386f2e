using System.Runtime.InteropServices;

namespace LORVIVIO.Editor.UI.Native
{
    /// <summary>
    /// Controls blending by specifying the blending functions for source and destination bitmaps.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct BLENDFUNCTION
    {
        /// <summary>
        /// The source blend operation. You must use the AC_SRC_OVER value.
        /// </summary>
        public byte BlendOp;

        /// <summary>
        /// You must set this member to zero.
        /// </summary>
        public byte BlendFlags;

        /// <summary>
        /// This member controls the blending by constant alpha, or by the AlphaFormat value.
        /// This member is used with <see cref="NativeMethods.UpdateLayeredWindow"/> function.
        /// </summary>
        public byte SourceConstantAlpha;

        /// <summary>
        /// This member controls the way the source and destination bitmaps are interpreted.
        /// This member is not used with <see cref="NativeMethods.UpdateLayeredWindow"/> function.
        /// If the source bitmap is not 32BPP ARGB (which contains per-pixel alpha information),
        /// you must set the <see cref="AlphaFormat"/> to zero and use the
        /// <see cref="SourceConstantAlpha"/> member to control the blending level.
        /// </summary>
        public byte AlphaFormat;

        /// <summary>
        /// Returns a new instance of the <see cref="BLENDFUNCTION"/> structure.
        /// </summary>
        /// <param name="alpha">
        /// The constant alpha value of the source bitmap.
        /// </param>
        /// <param name="format">
        /// A flag indicating how to interpret the alpha of the source bitmap, if present.
        /// </param>
        public BLENDFUNCTION(byte alpha, byte format)
        {
            // Zero is AC_SRC_OVER, the only permitted blend operation, and BlendFlags must be
            // zero.
            BlendOp = 0;
            BlendFlags = 0;
            // 255 uses the source pixels' own alpha unchanged; lower values scale it down, so 128
            // gives roughly half opacity.
            SourceConstantAlpha = alpha;
            // Pass the per-pixel alpha flag only for 32-bit ARGB sources; otherwise zero, so only
            // SourceConstantAlpha sets the blend level.
            AlphaFormat = format;
        }
    }
}
