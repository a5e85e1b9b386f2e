/*
 * Turns the scenes of a map metadata serialiser task into ITYP and IMAP metadata files and one
 * manifest additions XML document. Both controller methods load the scenes through LoadScenes,
 * create the output directory, build an asset file and split the list of non-serialised time cycle
 * types. Each scene then goes through an ITYP serialiser and then an IMAP serialiser, which share
 * an interior name map and the ITYP containers. ProcessMap writes each scene's pair at once, while
 * ProcessMapMerge only processes them, hands the pairs to the merge-split controller and writes
 * what it returns. Manifest data from every serialiser collects in one XDocument that
 * SaveManifestAdditions writes last.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Configuration;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.MapExportMetadata.MergeSplit_GTA5_NG;
using LORVIVIO.Pipeline.Services.Metadata;
using LORVIVIO.SceneXml;
using LORVIVIO.SceneXml.MapExport;
using LORVIVIO.SceneXml.MapExport.AssetCombine;
using LORVIVIO.SceneXml.MapExport.Project.GTA5_NG;

namespace LORVIVIO.Pipeline.MapExportMetadata
{

    /// <summary>
    /// Writes the ITYP (archetype) and IMAP (entity) metadata of map sections, and the manifest
    /// additions that name their dependencies, from the tasks of a map metadata serialiser
    /// configuration.
    /// </summary>
    internal static class MetadataSerialiser
    {
        #region Constants
        private static readonly String LOG_CTX = "Map Metadata";
        private static readonly String ITYP_EXTENSION = ".ityp";
        /// <summary>
        /// Root element name of the manifest additions document that each controller method starts
        /// empty and fills.
        /// </summary>
        private static readonly String MANIFEST_ROOT = "ManifestData";
        #endregion // Constants

        #region Controller Methods
        /// <summary>
        /// Serialise each scene of the task into its own ITYP and IMAP files.
        /// </summary>
        internal static bool ProcessMap(IUniversalLog log, IBranch branch, IContentTree tree, MapMetadataSerialiserOptions options,
            MapMetadataSerialiserTask task, SceneCollection sceneCollection)
        {
            Scene[] scenes;
            // LoadScenes stops at the first input it cannot load, so nothing is written unless
            // every scene loads.
            if (!LoadScenes(log, task, sceneCollection, out scenes))
                return (false);

            // The serialisers write into this directory, so it must exist before the loop; an
            // existing directory is left as it is.
            Directory.CreateDirectory(task.OutputDirectory);
            // Falls back to an empty asset file, so the ITYP serialisers get an instance even when
            // the task has no asset combine document.
            AssetFile assetFile = LoadAssetFile(branch, task);
            String[] nonSerialisedTimeCycleTypes = SplitList(options.NonSerialisedTimeCycleTypes);
            // Worked out once and given to the IMAP serialiser of every scene.
            IEnumerable<ManifestDependency> manifestDependencies = GetManifestDependencies(task);
            XDocument manifestAdditions = new XDocument(new XElement(MANIFEST_ROOT));

            foreach (Scene scene in scenes)
            {
                // Both output names come from the scene file's base name, so "maps/foo.xml" gives
                // "foo.ityp" and "foo" plus the IMAP extension.
                String name = Path.GetFileNameWithoutExtension(scene.Filename);
                // A new map for each scene, shared by that scene's ITYP and IMAP serialisers, so
                // the ITYP side must run first.
                InteriorContainerNameMap interiorNameMap = new InteriorContainerNameMap();

                // Stays null when archetypes are not exported; the IMAP serialiser then receives
                // null containers through the ?. operators.
                SceneSerialiserITYP itypSerialiser = null;
                if (task.ExportArchetypes)
                {
                    String itypPathname = Path.Combine(task.OutputDirectory, name + ITYP_EXTENSION);
                    itypSerialiser = new SceneSerialiserITYP(branch, new[] { scene }, true, assetFile, interiorNameMap,
                        task.AudioCollisionMapPathname, null);
                    // Process must run before Serialise; the || stops at a failed Process, and
                    // files of scenes already done stay on disk when a later scene fails.
                    if (!itypSerialiser.Process(itypPathname) || !itypSerialiser.Serialise(itypPathname))
                    {
                        log.ErrorCtx(LOG_CTX, "ITYP serialisation of '{0}' failed.", scene.Filename);
                        return (false);
                    }
                    itypSerialiser.WriteManifestData(manifestAdditions, task.ForceITYPDependencies);
                }

                if (task.ExportEntities)
                {
                    String imapPathname = Path.Combine(task.OutputDirectory, name + IMAPFile.Extension);
                    SceneSerialiserIMAP imapSerialiser = new SceneSerialiserIMAP(branch, new[] { scene },
                        itypSerialiser?.Container, itypSerialiser?.StreamedContainer, task.OutputDirectory, task.OutputDirectory,
                        interiorNameMap, nonSerialisedTimeCycleTypes);
                    // Same Process-then-Serialise order as the ITYP step.
                    if (!imapSerialiser.Process(imapPathname) || !imapSerialiser.Serialise(imapPathname))
                    {
                        log.ErrorCtx(LOG_CTX, "IMAP serialisation of '{0}' failed.", scene.Filename);
                        return (false);
                    }
                    imapSerialiser.WriteManifestData(manifestAdditions, manifestDependencies);
                }
            }

            // Reached only when every scene succeeded, so a failed run writes no manifest
            // additions.
            return (SaveManifestAdditions(log, task, manifestAdditions));
        }

        /// <summary>
        /// Merge the archetypes of all the task's scenes into shared ITYP files (splitting the
        /// ones that are too large), point the scenes' IMAP files at them and write both.
        /// </summary>
        internal static bool ProcessMapMerge(IUniversalLog log, IBranch branch, IContentTree tree, MapMetadataSerialiserOptions options,
            MapMetadataSerialiserMergeTask task, SceneCollection sceneCollection)
        {
            Scene[] scenes;
            if (!LoadScenes(log, task, sceneCollection, out scenes))
                return (false);
            // Unlike ProcessMap, which would write an empty manifest for a task with no inputs, a
            // merge with no scenes is an error.
            if (0 == scenes.Length)
            {
                log.ErrorCtx(LOG_CTX, "Merge task '{0}' has no scenes.", task.Name);
                return (false);
            }

            Directory.CreateDirectory(task.OutputDirectory);
            AssetFile assetFile = LoadAssetFile(branch, task);
            String[] nonSerialisedTimeCycleTypes = SplitList(options.NonSerialisedTimeCycleTypes);
            List<MergeSplitInputNode> inputNodes = new List<MergeSplitInputNode>();
            foreach (Scene scene in scenes)
            {
                String name = Path.GetFileNameWithoutExtension(scene.Filename);
                InteriorContainerNameMap interiorNameMap = new InteriorContainerNameMap();
                String itypPathname = Path.Combine(task.OutputDirectory, name + ITYP_EXTENSION);
                SceneSerialiserITYP itypSerialiser = new SceneSerialiserITYP(branch, new[] { scene }, true, assetFile, interiorNameMap,
                    task.AudioCollisionMapPathname, null);
                // Only processed here; writing waits until the merge-split has regrouped the
                // archetypes.
                if (!itypSerialiser.Process(itypPathname))
                {
                    log.ErrorCtx(LOG_CTX, "ITYP processing of '{0}' failed.", scene.Filename);
                    return (false);
                }
                // The ITYP containers exist once processed; the IMAP depends on those.
                String imapPathname = Path.Combine(task.OutputDirectory, name + IMAPFile.Extension);
                SceneSerialiserIMAP imapSerialiser = new SceneSerialiserIMAP(branch, new[] { scene },
                    itypSerialiser.Container, itypSerialiser.StreamedContainer, task.OutputDirectory, task.OutputDirectory,
                    interiorNameMap, nonSerialisedTimeCycleTypes);
                // The IMAP is processed against this scene's own containers before the merge
                // changes where its archetypes live.
                if (!imapSerialiser.Process(imapPathname))
                {
                    log.ErrorCtx(LOG_CTX, "Metadata processing of '{0}' failed.", scene.Filename);
                    return (false);
                }
                // Each pair keeps its serialisers and pathnames so the merge-split controller can
                // rework them together.
                inputNodes.Add(new MergeSplitInputNode(new ITYPSerialiserNode(itypSerialiser, itypPathname),
                    new IMAPSerialiserNode(imapSerialiser, imapPathname)));
            }

            MergeSplitOutputNode output = ITYPMergeSplitController.MergeSplit(log, branch, task.Name, task.OutputDirectory, inputNodes, null);
            XDocument manifestAdditions = new XDocument(new XElement(MANIFEST_ROOT));
            // The merged container is written first, then each ITYP node and then the IMAP nodes,
            // each adding its manifest data to the same document.
            output.ITYPContainerBuilder.Serialise();
            output.ITYPContainerBuilder.WriteManifestData(manifestAdditions);
            foreach (ITYPSerialiserNode lodNode in output.ITYPSerialiserNodes)
            {
                lodNode.Serialise();
                lodNode.WriteManifestData(manifestAdditions);
            }
            // The task's extra IMAP dependencies are attached only to the IMAP nodes.
            IEnumerable<ManifestDependency> manifestDependencies = GetManifestDependencies(task);
            foreach (IMAPSerialiserNode imapNode in output.IMAPSerialiserNodes)
            {
                imapNode.Serialise();
                imapNode.WriteManifestData(manifestAdditions, manifestDependencies);
            }

            return (SaveManifestAdditions(log, task, manifestAdditions));
        }
        #endregion // Controller Methods

        #region Private Methods
        /// <summary>
        /// Load the task's scenes through the scene collection; false (and an error) if one is
        /// missing.
        /// </summary>
        private static bool LoadScenes(IUniversalLog log, MapMetadataSerialiserTaskBase task, SceneCollection sceneCollection, out Scene[] scenes)
        {
            List<Scene> loaded = new List<Scene>();
            foreach (String input in task.Inputs)
            {
                // The existence check keeps missing files away from LoadScene; a missing file and
                // a failed load both give null here.
                Scene scene = File.Exists(input) ? sceneCollection.LoadScene(input) : null;
                if (null == scene)
                {
                    log.ErrorCtx(LOG_CTX, "Unable to load SceneXml '{0}' for task '{1}'.", input, task.Name);
                    // On failure the out array is null, so callers must check the return value
                    // before using it.
                    scenes = null;
                    return (false);
                }
                loaded.Add(scene);
            }
            // Scenes keep the order of task.Inputs.
            scenes = loaded.ToArray();
            return (true);
        }

        /// <summary>
        /// The asset combine document of the task, or an empty asset file when it has none.
        /// </summary>
        private static AssetFile LoadAssetFile(IBranch branch, MapMetadataSerialiserTaskBase task)
        {
            // Both a pathname and an existing file are needed; otherwise an empty asset file is
            // used.
            if (!String.IsNullOrEmpty(task.AssetCombineDocumentPathname) && File.Exists(task.AssetCombineDocumentPathname))
                return (new AssetFile(branch, task.AssetCombineDocumentPathname));
            return (new AssetFile(branch));
        }

        /// <summary>
        /// The task's additional IMAP files (a directory contributes the files its filter matches).
        /// </summary>
        private static IEnumerable<ManifestDependency> GetManifestDependencies(MapMetadataSerialiserTaskBase task)
        {
            List<ManifestDependency> dependencies = new List<ManifestDependency>();
            foreach (MapMetadataSerialiserManifestDependency dependency in task.ManifestDependencies)
            {
                // With a filter, IMAPPath is a directory and each matching file counts, and a
                // missing directory gives none; without one, IMAPPath itself is the single file.
                // For example, filter "*.imap" over a directory holding a.imap and b.imap gives
                // dependencies "a" and "b".
                IEnumerable<String> imapFiles = (null != dependency.Filter) ?
                    (Directory.Exists(dependency.IMAPPath) ? Directory.GetFiles(dependency.IMAPPath, dependency.Filter) : new String[0]) :
                    new[] { dependency.IMAPPath };
                // Only the base name is kept; the interior flag is copied from the task entry.
                dependencies.AddRange(imapFiles.Select(f => new ManifestDependency(Path.GetFileNameWithoutExtension(f), null, dependency.IsInterior)));
            }
            return (dependencies);
        }

        /// <summary>
        /// Splits on commas and semicolons and trims each entry, so "A, B;C" gives A, B and C, and
        /// a null list gives an empty array.
        /// </summary>
        private static String[] SplitList(String list)
        {
            return (list ?? String.Empty).Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToArray();
        }

        private static bool SaveManifestAdditions(IUniversalLog log, MapMetadataSerialiserTaskBase task, XDocument manifestAdditions)
        {
            // No pathname means there is nothing to save, and that counts as success.
            if (String.IsNullOrEmpty(task.MapExportAdditionsPathname))
                return (true);
            try
            {
                // GetFullPath gives a bare file name a directory, so GetDirectoryName does not
                // return an empty path here.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(task.MapExportAdditionsPathname)));
                manifestAdditions.Save(task.MapExportAdditionsPathname);
                return (true);
            }
            catch (IOException ex)
            {
                // Only IOException is turned into a logged false; other exceptions pass to the
                // caller.
                log.ToolExceptionCtx(LOG_CTX, ex, "Unable to write manifest additions '{0}'.", task.MapExportAdditionsPathname);
                return (false);
            }
        }
        #endregion // Private Methods
    }

} // LORVIVIO.Pipeline.MapExportMetadata namespace
