using System;
using System.Collections.Generic;
using System.Linq;
using P4API;

namespace LORVIVIO.Pipeline.Automation.Common.Utils
{
    /// <summary>
    /// Functions the map network export shares between the job factory and the job processor.
    /// </summary>
    public static class CommonFuncs
    {
        /// <summary>
        /// Name of the zip holding the files of the changelist sent with a network export.
        /// </summary>
        public static readonly String _networkExportChangelistFilesZip = "network_export_changelist_files.zip";

        /// <summary>
        /// The textures the user has opened locally (edited or added, not yet submitted), which a network export
        /// must send along as the worker cannot sync them.
        /// </summary>
        public static List<String> GetTexturesRequiredToSend(P4Connection p4, List<String> textures)
        {
            List<String> required = new List<String>();
            if (null == p4 || !textures.Any())
                return (required);
            P4RecordSet opened = p4.Run("opened", textures.ToArray());
            foreach (P4Record record in opened)
            {
                String clientFile = record["clientFile"];
                String match = textures.FirstOrDefault(t => String.Equals(t.Replace('\\', '/'), (clientFile ?? String.Empty).Replace('\\', '/'), StringComparison.OrdinalIgnoreCase))
                    ?? textures.FirstOrDefault(t => String.Equals(t, record["depotFile"], StringComparison.OrdinalIgnoreCase));
                if (null != match && !required.Contains(match))
                    required.Add(match);
            }
            return (required);
        }
    } // CommonFuncs
} // LORVIVIO.Pipeline.Automation.Common.Utils namespace
