/*
 * Reverses the byte order of 16-, 32- and 64-bit integers, and records the host's byte order once,
 * in the static constructor, from BitConverter.IsLittleEndian. The swap methods never consult that
 * setting, so callers decide when to swap.
 */
using System;

namespace LORVIVIO.Base.Conversion
{
	public static class EndianConverter
	{
		public static Endianness CurrentEndianness { get; private set; }
		public static bool IsLittleEndian { get { return (Endianness.LittleEndian == CurrentEndianness); } }
		public static bool IsBigEndian { get { return (Endianness.BigEndian == CurrentEndianness); } }

		static EndianConverter()
		{
			CurrentEndianness = (BitConverter.IsLittleEndian ? Endianness.LittleEndian : Endianness.BigEndian);
		}

		public static short SwapInt16(short v)
		{
			return (short)((((v & 0xff) << 8) | ((v >> 8) & 0xff)));
		}

		public static ushort SwapUInt16(ushort v)
		{
			return (ushort)((((v & 0xff) << 8) | ((v >> 8) & 0xff)));
		}

		public static int SwapInt32(int v)
		{
			// Each half is byte-swapped and the two halves trade places, so 0x11223344 becomes
			// 0x44332211. Masking with 0xffff stops a sign-extended short from overwriting the
			// upper bits.
			return (int)(((SwapInt16((short)v) & 0xffff) << 0x10) | (SwapInt16((short)(v >> 0x10)) & 0xffff));
		}

		public static uint SwapUInt32(uint v)
		{
			return (uint)(((SwapUInt16((ushort)v) & 0xffff) << 16) | (SwapUInt16((ushort)(v >> 16)) & 0xffff));
		}
		
		public static long SwapInt64(long v)
		{
			return (long)((SwapInt32((int)v) & 0xffffffffL) << 32 | (SwapInt32((int)(v >> 32)) & 0xffffffffL));
		}

		public static ulong SwapUInt64(ulong v)
		{
			return (ulong)((SwapUInt32((uint)v) & 0xffffffffL) << 32 | (SwapUInt32((uint)(v >> 32)) & 0xffffffffL));
		}
	}
} // LORVIVIO.Base.Conversion
