/*
 * Maps the definitions of profile stats.
 */
using LORVIVIO.Statistics.Domain.Entities.Profile;

namespace LORVIVIO.Statistics.Domain.NHibernate
{
    #region Profile stat mappings
    public class ProfileStatDefinitionMap : DomainEntityBaseMap<ProfileStatDefinition>
    {
        public ProfileStatDefinitionMap()
        {
            // A unique constraint, so saving a second definition with the same TellavoId fails.
            this.Property(x => x.TellavoId, m => m.Unique(true));
            this.Property(x => x.Name);
            this.Property(x => x.Type);
            this.Property(x => x.DefaultValue);
            // The comment column is sized for up to 4000 characters.
            this.Property(x => x.Comment, m => m.Length(4000));
            this.Property(x => x.Active);
        }
    }
    #endregion // Profile stat mappings
} // LORVIVIO.Statistics.Domain.NHibernate namespace
