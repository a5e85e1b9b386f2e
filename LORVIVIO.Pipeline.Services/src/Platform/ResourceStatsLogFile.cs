using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using LORVIVIO.Base.Collections;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Model.Statistics.Platform;

namespace LORVIVIO.Pipeline.Services.Platform
{
    /// <summary>
    /// Implements a simple rolling log file.
    /// </summary>
    public class ResourceStatsLogFile
    {
        #region Constants
        private static readonly string EXTENSION = "xml";
        public static readonly string RESOURCE_STATS_LOGFILE_WILDCARD = "resource_statistics*.xml";
        public static readonly string RESOURCE_STATS_LOGFILE_FILENAME = "resource_statistics.xml";
        public static readonly int FILE_SIZE_LIMIT_DEFAULT = 10 * 1024 * 1024; // 10 MiB
        #endregion // Constants

        #region Static Fields
        /// <summary>
        /// This value is shared by all instances in the process, so the rolled-file numbers keep
        /// rising across every log file.
        /// </summary>
        private static UInt32 ms_RollingCount = 0;
        #endregion // Static Fields

        #region Properties
        /// <summary>
        /// Log file filename.
        /// </summary>
        public String Filename { get; private set; }

        /// <summary>
        /// Log file rolling size limit.
        /// </summary>
        public Int64 RollingSizeLimit { get; private set; }

        /// <summary>
        /// Number of entries to buffer before flushing to disk.
        /// </summary>
        public Int32 BufferSize { get; private set; }
        #endregion // Properties

        #region Member Data
        private ICollection<ResourceBucketStat> m_BufferedStats;
        #endregion // Member Data

        #region Constructor
        /// <summary>
        /// The default of 10485760 equals FILE_SIZE_LIMIT_DEFAULT, which is 10 MiB. A bufferSize of
        /// 100 means the flush happens on the call that pushes the count to 101 or more.
        /// </summary>
        public ResourceStatsLogFile(String filename, Int64 rollingByteSize = 10485760, Int32 bufferSize = 100)
        {
            this.Filename = filename;
            this.RollingSizeLimit = rollingByteSize;
            this.BufferSize = bufferSize;
            this.m_BufferedStats = new List<ResourceBucketStat>();

            // Ensure the output directory exists.
            String directory = Path.GetDirectoryName(this.Filename);
            // GetDirectoryName returns an empty string for a bare filename, and
            // Directory.CreateDirectory throws on an empty string.
            if (!String.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                Directory.CreateDirectory(directory);
        }
        #endregion // Constructor
        
        #region Destructor
        ~ResourceStatsLogFile()
        {
            // This runs on the finalizer thread, so the last few buffered entries are written only
            // if the object gets finalized. File errors inside the lock are swallowed, but the
            // load and directory steps can still throw.
            Flush();
        }
        #endregion // Destructor

        #region Public Methods
        /// <summary>
        /// Add entries to the buffer.
        /// </summary>
        /// <param name="stats">Resource stats to add.</param>
        public void AddResourceBucketStats(IEnumerable<ResourceBucketStat> stats)
        {
            lock (m_BufferedStats)
            {
                m_BufferedStats.AddRange(stats);
                // The flush runs while this lock is held. Flush takes the same lock again, which
                // is allowed because C# locks are re-entrant on the same thread.
                if (m_BufferedStats.Count > this.BufferSize)
                    Flush();
            }
        }
        #endregion // Public Methods

        #region Private Methods
        /// <summary>
        /// Flush buffer to disk.
        /// </summary>
        private void Flush()
        {
            // Load our document if it already exists; else create it.
            XDocument xmlUtil = null;
            if (File.Exists(this.Filename))
            {
                try
                {
                    xmlUtil = XDocument.Load(this.Filename);
                }
                catch (Exception)
                {
                    // The file may be corrupted.  We'll move the file to the side 
                    // and create a new one for sanity.
                    try
                    {
                        // Path.ChangeExtension replaces ".xml" with "._CORRUPT.xml", so
                        // "resource_statistics.xml" becomes "resource_statistics._CORRUPT.xml". A
                        // second corrupt file makes the move throw, because the target already
                        // exists. The inner catch swallows that, and the save below then
                        // overwrites the corrupt log.
                        String corruptFilename = Path.ChangeExtension(this.Filename, "_CORRUPT.xml");
                        File.Move(this.Filename, corruptFilename);
                        xmlUtil = null; // Create new document.
                    }
                    catch (Exception)
                    {
                        // Not sure what's gong on now.
                    }
                }
            }
            if (null == xmlUtil)
            {
                xmlUtil = new XDocument(
                    new XDeclaration("1.0", "utf-8", "yes"),
                    new XElement("ResourceStatBuckets"));
            }
                
            lock (m_BufferedStats)
            {
                String directory = Path.GetDirectoryName(this.Filename);
                if (!String.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                    Directory.CreateDirectory(directory);

                try
                {
                    // Write buffered logs.
                    foreach (ResourceBucketStat stat in m_BufferedStats)
                        xmlUtil.Root.Add(stat.Serialise());

                    // FileMode.Create truncates and rewrites the whole document. The file on disk
                    // always holds every entry loaded plus the new buffer.
                    using (FileStream logfileStream = new FileStream(this.Filename, FileMode.Create, FileAccess.Write))
                    {
                        xmlUtil.Save(logfileStream);
                    }
                    // The buffer is cleared only after a successful save. If the write fails, the
                    // entries stay and are written again on the next flush, together with whatever
                    // was added since.
                    m_BufferedStats.Clear();

                    // Perform rolling logic if necessary.
                    FileInfo fi = new FileInfo(this.Filename);       
                    // Rolling happens after the save, so a rolled file can run past the limit by
                    // one flush's worth of entries. Afterwards the next flush starts a fresh file
                    // under the base name.
                    if (fi.Length >= this.RollingSizeLimit)
                    {
                        String newFilename = Path.GetFileName(this.Filename);
                        // The counter is static and starts at zero in each process. It is shared
                        // by every instance, so names run "name.0.xml", "name.1.xml" and so on
                        // across all logs. A new process starts again at 0, and MoveTo throws if
                        // that name already exists.
                        newFilename = Path.ChangeExtension(newFilename, String.Format("{0}.{1}", 
                            ms_RollingCount++, EXTENSION));
                        String newFilepath = Path.Combine(directory, newFilename);
                        fi.MoveTo(newFilepath);
                    }
                }
                catch (Exception)
                {
                    // There was a problem writing the file.  Not much we can do.
                }
            }
        }
        #endregion // Private Methods
    }

} // LORVIVIO.Pipeline.Services.Platform namespace
