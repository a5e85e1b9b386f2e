namespace LORVIVIO.Statistics.Domain.Entities
{
    /// <summary>
    /// An entity that records when it was last modified.
    /// </summary>
    public interface IHasModifiedInformation
    {
        #region Properties
        System.DateTime ModifiedOn { get; set; }
        #endregion // Properties
    } // IHasModifiedInformation
} // LORVIVIO.Statistics.Domain.Entities namespace
