/*
 * Spreads the machine's cores across every running process that shares the target's name, and
 * gives the target a contiguous block chosen by how many of those processes started before it.
 * Callers construct it with a log and a process, set the public options, then call
 * UpdateProcessCpuAffinity repeatedly. Unless forced, a call within MaxUpdateFrequency of the
 * previous one does nothing. Each other call applies the priority setting, then recomputes the
 * affinity mask only when the instance count or the number of older instances has changed since
 * the last distribution.
 */
using System;
using System.Diagnostics;
using System.Linq;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.TechArt.Launcher
{
    public class AutoCpuAffinity
    {
        public AutoCpuAffinity(ILog log, Process targetProcess)
        {
            Log = log;
            TargetProcess = targetProcess;
        }

        public void UpdateProcessCpuAffinity(bool force = false)
        {
            if (TargetProcess == null || TargetProcess.HasExited)
                return;

            // LastUpdateTime starts at DateTime.MinValue, so the first call always passes this
            // check.
            if (!force && (this.LastUpdateTime + this.MaxUpdateFrequency) > DateTime.UtcNow)
                return;

            this.LastUpdateTime = DateTime.UtcNow;
            // Priority is applied before the unchanged-counts check, so it is reapplied on every
            // call that gets past the throttle.
            this.ApplyAdditionalPriority();
            
            string processName = TargetProcess.ProcessName;
            // The result includes the target itself, so instanceCount counts the target too.
            Process[] processes = Process.GetProcessesByName(processName);

            int instanceCount = processes.Length;
            int olderInstances = 0;

            // Determine number of instances that have been running longer than this one.
            foreach (Process process in processes)
            {
                try
                {
                    if (process.Id == TargetProcess.Id)
                        continue;

                    if (process.StartTime < TargetProcess.StartTime)
                        olderInstances++;
                }
                catch
                {
                    // Failing to access process properties
                    // Most likely related to process exiting middway through iteration
                    --instanceCount;
                }
            }

            // PreviousInstanceCount is null until a distribution has run, so the first pass is
            // never skipped and logs no change message.
            if(this.PreviousInstanceCount.HasValue)
            {
                // Assuming that paramertie (instance count/oldInstanceCount) won't meaningfully change if neither have changed. Skipping.
                if(instanceCount == this.PreviousInstanceCount.Value && olderInstances == this.PreviousOlderInstanceCount)
                    return;
            }

            if (instanceCount == 0)
            {
                this.Log.WarningCtx(AutoCpuAffinity.LOG_CONTEXT, $"Updating CPU affinity failed. Unable to access properties of any running {processName} instances.");
                return;
            }

            if(this.PreviousInstanceCount.HasValue)
                this.Log.MessageCtx(AutoCpuAffinity.LOG_CONTEXT, $"Number of running {processName} instances changed from {this.PreviousInstanceCount} to {instanceCount}.");

            this.PreviousInstanceCount = instanceCount;
            this.PreviousOlderInstanceCount = olderInstances;

            int availableProcessorCount = Environment.ProcessorCount;
            // Core 0 is reserved only when the option is on and there is more than one processor;
            // on a single-core machine nothing is held back.
            int keepFreeCpuIndexMin = this.KeepFirstProcessorFree && availableProcessorCount > 1 ? 1 : 0;

            availableProcessorCount -= keepFreeCpuIndexMin;

            // Minimum processor constraint calculation
            if (instanceCount * this.MinimumProcessorsPerInstance > availableProcessorCount)
            {
                this.Log.WarningCtx(AutoCpuAffinity.LOG_CONTEXT, $"Disabling auto affinity distribution: Not enough processors ({availableProcessorCount}) available to distribute between {instanceCount} running instances and meet minimum processor count ({this.MinimumProcessorsPerInstance}) for all instances.");
                // The fallback mask starts at core 0, so the target may use every core, including
                // a core kept free.
                TargetProcess.ProcessorAffinity = GetAffinityMaskForRange(0, keepFreeCpuIndexMin + availableProcessorCount - 1);
                return;
            }

            // Example: 8 processors with core 0 kept free leaves 7; with 3 instances, each
            // instance gets 7 / 3 = 2 cores and 7 % 3 = 1 core is left over.
            int cpusPerProcess = availableProcessorCount / instanceCount;
            int cpuRemainder = availableProcessorCount % instanceCount;

            int cpuCount = cpusPerProcess;

            // The remainder goes to the earliest-started instances, one extra core each. In the
            // example, the oldest instance gets 3 cores (1 to 3).
            if (olderInstances < cpuRemainder)
                cpuCount++;

            // Older copies each took cpusPerProcess cores, and the first cpuRemainder of them took
            // one extra. Continuing that example with core 0 kept free, the second copy (one
            // older) starts at 1 + 2 + 1 = 4 and spans cores 4 to 5.
            int cpuIndexMin = keepFreeCpuIndexMin + cpusPerProcess * olderInstances + System.Math.Min(olderInstances, cpuRemainder);
            int cpuIndexMax = cpuIndexMin + cpuCount - 1;

            this.Log.MessageCtx(AutoCpuAffinity.LOG_CONTEXT, $"Setting {processName} processor affinity to CPU range: {cpuIndexMin} - {cpuIndexMax}.");
            TargetProcess.ProcessorAffinity = GetAffinityMaskForRange(cpuIndexMin, cpuIndexMax);
        }

        /// <summary>
        /// Sets bits cpuIndexMin through cpuIndexMax inclusive. For example, 4 to 5 gives binary
        /// 110000, which is 48.
        /// </summary>
        private static IntPtr GetAffinityMaskForRange(int cpuIndexMin, int cpuIndexMax)
        {
            long mask = 0;
            for (int i = cpuIndexMin; i <= cpuIndexMax; ++i)
            {
                long cpuBit = 1L << i;
                mask |= cpuBit;
            }

            // In a 32-bit process only the low 32 bits of the mask are kept.
            return IntPtr.Size == 8 ? new IntPtr(mask) : new IntPtr(unchecked((int)mask));
        }

        /// <summary>
        /// Raises the target's priority class as AdditionalPriority asks; None leaves it alone.
        /// </summary>
        private void ApplyAdditionalPriority()
        {
            ProcessPriorityClass priorityClass;
            switch (this.AdditionalPriority)
            {
                case AdditionalPriorityType.AboveNormal:
                    priorityClass = ProcessPriorityClass.AboveNormal;
                    break;
                case AdditionalPriorityType.High:
                    priorityClass = ProcessPriorityClass.High;
                    break;
                default:
                    return;
            }

            // Writing and logging only on a difference keeps repeated calls from re-logging the
            // same priority.
            if (TargetProcess.PriorityClass != priorityClass)
            {
                this.Log.MessageCtx(AutoCpuAffinity.LOG_CONTEXT, $"Setting {TargetProcess.ProcessName} priority class to {priorityClass}.");
                TargetProcess.PriorityClass = priorityClass;
            }
        }

        private const string LOG_CONTEXT = "Auto CPU Affinity";

        public bool KeepFirstProcessorFree { get; set; }

        /// <summary>
        /// The priority class the target runs at besides its cores; None by default.
        /// </summary>
        public AdditionalPriorityType AdditionalPriority { get; set; }

        public int MinimumProcessorsPerInstance
        {
            get { return _minimumProcessorsPerInstance; }
            // Clamping to at least 1 means that when the check at distribution time passes,
            // cpusPerProcess is at least 1.
            set { _minimumProcessorsPerInstance = System.Math.Max(1, value); }
        }
        private int _minimumProcessorsPerInstance = 2;

        private ILog Log { get; set; }

        private Process TargetProcess { get; set; }

        private DateTime LastUpdateTime { get; set; }

        private int? PreviousInstanceCount { get; set; }

        private int PreviousOlderInstanceCount { get; set; }

        /// <summary>
        /// Has a private setter, so it stays at its initial 10 seconds.
        /// </summary>
        public TimeSpan MaxUpdateFrequency { get; private set; } = TimeSpan.FromSeconds(10.0);
    }
}
