/*
 * Groups build processes so that each sibling process, as returned by
 * GetMapPreProcessCombineSiblings, is claimed by exactly one other process. It does this through a
 * singleton whose three collections keep their contents across calls until Reset clears them.
 * ProcessHasDependencies must be called for a process before GetDependentProcesses is called for
 * it. The order in which processes are considered decides which process owns the siblings they
 * share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Content.Algorithm;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.SceneXml;

namespace LORVIVIO.Pipeline.Processor.Map.InterContainerLODDependencies
{
    internal class Coordinator
    {
        #region Properties
        internal static Coordinator Instance
        {
            get
            {
                if (instance_ == null)
                {
                    instance_ = new Coordinator();
                }
                return instance_;
            }
        }
        #endregion // Properties

        #region Member Data
        private static Coordinator instance_;

        /// <summary>
        /// Set of processes we have considered while building.
        /// </summary>
        private HashSet<IProcess> processesConsidered_;

        /// <summary>
        /// Processes already claimed as a dependency of another process. A process in this set
        /// reports no dependencies of its own.
        /// </summary>
        private HashSet<IProcess> processesAddedAsDependencies_;

        /// <summary>
        /// Dictionary of build processes against their dependency set.
        /// </summary>
        private Dictionary<IProcess, HashSet<IProcess>> processDependencyMap_;
        #endregion // Member Data

        #region Constructor(s)
        /// <summary>
        /// Private constructor; for singleton pattern.
        /// </summary>
        private Coordinator()
        {
            this.processesConsidered_ = new HashSet<IProcess>();
            this.processesAddedAsDependencies_ = new HashSet<IProcess>();
            this.processDependencyMap_ = new Dictionary<IProcess, HashSet<IProcess>>();
        }
        #endregion // Constructor(s)

        #region Methods
        internal void Reset()
        {
            this.processesConsidered_.Clear();
            this.processesAddedAsDependencies_.Clear();
            this.processDependencyMap_.Clear();
        }

        internal bool HasProcessBeenConsidered(IProcess process)
        {
            return (this.processesConsidered_.Contains(process));
        }

        /// <summary>
        /// Marks the process as considered before any other step. For example, if A has siblings B
        /// and C and A is handled first, then B and C are claimed under A, and a later call for B
        /// returns false. The method returns true whenever siblings exist, even if every sibling
        /// was claimed elsewhere and the dependency set stays empty. A second call for the same
        /// unclaimed process that has siblings throws an ArgumentException from Dictionary.Add.
        /// </summary>
        internal bool ProcessHasDependencies(IEngineParameters engineParameters, ContentTreeHelper contentTreeHelper, IProcess process)
        {
            this.processesConsidered_.Add(process);

            if (this.processesAddedAsDependencies_.Contains(process))
            {
                return (false);
            }

            IProcess[] siblingProcesses = contentTreeHelper.GetMapPreProcessCombineSiblings(process);
            if (siblingProcesses.Any())
            {
                this.processDependencyMap_.Add(process, new HashSet<IProcess>());

                foreach (IProcess siblingProcess in siblingProcesses)
                {
                    // A sibling that was already considered or claimed is skipped, so no process
                    // can be claimed twice.
                    if (!this.processesConsidered_.Contains(siblingProcess) && !this.processesAddedAsDependencies_.Contains(siblingProcess))
                    {
                        this.processesAddedAsDependencies_.Add(siblingProcess);
                        this.processDependencyMap_[process].Add(siblingProcess);
                    }
                }
            }

            return (siblingProcesses.Any());
        }

        /// <summary>
        /// Throws KeyNotFoundException unless ProcessHasDependencies returned true for this process
        /// since the last Reset.
        /// </summary>
        internal IProcess[] GetDependentProcesses(IProcess process)
        {
            return (this.processDependencyMap_[process].ToArray());
        }
        #endregion // Methods
    } // Coordinator
}
