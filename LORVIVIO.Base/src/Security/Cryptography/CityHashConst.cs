/*
 * Groups fixed unsigned values as compile-time const fields, two of 32 bits and three of 64 bits;
 * internal access keeps them within this assembly.
 */
namespace LORVIVIO.Base.Security.Cryptography
{

    internal static class CityHashConst
    {
        internal const uint c1 = 3432918353u;
        internal const uint c2 = 461845907u;

        internal const ulong k0 = 14097894508562428199UL;
        internal const ulong k1 = 13011662864482103923UL;
        internal const ulong k2 = 11160318154034397263UL;
    }

} // LORVIVIO.Base.Security.Cryptography namespace
