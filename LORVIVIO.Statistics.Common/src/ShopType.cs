namespace LORVIVIO.Statistics.Common
{
    /// <summary>
    /// Type of an in-game shop.
    /// </summary>
    public enum ShopType
    {
        Unknown
    } // ShopType
} // LORVIVIO.Statistics.Common namespace
