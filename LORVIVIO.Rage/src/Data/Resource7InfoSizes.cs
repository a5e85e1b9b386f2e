using System;

namespace LORVIVIO.Rage.Data
{
    /// <summary>
    /// 
    /// </summary>
    internal struct Resource7InfoSizes
    {
        #region Constructor(s)
        /// <summary>
        /// 
        /// </summary>
        /// <param name="size"></param>
        public Resource7InfoSizes(UInt32 size)
            : this()
        {
            // The top four bits give the leaf shift; for example 0x30000000 gives 3.
            this.LeafShift = (byte)((size & 0xF0000000) >> 0x1C);

            // Bit 27 gives a count of 0 or 1.
            this.Head16Count = (ushort)((size & 0x08000000) >> 0x1B);
            // Bits 25..26 give a count from 0 to 3.
            this.Head8Count = (ushort)((size & 0x06000000) >> 0x19);
            // Bits 21..24 give a count from 0 to 15.
            this.Head4Count = (ushort)((size & 0x01E00000) >> 0x15);
            // Bits 15..20 shifted by 15 give a plain count from 0 to 63.
            this.Head2Count = (ushort)((size & 0x001F8000) >> 0x0F);
            // Bits 8..14 give a plain count from 0 to 127.
            this.BaseCount = (ushort)((size & 0x00007F00) >> 0x08);

            // Bits 4..7 each set one tail flag; a clear bit adds None, so the flags only
            // accumulate.
            this.Flags |= ((size & 0x00000080) == 0x00000080) ? Resource7InfoSizesFlags.HasTail16 : Resource7InfoSizesFlags.None;
            this.Flags |= ((size & 0x00000040) == 0x00000040) ? Resource7InfoSizesFlags.HasTail8 : Resource7InfoSizesFlags.None;
            this.Flags |= ((size & 0x00000020) == 0x00000020) ? Resource7InfoSizesFlags.HasTail4 : Resource7InfoSizesFlags.None;
            this.Flags |= ((size & 0x00000010) == 0x00000010) ? Resource7InfoSizesFlags.HasTail2 : Resource7InfoSizesFlags.None;

            // The low nibble holds the version, from 0 to 15.
            this.Version = (ushort)(size & 0x0000000F);
        }
        #endregion Constructor(s)

        #region Properties
        /// <summary>
        /// 
        /// </summary>
        public Byte LeafShift { get; private set; }

        /// <summary>
        /// 
        /// </summary>
        public UInt16 Head16Count { get; private set; }

        /// <summary>
        /// 
        /// </summary>
        public UInt16 Head8Count { get; private set; }

        /// <summary>
        /// 
        /// </summary>
        public UInt16 Head4Count { get; private set; }

        /// <summary>
        /// 
        /// </summary>
        public UInt16 Head2Count { get; private set; }

        /// <summary>
        /// 
        /// </summary>
        public UInt16 BaseCount { get; private set; }

        /// <summary>
        /// 
        /// </summary>
        public Resource7InfoSizesFlags Flags { get; private set; }

        /// <summary>
        /// 
        /// </summary>
        public UInt16 Version { get; private set; }
        #endregion Properties

        #region Methods
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public Int64 GetCount()
        {
            // Each tail flag counts as one block, so the result is the head and base counts plus 0
            // to 4.
            Int64 trailCount = 0;
            if (this.Flags.HasFlag(Resource7InfoSizesFlags.HasTail2))
                ++trailCount;
            if (this.Flags.HasFlag(Resource7InfoSizesFlags.HasTail4))
                ++trailCount;
            if (this.Flags.HasFlag(Resource7InfoSizesFlags.HasTail8))
                ++trailCount;
            if (this.Flags.HasFlag(Resource7InfoSizesFlags.HasTail16))
                ++trailCount;
            return (this.Head16Count + this.Head8Count + this.Head4Count + this.Head2Count +
                    this.BaseCount + trailCount);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="leafSize"></param>
        /// <returns></returns>
        public Int64 GetSize(uint leafSize)
        {
            // The shift is done in 32-bit unsigned arithmetic before widening; the largest leaf
            // shift (15) keeps a leaf of 0x2000 within 32 bits.
            long unit = leafSize << this.LeafShift;
            long extent = 0;

            // Each tail adds a halving fraction of the unit: with unit 0x2000 and all four tails
            // set, that is 0x1000+0x800+0x400+0x200 = 0x1E00.
            if (this.Flags.HasFlag(Resource7InfoSizesFlags.HasTail2))
                extent += (unit >> 1);

            if (this.Flags.HasFlag(Resource7InfoSizesFlags.HasTail4))
                extent += (unit >> 2);

            if (this.Flags.HasFlag(Resource7InfoSizesFlags.HasTail8))
                extent += (unit >> 3);

            if (this.Flags.HasFlag(Resource7InfoSizesFlags.HasTail16))
                extent += (unit >> 4);

            // Heads are weighted 16, 8, 4 and 2 leaves; for example Head16Count 1 and BaseCount 3
            // with leaf 0x2000 give (16+3)*0x2000 = 0x26000 before tails.
            return ((this.Head16Count << 4) + (this.Head8Count << 3) + (this.Head4Count << 2) + (this.Head2Count << 1) + 
                (this.BaseCount)) * leafSize + extent;
        }
        #endregion Methods
    } // Resource7InfoSizes
}
