/*
 * Compares SystemInfo's processor and memory figures with what the runtime reports for this
 * machine.
 */
using System;
using LORVIVIO.Interop.Microsoft.Windows.SystemSpecs;
using Xunit;

namespace LORVIVIO.Tests.InteropMicrosoft
{
    public class SystemInfoTests
    {
        [Fact]
        public void ReadsThisMachinesProcessorAndMemory()
        {
            Assert.Equal((uint)Environment.ProcessorCount, SystemInfo.Processor.NumberOfLogicalProcessors);
            Assert.InRange(SystemInfo.Processor.NumberOfCores, 1u, SystemInfo.Processor.NumberOfLogicalProcessors);
            // The bound is 64 MiB, which is 67108864 bytes.
            Assert.True(SystemInfo.Memory.Capacity > 64UL * 1024 * 1024);
        }
    }
}
