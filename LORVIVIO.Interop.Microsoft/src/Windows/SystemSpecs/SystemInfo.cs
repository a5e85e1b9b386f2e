/*
 * Reads this machine's processor, installed memory and first graphics card once per process and
 * exposes them as read-only info objects. Each public property forces a Lazy that calls one
 * reader. Each reader branches on IsWindows: on Windows it queries a WMI class through QueryWmi
 * and picks fields with Value, and elsewhere it parses /proc files through ReadProcFile. Missing
 * data falls back to zero, an empty string or Environment.ProcessorCount.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;

namespace LORVIVIO.Interop.Microsoft.Windows.SystemSpecs
{
    /// <summary>
    /// Hardware of this machine: processor, memory and graphics card. Read once, on first use,
    /// from WMI on Windows and from /proc elsewhere.
    /// </summary>
    public static class SystemInfo
    {
        #region Fields
        /// <summary>
        /// Lazy in its default thread-safe mode runs each reader at most once; if a reader throws,
        /// the exception is cached and rethrown on every later access.
        /// </summary>
        private static readonly Lazy<ProcessorInfo> _processor = new Lazy<ProcessorInfo>(ReadProcessor);
        private static readonly Lazy<MemoryInfo> _memory = new Lazy<MemoryInfo>(ReadMemory);
        private static readonly Lazy<GraphicsCardInfo> _graphicsCard = new Lazy<GraphicsCardInfo>(ReadGraphicsCard);
        #endregion // Fields

        #region Properties
        /// <summary>
        /// Gets the first processor.
        /// </summary>
        public static ProcessorInfo Processor
        {
            get { return _processor.Value; }
        }

        /// <summary>
        /// Gets the installed memory.
        /// </summary>
        public static MemoryInfo Memory
        {
            get { return _memory.Value; }
        }

        /// <summary>
        /// Gets the first graphics card.
        /// </summary>
        public static GraphicsCardInfo GraphicsCard
        {
            get { return _graphicsCard.Value; }
        }
        #endregion // Properties

        #region Private Methods
        private static bool IsWindows
        {
            // Any platform other than Win32NT takes the /proc branch, where a missing file yields
            // empty or default values.
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
        }

        private static ProcessorInfo ReadProcessor()
        {
            if (IsWindows)
            {
                // With no processor instance, the empty dictionary makes every Value null:
                // Convert.ToString(null) gives an empty name, cores fall back to 0 and logical
                // processors to Environment.ProcessorCount.
                IDictionary<String, object> cpu = QueryWmi("Win32_Processor").FirstOrDefault() ?? new Dictionary<String, object>();
                return new ProcessorInfo(
                    Convert.ToString(Value(cpu, "Name")).Trim(),
                    Convert.ToUInt32(Value(cpu, "NumberOfCores") ?? 0),
                    Convert.ToUInt32(Value(cpu, "NumberOfLogicalProcessors") ?? Environment.ProcessorCount));
            }

            // /proc/cpuinfo repeats its keys for each processor and ReadProcFile keeps the first,
            // so name and cores describe the first processor; cores falls back to the logical
            // count when the key is absent.
            IDictionary<String, String> info = ReadProcFile("/proc/cpuinfo");
            String name, cores;
            return new ProcessorInfo(
                info.TryGetValue("model name", out name) ? name : String.Empty,
                info.TryGetValue("cpu cores", out cores) ? UInt32.Parse(cores) : (uint)Environment.ProcessorCount,
                (uint)Environment.ProcessorCount);
        }

        private static MemoryInfo ReadMemory()
        {
            // Sums Capacity over every memory module, counting a missing value as 0; for example,
            // two modules of 8589934592 bytes give 17179869184, and no modules give 0.
            if (IsWindows)
                return new MemoryInfo(QueryWmi("Win32_PhysicalMemory").Aggregate(0UL, (sum, m) => sum + Convert.ToUInt64(Value(m, "Capacity") ?? 0UL)));

            // MemTotal is given in kB ("16318480 kB").
            String total;
            ReadProcFile("/proc/meminfo").TryGetValue("MemTotal", out total);
            // A missing file or key leaves total null and gives 0; otherwise "16318480 kB" splits
            // to 16318480, which times 1024 is 16710123520 bytes.
            return new MemoryInfo(total == null ? 0UL : UInt64.Parse(total.Split(' ')[0]) * 1024UL);
        }

        private static GraphicsCardInfo ReadGraphicsCard()
        {
            // Takes the Name of the first video controller; with none, FirstOrDefault gives null,
            // which Convert.ToString turns into an empty string.
            if (IsWindows)
                return new GraphicsCardInfo(Convert.ToString(QueryWmi("Win32_VideoController").Select(v => Value(v, "Name")).FirstOrDefault()));
            return new GraphicsCardInfo(String.Empty);
        }

        private static object Value(IDictionary<String, object> properties, String name)
        {
            object value;
            // A missing key and a key holding null both give null, so the callers' ?? fallbacks
            // cover both cases.
            return (properties.TryGetValue(name, out value) ? value : null);
        }

        /// <summary>
        /// The properties of each instance of a WMI class.
        /// </summary>
        private static List<IDictionary<String, object>> QueryWmi(String wmiClass)
        {
            List<IDictionary<String, object>> instances = new List<IDictionary<String, object>>();
            // Selects every property of every instance; the results are copied into plain
            // dictionaries keyed by property name before the using block disposes the searcher.
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM " + wmiClass))
            {
                foreach (ManagementBaseObject instance in searcher.Get())
                    instances.Add(instance.Properties.Cast<PropertyData>().ToDictionary(p => p.Name, p => p.Value));
            }
            return instances;
        }

        /// <summary>
        /// The "key : value" lines of a /proc file (the first of each key); none when the file is
        /// not there.
        /// </summary>
        private static IDictionary<String, String> ReadProcFile(String filename)
        {
            Dictionary<String, String> values = new Dictionary<String, String>();
            if (!File.Exists(filename))
                return values;
            foreach (String line in File.ReadAllLines(filename))
            {
                int colon = line.IndexOf(':');
                // Lines without a colon, such as the blank lines between processor blocks, are
                // skipped; a line like "cpu cores : 4" splits at the first colon into key "cpu
                // cores" and value "4".
                String key = (colon < 0 ? null : line.Substring(0, colon).Trim());
                if (key != null && !values.ContainsKey(key))
                    values.Add(key, line.Substring(colon + 1).Trim());
            }
            return values;
        }
        #endregion // Private Methods
    } // SystemInfo

    /// <summary>
    /// A processor's name and counts.
    /// </summary>
    public class ProcessorInfo
    {
        internal ProcessorInfo(String name, uint numberOfCores, uint numberOfLogicalProcessors)
        {
            this.Name = name;
            this.NumberOfCores = numberOfCores;
            this.NumberOfLogicalProcessors = numberOfLogicalProcessors;
        }

        public String Name { get; private set; }
        public uint NumberOfCores { get; private set; }
        public uint NumberOfLogicalProcessors { get; private set; }
    } // ProcessorInfo

    /// <summary>
    /// Installed memory in bytes.
    /// </summary>
    public class MemoryInfo
    {
        internal MemoryInfo(ulong capacity)
        {
            this.Capacity = capacity;
        }

        public ulong Capacity { get; private set; }
    } // MemoryInfo

    /// <summary>
    /// A graphics card's name; empty where it cannot be read.
    /// </summary>
    public class GraphicsCardInfo
    {
        internal GraphicsCardInfo(String name)
        {
            this.Name = name ?? String.Empty;
        }

        public String Name { get; private set; }
    } // GraphicsCardInfo
} // LORVIVIO.Interop.Microsoft.Windows.SystemSpecs namespace
