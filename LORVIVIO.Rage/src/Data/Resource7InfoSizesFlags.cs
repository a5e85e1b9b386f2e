using System;

namespace LORVIVIO.Rage.Data
{
    /// <summary>
    /// Tail blocks present in an RSC7 size word, each a halving fraction of the leaf unit.
    /// </summary>
    [Flags]
    internal enum Resource7InfoSizesFlags
    {
        None = 0,
        HasTail2 = 1,
        HasTail4 = 2,
        HasTail8 = 4,
        HasTail16 = 8
    }
}
