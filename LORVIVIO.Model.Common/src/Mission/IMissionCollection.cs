/*
 * Combines IAsset with ICollection<IMission>, so a mission collection is itself an asset holding
 * missions.
 */
namespace LORVIVIO.Model.Common.Mission
{
    #region IMissionCollection Interface
    public interface IMissionCollection : IAsset, System.Collections.Generic.ICollection<IMission>
    {
    } // IMissionCollection Interface
    #endregion // IMissionCollection Interface

} // LORVIVIO.Model.Common.Mission namespace
