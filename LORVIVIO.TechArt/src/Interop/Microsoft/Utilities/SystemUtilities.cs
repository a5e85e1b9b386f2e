/*
 * Gathers machine facts by asking WMI first and filling gaps from .NET and /proc/meminfo. It also
 * reads installed products from the registry, detects remote sessions, and collects
 * Application-log errors for a process. Query turns any WMI failure into an empty list, so each
 * WMI loop in GetInformation and GetMetrics simply doesn't run, and the checks after the loops see
 * empty or zero values and apply the fallbacks. The event-log path builds an XPath query from an
 * EventLogErrorQuery, reads the matching records in the requested direction, and keeps those whose
 * properties MatchesProcessId accepts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace LORVIVIO.TechArt.Interop.Microsoft.Utilities
{
    /// <summary>
    /// Facts about the machine: hardware, load, installed products, remote sessions and the
    /// Application event log. WMI answers where it can; where it can't, what .NET itself knows is
    /// used.
    /// </summary>
    public static class SystemUtilities
    {
        #region Types
        /// <summary>
        /// A product listed under the machine's installed programs.
        /// </summary>
        public class InstalledProduct
        {
            public String Name { get; }
            public String Version { get; }

            public InstalledProduct(String name, String version)
            {
                this.Name = name;
                this.Version = version;
            }
        }
        #endregion // Types

        #region Constants
        private const String APPLICATION_LOG = "Application";
        /// <summary>
        /// The GetSystemMetrics index whose result is nonzero inside a remote desktop session.
        /// </summary>
        private const Int32 SM_REMOTESESSION = 0x1000;
        /// <summary>
        /// Lists the 64-bit registry view and the WOW6432Node view, where 32-bit programs register
        /// on 64-bit Windows. A product listed in both views appears twice in the result.
        /// </summary>
        private static readonly String[] UninstallKeys =
        {
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
            @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall",
        };
        #endregion // Constants

        #region Machine
        public static SystemInformation GetInformation()
        {
            // Seeded from Environment, so Name and the two OS fields have values even when WMI
            // answers nothing.
            SystemInformation info = new SystemInformation
            {
                Name = Environment.MachineName,
                OperatingSystem = Environment.OSVersion.Platform.ToString(),
                OperatingVersion = Environment.OSVersion.VersionString,
            };

            foreach (ManagementBaseObject system in Query("SELECT Name, Model, Manufacturer, TotalPhysicalMemory FROM Win32_ComputerSystem"))
            {
                // A null WMI name keeps the environment's machine name. When there are several
                // result objects, the last one wins for every field.
                info.Name = Text(system, "Name") ?? info.Name;
                info.Model = Text(system, "Model");
                info.Manufacturer = Text(system, "Manufacturer");
                // Number gives 0 for a missing value, and that 0 later triggers the /proc/meminfo
                // fallback.
                info.TotalPhysicalMemory = DataSize.FromBytes(Number(system, "TotalPhysicalMemory"));
            }
            foreach (ManagementBaseObject os in Query("SELECT Caption, Version FROM Win32_OperatingSystem"))
            {
                // When WMI returns an OS object, these two fields overwrite the Environment
                // values, even with null.
                info.OperatingSystem = Text(os, "Caption");
                info.OperatingVersion = Text(os, "Version");
            }
            foreach (ManagementBaseObject processor in Query("SELECT Manufacturer, Name, MaxClockSpeed, NumberOfCores FROM Win32_Processor"))
            {
                info.Processors.Add(new ProcessorInformation
                {
                    Manufacturer = Text(processor, "Manufacturer"),
                    Model = Text(processor, "Name"),
                    ClockSpeed = Number(processor, "MaxClockSpeed"),
                    NumCores = Number(processor, "NumberOfCores"),
                });
            }
            foreach (ManagementBaseObject card in Query("SELECT Name, DriverVersion, AdapterRAM FROM Win32_VideoController"))
            {
                info.GraphicsCards.Add(new GraphicsCardInformation
                {
                    Model = Text(card, "Name"),
                    Driver = Text(card, "DriverVersion"),
                    Memory = DataSize.FromBytes(Number(card, "AdapterRAM")),
                });
            }
            foreach (ManagementBaseObject disk in Query("SELECT DeviceID, Model FROM Win32_DiskDrive"))
            {
                // WQL string literals need their backslashes doubled, so \\.\PHYSICALDRIVE0
                // becomes \\\\.\\PHYSICALDRIVE0. The doubled braces in the format strings below
                // produce single braces.
                String diskId = Text(disk, "DeviceID").Replace(@"\", @"\\");
                // Walks from each disk to its partitions and from each partition to its logical
                // disks. One entry is added per lettered volume, and a disk whose partitions carry
                // no logical disk adds nothing.
                foreach (ManagementBaseObject partition in Query(String.Format("ASSOCIATORS OF {{Win32_DiskDrive.DeviceID='{0}'}} WHERE AssocClass = Win32_DiskDriveToDiskPartition", diskId)))
                {
                    foreach (ManagementBaseObject logical in Query(String.Format("ASSOCIATORS OF {{Win32_DiskPartition.DeviceID='{0}'}} WHERE AssocClass = Win32_LogicalDiskToPartition", Text(partition, "DeviceID"))))
                    {
                        info.DiskDrives.Add(new DiskDriveInformation
                        {
                            DiskModel = Text(disk, "Model"),
                            DriveLetter = Text(logical, "DeviceID"),
                            PartitionName = Text(partition, "Name"),
                            VolumeName = Text(logical, "VolumeName"),
                            Size = DataSize.FromBytes(Number(logical, "Size")),
                        });
                    }
                }
            }

            // Without WMI: the processor count and the fixed drives .NET can see.
            if (info.Processors.Count == 0)
            {
                // Environment.ProcessorCount counts logical processors, so this single entry holds
                // that count as NumCores, with no model or clock speed.
                info.Processors.Add(new ProcessorInformation { NumCores = Environment.ProcessorCount });
            }
            if (info.DiskDrives.Count == 0)
            {
                // Lists only fixed drives that report ready, since reading the size or label of a
                // drive that isn't ready throws.
                foreach (DriveInfo drive in ReadyFixedDrives())
                {
                    info.DiskDrives.Add(new DiskDriveInformation
                    {
                        DriveLetter = DriveLetter(drive),
                        PartitionName = drive.Name,
                        VolumeName = drive.VolumeLabel,
                        Size = DataSize.FromBytes(drive.TotalSize),
                    });
                }
            }
            // Zero means WMI gave no total. MemTotal is in kB, so 16318480 kB becomes 16710123520
            // bytes; if /proc/meminfo is absent too, the total stays 0.
            if (info.TotalPhysicalMemory.Bytes == 0)
            {
                info.TotalPhysicalMemory = DataSize.FromBytes(MemInfoKiloBytes("MemTotal") * 1024);
            }
            return info;
        }

        public static SystemMetrics GetMetrics()
        {
            SystemMetrics metrics = new SystemMetrics();

            Int64 totalKiloBytes = 0;
            Int64 freeKiloBytes = 0;
            foreach (ManagementBaseObject os in Query("SELECT FreePhysicalMemory, TotalVisibleMemorySize FROM Win32_OperatingSystem"))
            {
                // Both WMI values are in kB, the same unit as the /proc/meminfo figures used
                // below.
                totalKiloBytes = Number(os, "TotalVisibleMemorySize");
                freeKiloBytes = Number(os, "FreePhysicalMemory");
            }
            if (totalKiloBytes == 0)
            {
                totalKiloBytes = MemInfoKiloBytes("MemTotal");
                // Free memory falls back to MemAvailable rather than MemFree, so reclaimable cache
                // counts as free.
                freeKiloBytes = MemInfoKiloBytes("MemAvailable");
            }
            if (totalKiloBytes > 0)
            {
                // Percentage in use, computed in double: a total of 16000000 kB with 4000000 kB
                // free gives 100 × 12000000 / 16000000 = 75. With no total from either source, the
                // field keeps its default.
                metrics.PhysicalMemoryUsage = (Single)(100.0 * (totalKiloBytes - freeKiloBytes) / totalKiloBytes);
            }

            foreach (DriveInfo drive in ReadyFixedDrives())
            {
                metrics.DiskDrives.Add(new DiskDriveMetricsRecord
                {
                    DriveLetter = DriveLetter(drive),
                    SizeFree = DataSize.FromBytes(drive.AvailableFreeSpace),
                });
            }
            return metrics;
        }

        /// <summary>
        /// The products listed under the machine's (32 and 64-bit) uninstall keys that have a
        /// display name.
        /// </summary>
        public static IReadOnlyCollection<InstalledProduct> GetInstalledProducts()
        {
            List<InstalledProduct> products = new List<InstalledProduct>();
            foreach (String uninstallKeyPath in UninstallKeys)
            {
                using (RegistryKey uninstallKey = Registry.LocalMachine.OpenSubKey(uninstallKeyPath))
                {
                    // OpenSubKey returns null for a missing key, as WOW6432Node is on 32-bit
                    // Windows, and that view is then skipped.
                    if (uninstallKey == null)
                    {
                        continue;
                    }
                    foreach (String productKeyName in uninstallKey.GetSubKeyNames())
                    {
                        using (RegistryKey productKey = uninstallKey.OpenSubKey(productKeyName))
                        {
                            // A subkey that can't be opened gives null here and is skipped, like
                            // one without a display name, so productKey is never null where it is
                            // used below.
                            String name = productKey?.GetValue("DisplayName") as String;
                            if (!String.IsNullOrEmpty(name))
                            {
                                // A missing or non-string DisplayVersion becomes an empty string.
                                products.Add(new InstalledProduct(name, productKey.GetValue("DisplayVersion") as String ?? String.Empty));
                            }
                        }
                    }
                }
            }
            return products;
        }

        /// <summary>
        /// Whether this program runs in a remote desktop session.
        /// </summary>
        public static bool TerminalServerSession()
        {
            String sessionName = Environment.GetEnvironmentVariable("SESSIONNAME");
            // Remote desktop session names look like RDP-Tcp#0, so a match here answers without
            // calling into user32.
            if (sessionName != null && sessionName.StartsWith("RDP", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            try
            {
                // Where user32.dll or its export can't be loaded, as off Windows, the call throws
                // and the answer is false.
                return GetSystemMetrics(SM_REMOTESESSION) != 0;
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                return false;
            }
        }
        #endregion // Machine

        #region Event Log
        /// <summary>
        /// A query for the critical and error entries of the Application log that name the
        /// executable, written since startTime (all of them without one). The process id is
        /// matched by GetEventLogErrors, as the entries write it in several forms.
        /// </summary>
        public static EventLogErrorQuery GetEventLogErrorQuery(String executableName, Int32 processId, DateTime? startTime)
        {
            return new EventLogErrorQuery(executableName, processId, startTime);
        }

        /// <summary>
        /// The error entries for the executable's process, oldest first with directionForward and
        /// newest first otherwise. Empty where the event log can't be read (the event log reader
        /// types exist on Windows only).
        /// </summary>
        public static IEnumerable<EventLogErrorRecord> GetEventLogErrors(String executableName, Int32 processId, DateTime? startTime, bool directionForward)
        {
            try
            {
                // ReadEventLogErrors builds its whole list before returning, so a failure while
                // reading is raised inside this try rather than later, while the caller
                // enumerates.
                return ReadEventLogErrors(GetEventLogErrorQuery(executableName, processId, startTime), directionForward);
            }
            catch (Exception ex) when (ex is TypeLoadException || ex is PlatformNotSupportedException || ex is NotImplementedException || ex is DllNotFoundException || ex is UnauthorizedAccessException)
            {
                // These failures give the caller an empty list instead of an exception.
                return new List<EventLogErrorRecord>();
            }
        }

        /// <summary>
        /// The XPath query over the Application log that the error query stands for.
        /// </summary>
        internal static EventLogQuery CreateEventLogQuery(EventLogErrorQuery errorQuery)
        {
            // StartTime is converted to UTC and written with milliseconds and a Z suffix, matching
            // the form of the SystemTime attribute it is compared against.
            String timeFilter = errorQuery.StartTime.HasValue
                ? String.Format(" and TimeCreated[@SystemTime>='{0:yyyy-MM-ddTHH:mm:ss.fffZ}']", errorQuery.StartTime.Value.ToUniversalTime())
                : String.Empty;
            // Level 1 is Critical and level 2 is Error. The executable name must equal a whole
            // Data element of the event, and apostrophes are escaped so a name can't end the
            // quoted literal early.
            String xpath = String.Format("*[System[(Level=1 or Level=2){0}]] and *[EventData[Data='{1}']]", timeFilter, errorQuery.ExecutableName.Replace("'", "&apos;"));
            return new EventLogQuery(APPLICATION_LOG, PathType.LogName, xpath);
        }

        private static List<EventLogErrorRecord> ReadEventLogErrors(EventLogErrorQuery errorQuery, bool directionForward)
        {
            EventLogQuery query = CreateEventLogQuery(errorQuery);
            // With ReverseDirection set, the reader returns newest first, so directionForward
            // false yields the newest record first.
            query.ReverseDirection = !directionForward;

            List<EventLogErrorRecord> records = new List<EventLogErrorRecord>();
            try
            {
                using (EventLogReader reader = new EventLogReader(query))
                {
                    // ReadEvent returns null after the last matching event, which ends the loop.
                    for (EventRecord record = reader.ReadEvent(); record != null; record = reader.ReadEvent())
                    {
                        // Each record is disposed whether or not it's kept; only its provider name
                        // and formatted description leave the loop.
                        using (record)
                        {
                            // Keeps the record if any single property's string form is accepted by
                            // MatchesProcessId; properties with a null value are skipped.
                            if (record.Properties.Any(p => p.Value != null && errorQuery.MatchesProcessId(p.Value.ToString())))
                            {
                                records.Add(new EventLogErrorRecord(record.ProviderName, record.FormatDescription()));
                            }
                        }
                    }
                }
            }
            catch (EventLogException)
            {
            }
            // An EventLogException stops the reading, but the records collected before it are
            // still returned.
            return records;
        }
        #endregion // Event Log

        #region Private Methods
        /// <summary>
        /// Used only by the remote-session check.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern Int32 GetSystemMetrics(Int32 index);

        /// <summary>
        /// The objects a WMI query returns; none where WMI can't be asked.
        /// </summary>
        private static IList<ManagementBaseObject> Query(String wql)
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(wql))
                {
                    // ToList runs the query and copies the results before the searcher is
                    // disposed.
                    return searcher.Get().Cast<ManagementBaseObject>().ToList();
                }
            }
            catch (Exception ex) when (ex is ManagementException || ex is COMException || ex is PlatformNotSupportedException || ex is NotImplementedException || ex is TypeInitializationException || ex is DllNotFoundException || ex is UnauthorizedAccessException)
            {
                // Each caught failure means WMI is absent or refused; returning an empty list lets
                // the callers fall back to other sources.
                return new List<ManagementBaseObject>();
            }
        }

        private static String Text(ManagementBaseObject managementObject, String property)
        {
            // Returns null when the property has no value.
            return managementObject[property]?.ToString();
        }

        private static Int64 Number(ManagementBaseObject managementObject, String property)
        {
            Object value = managementObject[property];
            // Convert.ToInt64 accepts the unsigned integer types that WMI returns for sizes and
            // memory; a missing value counts as 0.
            return value == null ? 0 : Convert.ToInt64(value);
        }

        private static IEnumerable<DriveInfo> ReadyFixedDrives()
        {
            // The result is lazy, so the drives are queried again each time it is enumerated.
            return DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed && d.IsReady);
        }

        private static String DriveLetter(DriveInfo drive)
        {
            return drive.Name.TrimEnd('\\', '/');
        }

        /// <summary>
        /// A kB figure from /proc/meminfo where the system has it; 0 otherwise.
        /// </summary>
        private static Int64 MemInfoKiloBytes(String key)
        {
            const String memInfoPath = "/proc/meminfo";
            if (!File.Exists(memInfoPath))
            {
                return 0;
            }
            // Multiline makes ^ match at the start of each line, so "MemTotal:       16318480 kB"
            // gives 16318480. A missing key gives 0.
            Match match = Regex.Match(File.ReadAllText(memInfoPath), "^" + key + @":\s+(\d+)", RegexOptions.Multiline);
            return match.Success ? Int64.Parse(match.Groups[1].Value) : 0;
        }
        #endregion // Private Methods
    }
}
