/*
 * Carry the inputs a dynamic report's generation task needs: a task context holding a cancellation
 * token, the game view, and the default branches of the project and the core project read from the
 * configuration. The level and section variants add the target level and platforms, or a list of
 * map sections, on top of that base and pass the token and config straight through to it. Each
 * constructor without a token chains to its sibling with CancellationToken.None, so work started
 * through it cannot be cancelled by token. Properties are set only at construction.
 */
using System.Collections.Generic;
using System.Threading;
using LORVIVIO.Base.Tasks;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.SourceControl.Perforce;
using LORVIVIO.Configuration;
using ILevel = LORVIVIO.Model.Common.ILevel;
using LORVIVIO.Base.ConfigParser;

namespace LORVIVIO.Model.Report
{
    public class DynamicReportContext : TaskContext
    {
        #region Properties
        public ConfigGameView GameView
        {
            get;
            private set;
        }

        public IBranch Branch
        {
            get;
            private set;
        }

        public IBranch CoreBranch
        {
            get;
            private set;
        }
        #endregion // Properties

        #region Constructor(s)
        public DynamicReportContext(ConfigGameView gv, IConfig config)
            : this(CancellationToken.None, gv, config)
        {
        }

        public DynamicReportContext(CancellationToken token, ConfigGameView gv, IConfig config)
            : base(token)
        {
            this.GameView = gv;
            // config, its Project and its CoreProject must all be non-null here, because both
            // default branches are read at construction; later changes to the config are not seen
            // by this context.
            this.Branch = config.Project.DefaultBranch;
            this.CoreBranch = config.CoreProject.DefaultBranch;
        }
        #endregion // Constructor(s)
    } // DynamicReportContext

    public class DynamicLevelReportContext : DynamicReportContext
    {
        #region Properties
        /// <summary>
        /// The level this report is being generated for.
        /// </summary>
        public ILevel Level
        {
            get;
            private set;
        }

        /// <summary>
        /// The platforms that this report is being generated for.
        /// </summary>
        public IPlatformCollection Platforms
        {
            get;
            private set;
        }
        #endregion // Properties

        #region Constructor(s)
        public DynamicLevelReportContext(ConfigGameView gv, IConfig config, ILevel level, IPlatformCollection platforms)
            : this(CancellationToken.None, gv, config, level, platforms)
        {
        }

        /// <summary>
        /// level and platforms are stored as given with no null check, and consumers such as
        /// MapSizesReport dereference Level directly.
        /// </summary>
        public DynamicLevelReportContext(CancellationToken token, ConfigGameView gv, IConfig config, ILevel level, IPlatformCollection platforms)
            : base(token, gv, config)
        {
            this.Level = level;
            this.Platforms = platforms;
        }
        #endregion // Constructor(s)
    } // DynamicLevelReportContext

    public class DynamicSectionReportContext : DynamicReportContext
    {
        #region Properties
        /// <summary>
        /// The sections this report is being generated for.
        /// </summary>
        public IList<IMapSection> Sections
        {
            get;
            private set;
        }
        #endregion

        #region Constructor(s)
        public DynamicSectionReportContext(ConfigGameView gv, IConfig config, IList<IMapSection> sections)
            : this(CancellationToken.None, gv, config, sections)
        {
        }

        public DynamicSectionReportContext(CancellationToken token, ConfigGameView gv, IConfig config, IList<IMapSection> sections)
            : base(token, gv, config)
        {
            // The caller's list reference is stored as-is, so later changes made through that
            // reference are visible through Sections.
            this.Sections = sections;
        }
        #endregion // Constructor(s)
    } // DynamicSectionReportContext
} // LORVIVIO.Model.Report
