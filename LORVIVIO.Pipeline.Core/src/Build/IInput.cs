using System.Collections.Generic;
using LORVIVIO.Configuration;

namespace LORVIVIO.Pipeline.Core.Build
{

    /// <summary>
    /// Input of a build: the processes to build.
    /// </summary>
    public interface IInput
    {
        /// <summary>
        /// Branch being built.
        /// </summary>
        IBranch Branch { get; }

        /// <summary>
        /// Types of content being built.
        /// </summary>
        BuildType Types { get; }

        /// <summary>
        /// Processes to build (as resolved from the input files).
        /// </summary>
        ICollection<IProcess> RawProcesses { get; }

        /// <summary>
        /// Processes of the input to clean.
        /// </summary>
        IEnumerable<IProcess> PrebuiltProcesses { get; }

        /// <summary>
        /// Content tree the processes belong to.
        /// </summary>
        IContentTree PrebuiltTree { get; }
    } // IInput interface

    /// <summary>
    /// Output of a build.
    /// </summary>
    public interface IOutput
    {
    } // IOutput interface

} // LORVIVIO.Pipeline.Core.Build namespace
