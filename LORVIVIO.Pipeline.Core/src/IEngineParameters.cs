using System;
using System.Collections.Generic;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Configuration;
using LORVIVIO.Pipeline.Core.Build;

namespace LORVIVIO.Pipeline.Core
{

    /// <summary>
    /// What a processor is told about the build it takes part in.
    /// </summary>
    public interface IEngineParameters
    {
        /// <summary>
        /// Build log.
        /// </summary>
        IUniversalLog Log { get; }

        /// <summary>
        /// Branch being built.
        /// </summary>
        IBranch Branch { get; }

        /// <summary>
        /// Core project branch: for a DLC branch the core project's branch of the same
        /// name (else its default branch); otherwise the branch itself.
        /// </summary>
        IBranch CoreBranch { get; }

        /// <summary>
        /// Engine flags.
        /// </summary>
        EngineFlags Flags { get; }

        /// <summary>
        /// Types of content being built.
        /// </summary>
        BuildType Types { get; }

        /// <summary>
        /// Engine callbacks.
        /// </summary>
        IEngineDelegate EngineDelegate { get; }

        /// <summary>
        /// Target platforms.
        /// </summary>
        IEnumerable<LORVIVIO.Platform.Platform> Platforms { get; }
    } // IEngineParameters interface

    /// <summary>
    /// Engine parameters for one build.
    /// </summary>
    public class EngineParameters : IEngineParameters
    {
        #region Properties
        public IUniversalLog Log { get; private set; }
        public IBranch Branch { get; private set; }
        public IBranch CoreBranch { get; private set; }
        public EngineFlags Flags { get; private set; }
        public BuildType Types { get; private set; }
        public IEngineDelegate EngineDelegate { get; private set; }
        public IEnumerable<LORVIVIO.Platform.Platform> Platforms { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor; without platforms the branch's enabled target platforms are used.
        /// </summary>
        public EngineParameters(IBranch branch, EngineFlags flags, IEngineDelegate engineDelegate,
            BuildType types, IUniversalLog log, IEnumerable<LORVIVIO.Platform.Platform> platforms = null)
        {
            this.Branch = branch;
            this.Flags = flags;
            this.EngineDelegate = engineDelegate;
            this.Types = types;
            this.Log = log;
            this.CoreBranch = GetCoreBranch(branch);
            if (null != platforms)
                this.Platforms = platforms;
            else
                this.Platforms = GetEnabledPlatforms(branch);
        }
        #endregion // Constructor(s)

        #region Private Methods
        /// <summary>
        /// The core project's branch for a DLC branch; the branch itself otherwise.
        /// </summary>
        private static IBranch GetCoreBranch(IBranch branch)
        {
            IProjectDLC dlc = (null == branch ? null : branch.Project as IProjectDLC);
            if (null == dlc)
                return (branch);

            IProject core = dlc.CoreProject;
            if (core.Branches.ContainsKey(branch.Name))
                return (core.Branches[branch.Name]);
            return (core.DefaultBranch);
        }

        /// <summary>
        /// Platforms of the branch's enabled targets.
        /// </summary>
        private static IEnumerable<LORVIVIO.Platform.Platform> GetEnabledPlatforms(IBranch branch)
        {
            List<LORVIVIO.Platform.Platform> platforms = new List<LORVIVIO.Platform.Platform>();
            if (null == branch)
                return (platforms);
            foreach (ITarget target in branch.Targets.Values)
            {
                if (target.Enabled)
                    platforms.Add(target.Platform);
            }
            return (platforms);
        }
        #endregion // Private Methods
    } // EngineParameters class

} // LORVIVIO.Pipeline.Core namespace
