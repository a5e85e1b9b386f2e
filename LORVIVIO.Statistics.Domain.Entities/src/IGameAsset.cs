namespace LORVIVIO.Statistics.Domain.Entities
{
    /// <summary>
    /// A game asset entity: named, identified and with its modification time.
    /// </summary>
    public interface IGameAsset : IHasModifiedInformation
    {
        #region Properties
        string Name { get; set; }
        string Identifier { get; set; }
        #endregion // Properties
    } // IGameAsset
} // LORVIVIO.Statistics.Domain.Entities namespace
