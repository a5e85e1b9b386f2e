using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using NHibernate.Transform;
using NHibernate.Criterion;
using LORVIVIO.Statistics.Common.ServiceContract;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Statistics.Server;
using LORVIVIO.Base.Logging;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Domain.Entities.Profile;
using System.ServiceModel;
using LORVIVIO.Statistics.Common.Dto.ProfileStats;

namespace LORVIVIO.Statistics.Server.Services
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class ProfileStatService : ServiceBase, IProfileStatService
    {
        #region Constructor(s)
        public ProfileStatService(IServer server)
            : base(server)
        {
        }
        #endregion // Constructor(s)

        #region Service Contract Methods
        /// <summary>
        /// Updates the server with the new stat definition list
        /// </summary>
        public void UpdateDefinitions(IList<ProfileStatDefinitionDto> definitions)
        {
            ExecuteCommand(locator => UpdateDefinitionsCommand(locator, definitions), false);
        }

        /// <summary>
        /// Updates the server with the new stat definition list.
        /// </summary>
        private void UpdateDefinitionsCommand(Repository.IRepositoryLocator locator, IList<ProfileStatDefinitionDto> definitionSubs)
        {
            // Loads every definition, active or not, so that a stat sent again after being
            // deactivated is reused and made active.
            ICriteria criteria = locator.CreateCriteria<ProfileStatDefinition>();
            IList<ProfileStatDefinition> existingStats = criteria.List<ProfileStatDefinition>();

            // ToDictionary throws if two stored definitions share a TellavoId, so TellavoId must stay
            // unique in storage.
            IDictionary<int, ProfileStatDefinition> dictExistingStats =
                existingStats.ToDictionary(item => item.TellavoId);
            ISet<ProfileStatDefinition> processedStats = new HashSet<ProfileStatDefinition>();

            // Each incoming dto updates the stored stat with the same TellavoId or creates one, and
            // always comes out active; duplicate TellavoIds in the input just overwrite the same stat.
            foreach (ProfileStatDefinitionDto def in definitionSubs)
            {
                ProfileStatDefinition stat = null;
                if (!dictExistingStats.TryGetValue(def.TellavoId, out stat))
                {
                    stat = new ProfileStatDefinition();
                    dictExistingStats.Add(def.TellavoId, stat);
                }

                stat.TellavoId = def.TellavoId;
                stat.Name = def.Name;
                stat.Type = def.Type;
                stat.DefaultValue = def.DefaultValue;
                stat.Comment = def.Comment;
                stat.Active = true;

                locator.Save<ProfileStatDefinition>(stat);
                // Records which stored stats were sent so the rest can be found below.
                processedStats.Add(stat);
            }

            // Go through all of the processed stats and mark the rest as inactive
            // as we do not want to delete the stats in case we revert.
            foreach (ProfileStatDefinition removedDef in existingStats.Except(processedStats))
            {
                removedDef.Active = false;
                locator.Save<ProfileStatDefinition>(removedDef);
            }
        }

        /// <summary>
        /// Returns the current stat definitions.
        /// </summary>
        public IList<ProfileStatDefinitionDto> GetActiveDefinitions()
        {
            return this.ExecuteCommand<IList<ProfileStatDefinitionDto>>(
                locator => this.GetActiveDefinitionsCommand(locator), false);
        }

        /// <summary>
        /// Returns the current stat definitions.
        /// </summary>
        private IList<ProfileStatDefinitionDto> GetActiveDefinitionsCommand(Repository.IRepositoryLocator locator)
        {
            ICriteria criteria = locator.CreateCriteria<ProfileStatDefinition>();
            // Inactive stats stay in storage but are never returned to callers.
            criteria.Add(Restrictions.Eq("Active", true));
            criteria.SetProjection(
                Projections.ProjectionList()
                .Add(Projections.Property("TellavoId"), "TellavoId")
                .Add(Projections.Property("Name"), "Name")
                .Add(Projections.Property("Type"), "Type")
                .Add(Projections.Property("DefaultValue"), "DefaultValue")
                .Add(Projections.Property("Comment"), "Comment"));
            // Each projection alias must match a property name on the dto, or that property is
            // left unset.
            criteria.SetResultTransformer(Transformers.AliasToBean(typeof(ProfileStatDefinitionDto)));
            return criteria.List<ProfileStatDefinitionDto>();
        }
        #endregion // Service Contract Methods
    }

} // LORVIVIO.Statistics.Server.Services
