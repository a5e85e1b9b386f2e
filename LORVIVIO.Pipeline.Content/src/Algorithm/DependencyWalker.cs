using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Base.Extensions;

namespace LORVIVIO.Pipeline.Content.Algorithm
{
    /// <summary>
    /// Extension methods that relate processes through shared content nodes. A process depends on
    /// another when one of its inputs, or its additional dependent content, is among the other
    /// process's outputs.
    /// </summary>
    public static class DependencyWalker
    {
        #region DependsOn Methods

        /// <summary>
        /// Find directly dependent processes for this process.
        /// </summary>
        /// <param name="process"></param>
        /// <returns></returns>
        public static IEnumerable<IProcess> DependsOn(this IProcess process)
        {
            // Immediate mode returns only the first level, the processes whose outputs feed this
            // process directly.
            return (DependsOn(process, DependencyTrackMode.Immediate));
        }

        /// <summary>
        /// Find directly dependent processes for this process; track mode allows
        /// us to return only the immediate dependent processes.
        /// </summary>
        /// <param name="thisProcess"></param>
        /// <param name="mode"></param>
        /// <returns></returns>
        public static IEnumerable<IProcess> DependsOn(this IProcess thisProcess,
            DependencyTrackMode mode)
        {
            if (DependencyTrackMode.Immediate == mode)
            {
                return (DependsOnImmediate(thisProcess));
            }
            else if (DependencyTrackMode.OnlyBuildRequired == mode)
            {
                // The immediate dependencies that take part in the build; processes that were
                // replaced by their prebuild, skipped or disabled never build, so they are left out.
                return (DependsOnImmediate(thisProcess).Where(p => !NeverBuilds(p.State)).ToList());
            }
            else if (DependencyTrackMode.Recursive == mode)
            {
                // Recursive mode lists each process reached once: the list is walked as it grows
                // and only the dependencies not listed yet are added, so a process reached along
                // two paths appears once and a cycle in the graph ends the walk.
                IEnumerable<IProcess> immediateProcesses = DependsOnImmediate(thisProcess);
                List<IProcess> allRecursiveDependentProcesses = 
                    new List<IProcess>();
                allRecursiveDependentProcesses.AddRange(immediateProcesses.Distinct());

                // Walk each listed dependent process for its own dependencies.
                for (int i = 0; i < allRecursiveDependentProcesses.Count; ++i)
                {
                    IEnumerable<IProcess> recurseProcesses = DependsOnImmediate(
                        allRecursiveDependentProcesses[i]).Except(allRecursiveDependentProcesses).ToList();
                    allRecursiveDependentProcesses.AddRange(recurseProcesses);
                }

                return (allRecursiveDependentProcesses);
            }
            else
            {
                // Any other mode is rejected here.
                throw new InvalidOperationException(String.Format(
                        "Unexpected DependencyTrackMode '{0}'",
                        mode.ToString()));
            }
        }

        /// <summary>
        /// Find directly dependent processes for this process given the output process map.
        /// </summary>
        /// <param name="thisProcess"></param>
        /// <returns></returns>
        public static IEnumerable<IProcess> DependsOn(this IProcess thisProcess,
            IDictionary<IContentNode, ICollection<IProcess>> outputProcessMap, DependencyTrackMode mode)
        {
            if (DependencyTrackMode.Immediate == mode)
            {
                // This overload looks up producers in the output-to-process map instead of
                // scanning every process in the owner tree, so the results are only as complete as
                // the map.
                return (DependsOnImmediate(thisProcess, outputProcessMap));
            }
            else if (DependencyTrackMode.Recursive == mode)
            {
                // The walk uses the same map at every level, so every level sees the same set of
                // producers. As in the other overload, each process reached is listed once and a
                // cycle ends the walk.
                IEnumerable<IProcess> immediateProcesses = DependsOnImmediate(thisProcess,
                    outputProcessMap);
                List<IProcess> allRecursiveDependentProcesses = new List<IProcess>();
                allRecursiveDependentProcesses.AddRange(immediateProcesses.Distinct());

                // Walk each listed dependent process for its own dependencies.
                for (int i = 0; i < allRecursiveDependentProcesses.Count; ++i)
                {
                    IEnumerable<IProcess> recurseProcesses = DependsOnImmediate(allRecursiveDependentProcesses[i],
                        outputProcessMap).Except(allRecursiveDependentProcesses).ToList();
                    allRecursiveDependentProcesses.AddRange(recurseProcesses);
                }

                return (allRecursiveDependentProcesses);
            }
            else
            {
                throw new InvalidOperationException(String.Format(
                    "Unexpected DependencyTrackMode '{0}'",
                    mode.ToString()));
            }
        }
        #endregion

        #region DependencyFor Methods
        /// <summary>
        /// Walks the opposite way to DependsOn: it finds processes whose inputs intersect this
        /// process's outputs. AdditionalDependentContent is not considered here.
        /// </summary>
        public static IEnumerable<IProcess> DependencyFor(this IProcess process)
        {
            return (DependencyFor(process, DependencyTrackMode.Immediate));
        }

