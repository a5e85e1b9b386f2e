namespace LORVIVIO.Statistics.Common
{
    /// <summary>
    /// Kinds of item a player unlocks on reaching a rank (the type attribute of the unlocks file).
    /// </summary>
    public enum UnlockType
    {
        Weapon,
        Vehicle,
        Clothing
    } // UnlockType
} // LORVIVIO.Statistics.Common namespace
