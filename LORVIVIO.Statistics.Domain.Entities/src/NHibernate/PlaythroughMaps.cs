/*
 * Maps the playthrough user: gamer handle and leaderboard version are stored as plain columns
 * beside the base entity columns.
 */
using LORVIVIO.Statistics.Domain.Entities.Playthrough;

namespace LORVIVIO.Statistics.Domain.NHibernate
{
    public class PlaythroughUserMap : DomainEntityBaseMap<PlaythroughUser>
    {
        public PlaythroughUserMap()
        {
            this.Property(x => x.GamerHandle);
            this.Property(x => x.LeaderboardVersion);
        }
    }
} // LORVIVIO.Statistics.Domain.NHibernate namespace
