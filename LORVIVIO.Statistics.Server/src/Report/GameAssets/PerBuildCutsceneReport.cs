/*
 * Returns the cutscene statistics collection for one build. Generate resolves the build from the
 * inherited BuildIdentifier parameter and hands it to the cutscene stat repository, which builds
 * the collection.
 */
using System.ComponentModel.Composition;
using LORVIVIO.Base.Logging;
using LORVIVIO.Model.Common.Animation;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Report;
using LORVIVIO.Statistics.Server.Extensions;
using LORVIVIO.Statistics.Server.Repository;

namespace LORVIVIO.Statistics.Server.Report.GameAssets
{
    [Export(typeof(IStatsReport))]
    internal class PerBuildCutsceneReport : PerBuildReportBase<ICutsceneCollection>
    {
        #region Private Fields
        private const string c_name = "PerBuildCutscenes";
        #endregion
        #region Constructor(s)
        public PerBuildCutsceneReport()
            : base(c_name)
        {
        }
        #endregion
        #region StatsReportBase Method Overrides
        protected override ICutsceneCollection Generate(IRepositoryLocator locator, ILog log, IServer server)
        {
            // The cast requires the repository registered for CutsceneStat to implement
            // ICutsceneStatRepository.
            ICutsceneStatRepository repository = (ICutsceneStatRepository)locator.GetRepository<Domain.Entities.GameAssetStats.Animation.CutsceneStat>();
            // BuildIdentifier is optional on the base class, so a missing value goes straight into
            // this lookup.
            Domain.Entities.GameAssets.Build build = locator.GetAssetByIdentifier<Domain.Entities.GameAssets.Build>(this.BuildIdentifier, true);
            return repository.CreateCollectionForBuild(build);
        }
        #endregion
        
    } // PerBuildCutsceneReport
} // LORVIVIO.Statistics.Server.Report.GameAssets
