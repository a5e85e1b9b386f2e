/*
 * Loads test session results from stats files on disk and sends them to the stats server through a
 * CaptureClient built on the injected server. Changelist stats come from one file and are tagged
 * with a changelist number, either passed in or taken as the highest changelist in a modifications
 * XML file. Perf stats merge all sessions that share the highest build number among the files
 * matching a wildcard. Both paths set the level name and build configuration on the session before
 * sending, and log an error instead of sending when no session was loaded.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Remoting.Channels;
using System.Xml.Linq;
using System.Xml.XPath;
using LORVIVIO.Model.Statistics.Captures;
using LORVIVIO.Statistics.Client.ServiceClients;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Base.Logging;
using System.Linq;
using LORVIVIO.Statistics.Common;

namespace LORVIVIO.Statistics.Client.Common
{
    /// <summary>
    /// Service that loads capture stats from file and syncs them with the
    /// stats db.
    /// </summary>
    public class CaptureStatSyncService
    {
        #region Member Data
        /// <summary>
        /// Stored unchanged by the constructor and handed to each CaptureClient created for a sync.
        /// </summary>
        protected IServer m_server = null;
        #endregion // Member Data

        #region Constructor(s)
        public CaptureStatSyncService(IServer server)
        {
            m_server = server;
        }
        #endregion //Contructor(s)

        #region Public Operators
        public void SyncChangelistStats(String statFile, UInt32 changelist, String level, BuildConfig buildConfig)
        {
            Log.Log__Message("Populating changelist capture stats for cl {0} from file {1}", changelist, statFile);

            TestSession testSession = LoadTestSession(statFile);

            if (testSession != null)
            {
                testSession.LevelName = level;
                testSession.BuildConfig = buildConfig.ToString();

                using (CaptureClient client = new CaptureClient(m_server))
                {
                    client.CreateChangelistStats(changelist.ToString(), testSession);
                }
            }
            else
            {
                Log.Log__Error("Population Failed as a valid test session object was not created.");
            }
        }

        /// <summary>
        /// Takes the changelist from modsFile; when that yields 0 (no file, or no qualifying
        /// modification), nothing is synced and nothing is logged.
        /// </summary>
        public void  SyncChangelistStats(String statFile, String modsFile, String level, BuildConfig buildConfig)
        {
            UInt32 changelist = GetMaxChangelistNumber(modsFile);
            if (changelist != 0)
            {
                SyncChangelistStats(statFile, changelist, level, buildConfig);
            }
        }

        public void SyncPerfStats(String wildcard, String level, BuildConfig buildConfig)
        {
            String directory = Path.GetDirectoryName(wildcard);
            String filter = Path.GetFileName(wildcard);

            // Searches all subdirectories; the result holds file paths matching the filter, not
            // directories.
            String[] testResultDirectories = Directory.GetFiles(directory, filter, SearchOption.AllDirectories);

            // Starting at float.MinValue lets the first loaded session set the highest build.
            float highestBuildVersion = float.MinValue;
            List<TestSession> sessionsList = new List<TestSession>();
            
            // Load up the test sessions
            foreach (String statFile in testResultDirectories.Where(n => File.Exists(n)))
            {
                TestSession testSession = LoadTestSession(statFile);
                if (testSession == null)
                {
                    continue;
                }
                // Parsing with the invariant culture reads "1.5" the same on any machine locale; a
                // Build that isn't a number throws out of this method, since no catch surrounds
                // it.
                float number = float.Parse(testSession.Build, CultureInfo.InvariantCulture);
                Log.Log__Message("{0} {1}", statFile, number);

                // Example: files with builds 2.0, 3.0, 3.0 in that order give list [2.0], then
                // cleared to [first 3.0], then [first 3.0, second 3.0], with the highest at 3.0.
                if (number > highestBuildVersion)
                {
                    sessionsList.Clear();
                    highestBuildVersion = number;
                }

                if (number == highestBuildVersion)
                {
                    sessionsList.Add(testSession);
                }
            }


            Log.Log__Message("Highest Build Version is {0}", highestBuildVersion);

            // Only include those that are the highest build version
            TestSession highest = sessionsList.Any() ? new TestSession(sessionsList) : null;

            // highest is null only when no file produced a session.
            if (highest != null)
            {
                highest.LevelName = level;
                highest.BuildConfig = buildConfig.ToString();

                using (CaptureClient client = new CaptureClient(m_server))
                {
                    client.CreatePerfStats(highest);
                }
            }
            else
            {
                Log.Log__Error("Population Failed as a valid test session object was not created.");
            }
        } 
        #endregion // Public Operators

        #region Private Functions
        /// <summary>
        /// Returns null when the file is absent or opening or parsing it throws; the exception is
        /// logged here, so callers only need to check for null. The file's last write time is
        /// passed to the session along with the stream.
        /// </summary>
        private TestSession LoadTestSession(string statFile)
        {
            TestSession testSession = null;

            if (File.Exists(statFile))
            {
                try
                {
                    DateTime lastModified = File.GetLastWriteTime(statFile);
                    using (FileStream inputStream = File.OpenRead(statFile))
                    {
                        testSession = new TestSession(inputStream, lastModified);
                    }
                }
                catch (Exception ex)
                {
                    Log.Log__Exception(ex, "Unexpected exception while loading up test session from stats.xml file.");
                }
            }

            return testSession;
        }

        /// <summary>
        /// Gathers Modification elements, skipping those by "builduser" and any equal to one
        /// already kept. XDocument.Load sits outside any try, so a malformed file throws to the
        /// caller.
        /// </summary>
        private UInt32 GetMaxChangelistNumber(String filepath)
        {
            IList<ModificationInfo> mods = new List<ModificationInfo>();

            if (File.Exists(filepath))
            {
                XDocument doc = XDocument.Load(filepath);
                ModificationInfo mod;

                foreach (XElement el in doc.XPathSelectElements("//ArrayOfModification/Modification"))
                {
                    mod = new ModificationInfo(el);
                    if (mod.Username != "builduser" && !mods.Contains(mod))
                    {
                        mods.Add(mod);
                    }
                }
            }

            // Example: kept changelists 100, 250 and 180 give 250; no kept modifications give 0,
            // which the caller treats as nothing to sync.
            return mods.Any() ? mods.Max(item => item.Changelist) : 0;
        } 
        #endregion // Private Functions
    } // CaptureStatSyncService
}
