namespace LORVIVIO.Statistics.Common
{
    /// <summary>
    /// What a player spent cash on.
    /// </summary>
    public enum SpendCategory
    {
        CashGift,
        Charge,
        Corona,
        Debug,
        Entertainment,
        Food,
        MatchBetting,
        MatchEntranceFee,
        Penalty,
        PhoneContact,
        Property,
        Shopping,
        Vehicle
    } // SpendCategory
} // LORVIVIO.Statistics.Common namespace
