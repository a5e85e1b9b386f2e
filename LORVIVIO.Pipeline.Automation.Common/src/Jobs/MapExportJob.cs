/*
 * Describes a map export job that holds one ExportProcess per source scene file, each given the
 * same export files, source textures and target platforms. The constructor takes the branch's
 * enabled target platforms and picks the network or the local export role. Serialise and
 * Deserialise extend the base Job XML with an ExportProcesses element that holds each process's
 * own XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;
using LORVIVIO.Pipeline.Automation.Common.Export;
using LORVIVIO.Pipeline.Core;

namespace LORVIVIO.Pipeline.Automation.Common.Jobs
{
    /// <summary>
    /// Export of map sections from their 3ds Max files (locally or over the network), one export process per
    /// section.
    /// </summary>
    [DataContract]
    public class MapExportJob : Job, IJob
    {
        #region Properties
        [DataMember]
        public IEnumerable<ExportProcess> ExportProcesses { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public MapExportJob()
            : base()
        {
            // Set here because the base parameterless constructor does not choose a role;
            // deserialisation then overwrites it with the stored role.
            this.Role = CapabilityType.MapExport;
            this.ExportProcesses = new List<ExportProcess>();
        }

        public MapExportJob(IBranch branch, IContentTree tree, IEnumerable<String> dccSourceFilenames, IEnumerable<String> exportFiles,
            IEnumerable<String> sourceTextures, bool network)
            : base(branch, network ? CapabilityType.MapExportNetwork : CapabilityType.MapExport)
        {
            // Without a branch the platform list is empty; the list is built once and shared by
            // every process.
            IEnumerable<LORVIVIO.Platform.Platform> platforms = (null != branch) ?
                branch.Targets.Where(t => t.Value.Enabled).Select(t => t.Key).ToList() : new List<LORVIVIO.Platform.Platform>();
            // Example: three source files give three processes, all with identical export files,
            // textures and platforms.
            this.ExportProcesses = dccSourceFilenames.Select(dcc => new ExportProcess(dcc, exportFiles, sourceTextures, platforms)).ToList();
        }
        #endregion // Constructor(s)

        #region Serialisation
        public override XElement Serialise()
        {
            XElement xmlJob = base.Serialise();
            xmlJob.Add(new XElement("ExportProcesses", this.ExportProcesses.Select(p => p.Serialise())));
            return (xmlJob);
        }

        public override bool Deserialise(XElement xmlJobElem)
        {
            bool success = base.Deserialise(xmlJobElem);
            try
            {
                List<ExportProcess> processes = new List<ExportProcess>();
                XElement xmlProcesses = xmlJobElem.Element("ExportProcesses");
                if (null != xmlProcesses)
                {
                    foreach (XElement xmlProcess in xmlProcesses.Elements())
                    {
                        ExportProcess process = new ExportProcess();
                        // Every process is kept even if its own read fails. One failure makes the
                        // whole result false, as does a failed base read, though the processes are
                        // still loaded.
                        success &= process.Deserialise(xmlProcess);
                        processes.Add(process);
                    }
                }
                this.ExportProcesses = processes;
            }
            catch (Exception ex)
            {
                Log.Log__Exception(ex, "Error deserialising map export job.");
                success = false;
            }
            return (success);
        }
        #endregion // Serialisation
    } // MapExportJob
} // LORVIVIO.Pipeline.Automation.Common.Jobs namespace
