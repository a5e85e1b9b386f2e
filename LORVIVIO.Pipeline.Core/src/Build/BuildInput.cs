using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Configuration;

namespace LORVIVIO.Pipeline.Core.Build
{

    /// <summary>
    /// Build input: processes added by the caller, built against the tree that owns them.
    /// </summary>
    public class BuildInput : IInput
    {
        #region Properties
        public IBranch Branch { get; private set; }

        public BuildType Types { get; private set; }

        public ICollection<IProcess> RawProcesses { get; private set; }

        /// <summary>
        /// The processes added to RawProcesses.
        /// </summary>
        public IEnumerable<IProcess> PrebuiltProcesses
        {
            get { return (this.RawProcesses); }
        }

        /// <summary>
        /// Tree owning the first process added; null while there is none.
        /// </summary>
        public IContentTree PrebuiltTree
        {
            get { return (this.RawProcesses.Select(p => p.Owner).FirstOrDefault()); }
        }
        #endregion // Properties

        #region Constructor(s)
        public BuildInput(IBranch branch)
            : this(branch, BuildType.All)
        {
        }

        public BuildInput(IBranch branch, BuildType types)
        {
            this.Branch = branch;
            this.Types = types;
            this.RawProcesses = new List<IProcess>();
        }
        #endregion // Constructor(s)
    } // BuildInput class

} // LORVIVIO.Pipeline.Core.Build namespace
