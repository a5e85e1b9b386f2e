/*
 * Adds files to a zip archive through the pipeline Zip service. If the archive is missing, it logs
 * a warning and creates it from the files alone. Otherwise it pairs each file with the destination
 * at the same index and patches.
 */
using System;
using System.Collections.Generic;
using Ionic.Zip;
using LORVIVIO.Base.Collections;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Pipeline.Services;
using System.IO;

namespace LORVIVIO.MaxUtils
{
    public static class Zip
    {
        public static bool Patch(IBranch branch, String filename, String[] files, String[] destination)
        {
            if (!File.Exists(filename))
            {
                Log.StaticLog.Warning("File {0} does not exist, creating new.", filename);
                // The destination array is not consulted on this path.
                return LORVIVIO.Pipeline.Services.Zip.Create(branch, filename, files);
            }
            else
            {
                List<Pair<String, String>> l = new List<Pair<String, String>>();
                int destinationIndex = 0;
                foreach (String file in files)
                {
                    // Only too few destinations fails, e.g. three files and two destinations
                    // returns false before patching; surplus destinations are ignored.
                    if (destinationIndex >= destination.Length)
                    {
                        Log.StaticLog.Error("file list and destination list not equal in length.");
                        return false;
                    }
                    else
                    {
                        String dest = destination[destinationIndex++];
                        l.Add(new Pair<String, String>(file, dest));
                    }
                }
                return LORVIVIO.Pipeline.Services.Zip.Patch(branch, filename, l);
            }
        }
    }
}
