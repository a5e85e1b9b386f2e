using System;
using System.Collections.Generic;
using LORVIVIO.Configuration;
using LORVIVIO.Pipeline.Core.Build;

namespace LORVIVIO.Pipeline.Core
{

    /// <summary>
    /// The asset build engine.
    /// </summary>
    public interface IEngine
    {
        /// <summary>
        /// Branch the engine builds.
        /// </summary>
        IBranch Branch { get; }

        /// <summary>
        /// Engine flags.
        /// </summary>
        EngineFlags Flags { get; }

        /// <summary>
        /// Processors the engine builds with.
        /// </summary>
        IProcessorCollection Processors { get; }

        /// <summary>
        /// Build the processes that the files resolve to.
        /// </summary>
        bool Build(IEnumerable<String> filenames, out IEnumerable<IOutput> outputs, out TimeSpan build_time);

        /// <summary>
        /// Build the processes that the files resolve to, for the given types of content.
        /// </summary>
        bool Build(IEnumerable<String> filenames, BuildType types, out IEnumerable<IOutput> outputs, out TimeSpan build_time);

        /// <summary>
        /// Build the processes of the input.
        /// </summary>
        bool Build(ref IInput input, out IEnumerable<IOutput> outputs, out TimeSpan build_time);

        /// <summary>
        /// Clean the outputs of the input's processes.
        /// </summary>
        bool Clean(IInput input, out TimeSpan clean_time);
    } // IEngine interface

} // LORVIVIO.Pipeline.Core namespace
