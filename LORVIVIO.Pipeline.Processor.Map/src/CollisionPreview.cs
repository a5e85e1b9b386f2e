/*
 * Expands one collision preview process into one Collision processor process per File input, then
 * marks the original Skipped. For each unprocessed collision file, it walks the content tree from
 * the file to its export zip and scene XML. It also adds scene XMLs from the other export zips
 * that feed the same processed zip. All of these are recorded as the numbered parameters
 * Collision.BuildBoundsProcessorConfig reads. Every built process shares the preview output
 * directory but gets its own manifest file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Platform;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Core.Attributes;
using LORVIVIO.Pipeline.Services;
using File = LORVIVIO.Pipeline.Content.File;
using Directory = LORVIVIO.Pipeline.Content.Directory;

namespace LORVIVIO.Pipeline.Processor.Map
{
    /// <summary>
    /// Map collision preview processor stage.
    /// </summary>
    [Export(typeof(IProcessor))]
    [ProcessorFlags(ProcessorFlags.None)]
    public class CollisionPreview :
        ProcessorBase,
        IProcessor
    {
        #region Constants
        private static readonly string description_ = "Map Collision Preview Processor";
        #endregion // Constants

        #region Constructor(s)
        public CollisionPreview()
            : base(description_)
        {
        }
        #endregion // Constructor(s)

        #region IProcessor Methods
        public override bool Prebuild(IEngineParameters param, IProcess process,
            IProcessorCollection processors, IContentTree owner,
            out IEnumerable<IContentNode> syncDependencies,
            out IEnumerable<IProcess> resultantProcesses)
        {
            bool success = true;
            List<IProcess> outputProcesses = new List<IProcess>();

            ContentTreeHelper helper = new ContentTreeHelper(process.Owner);
            // Only File inputs drive process creation; other input node types are ignored.
            File[] unprocessedCollisions = process.Inputs.OfType<File>().ToArray();
            IFilesystemNode previewDirectory = (IFilesystemNode)process.Outputs.First();

            foreach (File unprocessedCollision in unprocessedCollisions)
            {
                // Each process built here gets its own manifest path, keyed on the collision file.
                String processedTracker = Path.Combine(param.Branch.Project.Cache, param.Branch.Name, "manifest", process.Outputs.First().Name, Path.GetFileNameWithoutExtension(unprocessedCollision.AbsolutePath), "BoundsProcessorAdditions.xml");

                // The Collision processor is matched by its full name, ignoring case, so the built
                // processes are later prepared by Collision.
                IProcessor collisionProcessor = processors.FirstOrDefault(p =>
                    "LORVIVIO.Pipeline.Processor.Map.Collision".Equals(p.Name, StringComparison.OrdinalIgnoreCase));
                ProcessBuilder builder = new ProcessBuilder(collisionProcessor, owner);
                
                IContentNode exportZipNode = helper.GetExportZipNodeFromUnprocessedCollisionNode(unprocessedCollision);
                IContentNode sceneXmlNode = helper.GetSceneXmlNodeFromExportZipNode(exportZipNode);
                // Index 0 pairs the collision file with its own scene XML. Only index 0 gets an
                // unprocessed bounds parameter; later indices carry a scene XML only.
                int inputPairCount = 0;

                // Add the unprocessed collision to the process input.
                builder.Inputs.Add(unprocessedCollision);
                String unprocessedCollisionParam = String.Format("{0}{1}",
                    Consts.Collision_UnprocessedBoundsZipParameterPrefix, inputPairCount);
                builder.Parameters.Add(unprocessedCollisionParam, unprocessedCollision.AbsolutePath);

                // Add the corresponding scene xml to the process.
                builder.Inputs.Add(sceneXmlNode);
                String sceneXmlParam = String.Format("{0}{1}",
                    Consts.Collision_SceneXmlParameterPrefix, inputPairCount);
                builder.Parameters.Add(sceneXmlParam, ((IFilesystemNode)sceneXmlNode).AbsolutePath);
                inputPairCount++;

                // Add the corresponding extra scene xml files to the process.
                IContentNode processedZipNode = helper.GetProcessedZipNodeFromExportZipNode(exportZipNode);
                // The export zip already used is excluded, so its scene XML is not listed twice.
                // If a processed zip is built from A, B and C and the export zip is A, then B and
                // C add scene XMLs at indices 1 and 2.
                IContentNode[] subZipNodes = helper.GetAllInputsForNode(processedZipNode).Where(node => node != exportZipNode).ToArray();
                foreach (IContentNode subZipNode in subZipNodes)
                {
                    IContentNode subSceneXmlNode = helper.GetSceneXmlNodeFromExportZipNode(subZipNode);
                    builder.Inputs.Add(subSceneXmlNode);
                    String subSceneXmlParam = String.Format("{0}{1}",
                        Consts.Collision_SceneXmlParameterPrefix, inputPairCount++);
                    builder.Parameters.Add(subSceneXmlParam, ((IFilesystemNode)subSceneXmlNode).AbsolutePath);
                }

                // The preview directory is created on disk during prebuild, before any built
                // process runs.
                if (!System.IO.Directory.Exists(previewDirectory.AbsolutePath))
                {
                    System.IO.Directory.CreateDirectory(previewDirectory.AbsolutePath);
                }

                // Add the combined output directory and preview output manifest
                // as the output of this pipeline preview process.
                Directory combinedCollisionDir = (Directory)owner.CreateDirectory(previewDirectory.AbsolutePath);
                builder.Outputs.Add(combinedCollisionDir);
                // The manifest path is passed both as a parameter, read by Collision, and as a
                // tracked output file.
                builder.Parameters.Add(LORVIVIO.Pipeline.Processor.Map.Consts.Collision_ManifestAdditionsPathnameParameterName, processedTracker);
                builder.Outputs.Add(owner.CreateFile(processedTracker));

                outputProcesses.Add(builder.ToProcess());
            }
            syncDependencies = new List<IContentNode>();
            resultantProcesses = outputProcesses;
            // The original preview process is skipped, so only the processes built above do any
            // work.
            process.State = ProcessState.Skipped;
            
            return (success);
        }
        #endregion // IProcessor Methods
    }
}
