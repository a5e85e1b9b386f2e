using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;

namespace LORVIVIO.Base
{
    /// <summary>
    /// Processor counts of this machine: physical processors, cores and logical processors.
    /// </summary>
    /// They are read from /proc/cpuinfo where it exists, else through WMI (Windows).
    public static class Machine
    {
        #region Constants
        private const String CPUINFO = "/proc/cpuinfo";
        #endregion // Constants

        #region Properties
        /// <summary>
        /// Number of physical processors (sockets).
        /// </summary>
        public static int PhysicalProcessorCount
        {
            get
            {
                if (File.Exists(CPUINFO))
                    return (System.Math.Max(1, ReadCpuInfo().Select(p => p.Item1).Distinct().Count()));
                return (QueryWmi("SELECT NumberOfProcessors FROM Win32_ComputerSystem", "NumberOfProcessors"));
            }
        }

        /// <summary>
        /// Number of processor cores, over all physical processors.
        /// </summary>
        public static int CoreCount
        {
            get
            {
                if (File.Exists(CPUINFO))
                    return (System.Math.Max(1, ReadCpuInfo().Distinct().Count()));
                return (QueryWmi("SELECT NumberOfCores FROM Win32_Processor", "NumberOfCores"));
            }
        }

        /// <summary>
        /// Number of logical processors.
        /// </summary>
        public static int LogicalProcessorCount
        {
            get { return (Environment.ProcessorCount); }
        }
        #endregion // Properties

        #region Private Methods
        /// <summary>
        /// The (physical id, core id) pair of each logical processor in /proc/cpuinfo.
        /// </summary>
        private static IEnumerable<Tuple<String, String>> ReadCpuInfo()
        {
            List<Tuple<String, String>> processors = new List<Tuple<String, String>>();
            String physical = "0", core = null;
            int logical = 0;
            foreach (String line in File.ReadAllLines(CPUINFO).Concat(new String[] { String.Empty }))
            {
                String[] parts = line.Split(new char[] { ':' }, 2);
                String key = parts[0].Trim();
                if ("physical id" == key)
                    physical = parts[1].Trim();
                else if ("core id" == key)
                    core = parts[1].Trim();
                else if ("processor" == key)
                    ++logical;
                else if (String.Empty == key && logical > processors.Count)
                {
                    // A processor without a core id counts as a core of its own.
                    processors.Add(Tuple.Create(physical, core ?? logical.ToString()));
                    physical = "0";
                    core = null;
                }
            }
            return (processors);
        }

        /// <summary>
        /// Sum of a WMI property over the query's results.
        /// </summary>
        private static int QueryWmi(String query, String property)
        {
            int total = 0;
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
            using (ManagementObjectCollection results = searcher.Get())
            {
                foreach (ManagementBaseObject result in results)
                    total += Convert.ToInt32(result[property]);
            }
            return (total);
        }
        #endregion // Private Methods
    } // Machine class

} // LORVIVIO.Base namespace
