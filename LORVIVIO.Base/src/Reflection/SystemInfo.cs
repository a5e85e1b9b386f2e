using System;
using System.Management;

namespace LORVIVIO.Base.Reflection
{
    /// <summary>
    /// Hardware of this machine (processor, memory, graphics), read through WMI (Windows).
    /// </summary>
    public class SystemInfo
    {
        #region Properties
        /// <summary>
        /// The processor.
        /// </summary>
        public ProcessorInfo Processor { get; private set; }

        /// <summary>
        /// The physical memory.
        /// </summary>
        public MemoryInfo Memory { get; private set; }

        /// <summary>
        /// The graphics adapter.
        /// </summary>
        public GraphicsInfo Graphics { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Reads the hardware of this machine.
        /// </summary>
        public SystemInfo()
        {
            ManagementScope scope = new ManagementScope(@"\\.\root\cimv2");
            scope.Connect();

            this.Processor = new ProcessorInfo();
            this.Processor.LoadData(scope);
            this.Memory = new MemoryInfo();
            this.Memory.LoadData(scope);
            this.Graphics = new GraphicsInfo();
            this.Graphics.LoadData(scope);
        }
        #endregion // Constructor(s)

        #region Methods
        /// <summary>
        /// Name of this machine.
        /// </summary>
        public String GetMachineName()
        {
            return (Environment.MachineName);
        }
        #endregion // Methods

        #region Internal Static Methods
        /// <summary>
        /// Runs the query and calls the action for each result.
        /// </summary>
        internal static void ForEachResult(ManagementScope scope, String query, Action<ManagementBaseObject> action)
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, new ObjectQuery(query)))
            using (ManagementObjectCollection results = searcher.Get())
            {
                foreach (ManagementBaseObject result in results)
                    action(result);
            }
        }
        #endregion // Internal Static Methods
    }

    /// <summary>
    /// The processor (the first one found).
    /// </summary>
    public class ProcessorInfo : IWMIInfo
    {
        /// <summary>
        /// Name of the processor.
        /// </summary>
        public String Name { get; private set; }

        /// <summary>
        /// Number of cores.
        /// </summary>
        public uint NumberOfCores { get; private set; }

        /// <summary>
        /// Reads Win32_Processor.
        /// </summary>
        public void LoadData(ManagementScope scope)
        {
            SystemInfo.ForEachResult(scope, "SELECT Name, NumberOfCores FROM Win32_Processor", result =>
            {
                if (null == this.Name)
                {
                    this.Name = Convert.ToString(result["Name"]);
                    this.NumberOfCores = Convert.ToUInt32(result["NumberOfCores"]);
                }
            });
        }
    }

    /// <summary>
    /// The physical memory.
    /// </summary>
    public class MemoryInfo : IWMIInfo
    {
        /// <summary>
        /// Total capacity in bytes.
        /// </summary>
        public ulong Capacity { get; private set; }

        /// <summary>
        /// Adds up Win32_PhysicalMemory.
        /// </summary>
        public void LoadData(ManagementScope scope)
        {
            this.Capacity = 0;
            SystemInfo.ForEachResult(scope, "SELECT Capacity FROM Win32_PhysicalMemory",
                result => this.Capacity += Convert.ToUInt64(result["Capacity"]));
        }
    }

    /// <summary>
    /// The graphics adapter (the first one found).
    /// </summary>
    public class GraphicsInfo : IWMIInfo
    {
        /// <summary>
        /// Name of the adapter.
        /// </summary>
        public String Name { get; private set; }

        /// <summary>
        /// Adapter memory in bytes.
        /// </summary>
        public ulong Memory { get; private set; }

        /// <summary>
        /// Driver version.
        /// </summary>
        public String Driver { get; private set; }

        /// <summary>
        /// Reads Win32_VideoController.
        /// </summary>
        public void LoadData(ManagementScope scope)
        {
            SystemInfo.ForEachResult(scope, "SELECT Name, AdapterRAM, DriverVersion FROM Win32_VideoController", result =>
            {
                if (null == this.Name)
                {
                    this.Name = Convert.ToString(result["Name"]);
                    this.Memory = Convert.ToUInt64(result["AdapterRAM"] ?? 0u);
                    this.Driver = Convert.ToString(result["DriverVersion"]);
                }
            });
        }
    }
}
