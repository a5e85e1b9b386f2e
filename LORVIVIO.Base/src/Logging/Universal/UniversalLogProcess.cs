/*
 * Works out the path of a session's XML log file, named after the folder holding a given local log
 * file, or placed in the temp folder when none is given.
 */
using System;
using System.IO;
using SC = System.Collections.Generic;

namespace LORVIVIO.Base.Logging.Universal
{
    class UniversalLogProcess
    {
        public UniversalLogProcess(string folder, string context)
        {
        }

        private string GetGlobalLogFile(string localLogFilePath)
        {
            string logFileBaseDirectory = ((localLogFilePath!=string.Empty) ? Path.GetDirectoryName(localLogFilePath) : Path.GetTempPath());
            string logBaseFilename = "temp";
            if (localLogFilePath != string.Empty)
            {
                // For C:\logs\run.log the directory C:\logs splits to its last folder "logs",
                // giving C:\logs\logs_unilog.xml.
                string[] foldersInPath = logFileBaseDirectory.Split(Path.DirectorySeparatorChar);
                logBaseFilename = foldersInPath[foldersInPath.Length - 1];
            }

            // make this tool session's log file.
            return Path.Combine(logFileBaseDirectory, logBaseFilename + "_unilog.xml");
        }

    }
}