        public static IEnumerable<IProcess> DependencyFor(this IProcess process,
            DependencyTrackMode mode)
        {
            // The PLINQ query is deferred. It is run once by AddRange, so results come in no
            // fixed order.
            IEnumerable<IProcess> immediateDependencyFor = process.Owner.Processes.AsParallel().
                Where(p => !ReferenceEquals(p, process)).
                Where(p => p.Inputs.Intersect(process.Outputs).Any());
            List<IProcess> depsFor = new List<IProcess>();
            depsFor.AddRange(immediateDependencyFor);
            if (DependencyTrackMode.Recursive == mode)
            {
                // Walk each listed process once; a process reached along two paths is listed
                // once and a cycle ends the walk.
                for (int i = 0; i < depsFor.Count; ++i)
                {
                    IEnumerable<IProcess> dependsForRecurse = DependencyFor(depsFor[i],
                        DependencyTrackMode.Immediate).Except(depsFor).ToList();
                    depsFor.AddRange(dependsForRecurse);
                }
            }
            return (depsFor);
        }
        #endregion // DependencyFor Methods

        #region Node Dependency Methods
        /// <summary>
        /// Determine all the IProcess instances directly using this IContentNode
        /// as an input.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="processes"></param>
        /// <returns>true iff inputs to any IProcesses, false otherwise</returns>
        public static bool InputsTo(this IContentNode node, out IEnumerable<IProcess> processes)
        {
            // The query is deferred. Any() runs it once here, and the caller runs it again on each
            // enumeration, so the process list is read again each time.
            processes = node.Owner.Processes.AsParallel().Where(
                p => (p.Inputs.Contains(node)));
            return processes.Any();
        }

        /// <summary>
        /// Determine all the IProcess instances directly producing this IContentNode
        /// as an output.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="processes"></param>
        /// <returns>true iff outputs from any IProcesses, false otherwise</returns>
        public static bool OutputsFrom(this IContentNode node, out IEnumerable<IProcess> processes)
        {
            // The query is deferred, as in InputsTo. Each enumeration by the caller reads the
            // current process list again.
            processes = node.Owner.Processes.AsParallel().Where(
                p => (p.Outputs.Contains(node)));
            return processes.Any();
        }
        #endregion // Node Dependency Methods

        #region Private Methods
        /// <summary>
        /// Whether a process in this state never builds.
        /// </summary>
        private static bool NeverBuilds(ProcessState state)
        {
            switch (state)
            {
                case ProcessState.Complete:
                case ProcessState.Synthesized:
                case ProcessState.Discard:
                case ProcessState.Skipped:
                case ProcessState.Disabled:
                case ProcessState.Ignored:
                    return (true);
                default:
                    return (false);
            }
        }

        /// <summary>
        /// Find the immediate dependent processes for this processor (that is
        /// processes in a different "stage" that this processor's output is
        /// input to).
        /// </summary>
        /// <param name="thisProcess"></param>
        /// <returns></returns>
        private static IEnumerable<IProcess> DependsOnImmediate(this IProcess thisProcess)
        {
            // A process that produces both an input and an additional content node is added twice.
            // The addedAlready flag only ends the scan once a match is found, and it is not reset
            // between the two loops.
            List<IProcess> dependsOn = new List<IProcess>();
            bool addedAlready = false;

            foreach (IProcess process in thisProcess.Owner.Processes)
            {
                // Skip if each item is us.
                if (thisProcess == process) continue;
                // The flag is reset for each candidate process. The break after a match stops
                // scanning further inputs of this process against the same candidate.
                addedAlready = false;
             
                foreach (IContentNode input in thisProcess.Inputs)
                {
                    foreach (IContentNode output in process.Outputs)
                    {
                        // Nodes are compared with ==, which is reference equality for
                        // interface-typed operands. The Equals override in NodeBase, which
                        // compares Name and Owner, is not used here.
                        if (input == output)
                        {
                            dependsOn.Add(process);
                            addedAlready = true;
                        }
                    }

                    if (addedAlready)
                    {
                        // No need to look for more inputs to this output
                        break;
                    }
                }

                foreach (IContentNode extraContent in thisProcess.AdditionalDependentContent)
                {

                    foreach (IContentNode output in process.Outputs)
                    {
                        if (extraContent == output)
                        {
                            dependsOn.Add(process);
                            addedAlready = true;
                        }
                    }

                    if (addedAlready)
                    {
                        // No need to look for more inputs to this output
                        break;
                    }
                }
            }
            return (dependsOn);
        }

        /// <summary>
        /// Find the immediate dependent processes for this processor (that is
        /// processes in a different "stage" that this processor's output is
        /// input to) given an output process map.
        /// </summary>
        /// <param name="thisProcess"></param>
        /// <returns></returns>
        private static IEnumerable<IProcess> DependsOnImmediate(this IProcess thisProcess,
            IDictionary<IContentNode, ICollection<IProcess>> outputProcessMap)
        {
            // A process listed under several of this process's inputs is added once per input, so
            // the result may hold duplicates.
            List<IProcess> dependsOn = new List<IProcess>();
            foreach (IContentNode node in thisProcess.Inputs)
            {
                if (outputProcessMap.ContainsKey(node))
                {
                    foreach (IProcess process in outputProcessMap[node])
                    {
                        // Self-references are dropped, so a process that reads its own output is
                        // not reported as depending on itself.
                        if (!ReferenceEquals(thisProcess, process))
                            dependsOn.Add(process);
                    }
                }
            }

            // We need to also check any extra content we use as a dependency
            foreach (IContentNode node in thisProcess.AdditionalDependentContent)
            {
                if (outputProcessMap.ContainsKey(node))
                {
                    foreach (IProcess process in outputProcessMap[node])
                    {
                        if (!ReferenceEquals(thisProcess, process))
                            dependsOn.Add(process);
                    }
                }
            }
            return (dependsOn);
        }
        #endregion // Private Methods
    }
}
