using NHibernate.Criterion;
using LORVIVIO.Statistics.Server.Repository;

namespace LORVIVIO.Statistics.Server.Services
{
    /// <summary>
    /// The mission deletion of the game asset service.
    /// </summary>
    public partial class GameAssetService
    {
        #region Command Methods
        /// <summary>
        /// Deletes the mission with the given identifier (the hash of its name), with its
        /// checkpoints; nothing is done when there is no such mission.
        /// </summary>
        private void DeleteMissionCommand(IRepositoryLocator locator, string identifier)
        {
            DetachedCriteria criteria = DetachedCriteria.For<LORVIVIO.Statistics.Domain.Entities.GameAssets.Mission>()
                .Add(Restrictions.Eq("Identifier", identifier));
            LORVIVIO.Statistics.Domain.Entities.GameAssets.Mission mission =
                locator.FindFirst<LORVIVIO.Statistics.Domain.Entities.GameAssets.Mission>(criteria);
            if (mission != null)
            {
                locator.Delete(mission);
            }
        }
        #endregion // Command Methods
    } // GameAssetService
} // LORVIVIO.Statistics.Server.Services namespace
