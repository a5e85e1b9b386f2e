/*
 * Drives one bounds processing task from start to finish. It loads the task's scene XML files and
 * any extra IMAP files, then extracts collision data. It hands that data to the map section,
 * interior or props processor, chosen from the inputs' scene types. Each processor writes into the
 * output directory, and the map section and interior paths also add entries to a shared manifest
 * builder, which is saved afterwards. Scenes are then unloaded and, when archiving is enabled,
 * loose output files and subdirectories are packed into zips and removed. PrepareOutputDirectory
 * empties the output directory, so calling it first leaves only this run's files to be archived.
 */
using System;
using System.Collections.Generic;
using System.IO;
using File = System.IO.File;
using Directory = System.IO.Directory;
using System.Linq;
using Ionic.Zip;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Math;
using LORVIVIO.Base.Profiling;
using LORVIVIO.Bounds;
using LORVIVIO.Pipeline.BoundsProcessor.Manifest;
using LORVIVIO.Pipeline.BoundsProcessor.SceneXml;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Services.BoundsProcessor;
using LORVIVIO.SceneXml;
using LORVIVIO.SceneXml.MapExport;
using LORVIVIO.SceneXml.MapExport.Project.GTA5_NG;

namespace LORVIVIO.Pipeline.BoundsProcessor
{
    internal static class BoundsProcessor
    {
        #region Constants

        /// <summary>
        /// The possible content types that the bounds processor supports.
        /// </summary>
        private enum ContentType
        {
            /// <summary>
            /// Outside map section content, i.e. the world.
            /// </summary>
            MapSection,

            /// <summary>
            /// Scene content found in interiors.
            /// </summary>
            Interior,

            /// <summary>
            /// Props libraries.
            /// </summary>
            Prop,

            /// <summary>
            /// Unsupport content, i.e. could be new content type or something
            /// that's not really supported.
            /// </summary>
            Unsupported
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Only index 0 of inputDirectories and drawableLists is read, and props read only
        /// boundsZipPathnames[0], so these arrays must be non-empty for the chosen path or indexing
        /// throws IndexOutOfRangeException; later entries are ignored.
        /// </summary>
        internal static void ProcessMap(CommandOptions options, BoundsProcessorTask task, 
            SceneCollection sceneCollection, String[] sceneXmlPathnames, 
            String[] boundsZipPathnames, String[] inputDirectories,
            String[] drawableLists, String[] additionalImaps,
            String outputDirectory, ContentTreeHelper contentTreeHelper)
        {
            ITask processMapTask = Profiling.TheProfiler.StartTask("ProcessMap()");

            ITask loadScenesTask = Profiling.TheProfiler.StartTask("Load scene data");
            // Select is lazy, so the scenes are actually loaded by the ToArray call below, inside
            // the load-scenes profiling task.
            IEnumerable<Scene> scenes = sceneXmlPathnames.Select(
                sceneXmlPathname => sceneCollection.LoadScene(sceneXmlPathname));
            Scene[] rootScenes = scenes.ToArray();

            // Determine if we're dealing with a prop scene (from raw props.xml export
            // for Social Club bundles) or a normal map section/interior.
            ContentType contentType = DetermineContentType(task);
            Profiling.TheProfiler.StopTask(loadScenesTask);

            // BoundsLoader is configured through static properties, so the scene collection and
            // branch must be set before any processor loads bounds through it, and they persist
            // across calls.
            BoundsLoader.SceneCollection = sceneCollection;
            BoundsLoader.Branch = options.Branch;
            
            List<IMAPFile> imapFiles = new List<IMAPFile>();
            foreach (String imapFile in additionalImaps)
            {
                IMAPFile imap = IMAPFile.Load(imapFile, sceneCollection);
                // A missing IMAP aborts the whole run before any collision data is extracted or
                // output is written.
                if (imap == null)
                    throw new InvalidDataFormatException(String.Format("Unable to find imap file {0}.", imapFile));

                imapFiles.Add(imap);
            }

            // Extract our scene data we need to process.
            ITask getCollisionDataTask = Profiling.TheProfiler.StartTask("GetCollisionData()");
            // The root scenes and extra IMAPs are reduced to one CollisionData, whose collision
            // objects, RSRef objects to bake and Milo objects are what the processors below read.
            CollisionData collisionData = SceneXmlUtilities.GetCollisionData(rootScenes, imapFiles, contentTreeHelper);
            Profiling.TheProfiler.StopTask(getCollisionDataTask);
            
            // Create the manifest information for this bounds output.
            ManifestDataBuilder manifestDataBuilder = new ManifestDataBuilder();

            // Determine what type of scene we're dealing with; which determines
            // the processor(s) used.
            if (contentType == ContentType.MapSection)
            {
                // Map sections receive every bounds zip plus the root scenes; Unsupported content
                // matches no branch, so no processor runs and the builder is saved with nothing
                // added by this run.
                ProcessMapSectionScene(task, collisionData, boundsZipPathnames,
                    outputDirectory, inputDirectories[0], drawableLists[0], rootScenes, 
                    manifestDataBuilder, options.Project);
            }
            else if (contentType == ContentType.Interior)
            {
                ProcessInteriorScene(task, collisionData, boundsZipPathnames, 
                    outputDirectory, inputDirectories[0], drawableLists[0], 
                    manifestDataBuilder, options.Project);
            }
            else if (contentType == ContentType.Prop)
            {
                // The props path never calls GetManifestData, so props add no entries to the saved
                // manifest.
                ProcessPropScene(task, collisionData, boundsZipPathnames[0],
                    outputDirectory, inputDirectories[0], drawableLists[0],
                    manifestDataBuilder, options.Project);
            }

            // Save the manifest out.
            String manifestAdditionsPathname = task.Output.ManifestAdditionsPathname;
            manifestDataBuilder.Save(manifestAdditionsPathname);

            // Scenes are unloaded by the same pathnames used to load them, only after processing
            // and the manifest save are finished.
            foreach (String sceneXmlPathname in sceneXmlPathnames)
                sceneCollection.UnloadScene(sceneXmlPathname);

            // Ensure memory is now cleaned up.
            GC.Collect();

            // Package the result up into zip files (BoundsProcessorConfig.Options.ArchiveOutput)
            if (Config.TheConfig.Options.ArchiveOutput)
            {
                // The project's map prefix is prepended to each archived directory name but not to
                // loose file names.
                String mapPrefix = MapAsset.GetMapProjectPrefix(options.Project);
                foreach (String file in Directory.GetFiles(outputDirectory))
                {
                    // Existing archives are skipped so they are not wrapped in a second zip.
                    if (file.EndsWith(".ibn.zip") || file.EndsWith(".ibd.zip"))
                        continue;

                    // Example: out/foo.bnd becomes out/foo.ibn.zip, because ChangeExtension
                    // replaces only the last extension.
                    String zipFile = Path.ChangeExtension(file, ".ibn.zip");
                    using (ZipFile zip = new ZipFile())
                    {
                        // An empty directory path in the archive stores the file at the zip root.
                        zip.AddFile(file, "");
                        zip.Save(zipFile);
                    }
                    // Each loose file is deleted once its zip is saved, leaving only archives at
                    // the top level.
                    File.Delete(file);
                }
                // Each subdirectory, such as the per-group folders the props processor creates,
                // becomes one .ibd.zip placed beside it.
                foreach (String directory in Directory.GetDirectories(outputDirectory))
                {
                    // Example: with a map prefix of x_, directory out/benches becomes
                    // out/x_benches.ibd.zip; GetFileNameWithoutExtension also drops anything after
                    // a dot in the directory name.
                    String directoryName = Path.GetFileNameWithoutExtension(directory);
                    String parentDirectory = Path.GetDirectoryName(directory);
                    String zipDirectoryName = String.Format("{0}{1}", mapPrefix, directoryName);
                    String zipFile = Path.Combine(parentDirectory, Path.ChangeExtension(zipDirectoryName, ".ibd.zip"));
                    using (ZipFile zip = new ZipFile())
                    {
                        // Flatten directory structure as well, mirroring ibn.zip structure
                        foreach (String subfile in Directory.GetFiles(directory))
                            zip.AddFile(subfile, "");
                        zip.Save(zipFile);
                    }
                    // Only top-level files are zipped and deleted, and the non-recursive
                    // Directory.Delete needs the directory to be empty by then.
                    foreach (String subfile in Directory.GetFiles(directory))
                        File.Delete(subfile);
                    Directory.Delete(directory);
                }
            }
            Profiling.TheProfiler.StopTask(processMapTask);
        }

        /// <summary>
        /// Determine the type if content.
        /// </summary>
        private static ContentType DetermineContentType(BoundsProcessorTask task)
        {
            // Distinct collapses repeated scene types; an empty input list yields no types and so
            // gives Unsupported.
            String[] types = task.Inputs.Select(
                input => input.SceneType).Distinct().ToArray();
            
            // Mixed inputs are unsupported even when each type is known on its own: one
            // lod_container input plus one map_container input gives two distinct types and falls
            // through to Unsupported.
            if (types.Length == 1)
            {
                // Comparisons are exact and case-sensitive, so a type of Props would be
                // Unsupported.
                if (types[0] == "props")
                    return ContentType.Prop;
                else if (types[0] == "interior")
                    return ContentType.Interior;
                else if (types[0] == "lod_container" || types[0] == "map_container")
                    return ContentType.MapSection;
            }
            return ContentType.Unsupported;
        }

        /// <summary>
        /// Process scene that represents a map section (i.e. containing LOD content).
        /// </summary>
        private static void ProcessMapSectionScene(BoundsProcessorTask task, CollisionData collisionData, String[] boundsZipPathnames,
            String outputDirectory, String inputDirectory, String drawableList, Scene[] scenes, 
            ManifestDataBuilder manifestDataBuilder, IProject project)
        {
            String[] scenesFilenames = scenes.Select(scene => scene.Filename).ToArray();
            
            // Each step runs in sequence on the same processor instance, is timed as its own
            // profiling task, and manifest data is collected only after packing.
            MapSectionBoundsProcessor msbp = new MapSectionBoundsProcessor(project, task.Output.Name);
            ITask loadSceneBoundsTask = Profiling.TheProfiler.StartTask("LoadSceneBounds()");
            msbp.LoadSceneBounds(collisionData.CollisionObjects, boundsZipPathnames, scenesFilenames);
            Profiling.TheProfiler.StopTask(loadSceneBoundsTask);
            ITask loadRefBoundsTask = Profiling.TheProfiler.StartTask("LoadRefBounds()");
            msbp.LoadRefBounds(collisionData.RSRefObjectsToBake);
            Profiling.TheProfiler.StopTask(loadRefBoundsTask);
            ITask serialiseTask = Profiling.TheProfiler.StartTask("ProcessAndSerialise()");
            msbp.ProcessAndSerialise(outputDirectory, inputDirectory);
            Profiling.TheProfiler.StopTask(serialiseTask);
            ITask packTask = Profiling.TheProfiler.StartTask("PackTransformedDrawables()");
            msbp.PackDrawableBounds(outputDirectory, inputDirectory, drawableList);
            Profiling.TheProfiler.StopTask(packTask);
            
            // Get the manifest information
            msbp.GetManifestData(manifestDataBuilder);

            // Perform Interior processing
            if (collisionData.MiloObjects.Any())
            {
                // Interior processing runs only when the map section contains Milo objects. It
                // uses the InSitu context and writes into the same output directory and manifest
                // builder as the map section pass.
                InteriorsBoundsProcessor ibp = new InteriorsBoundsProcessor(project, InteriorsBoundsProcessor.Context.InSitu);
                ibp.LoadSceneBounds(collisionData.CollisionObjects, boundsZipPathnames);
                ibp.LoadRefBounds(collisionData.RSRefObjectsToBake);
                ibp.ProcessAndSerialise(outputDirectory, inputDirectory, collisionData.MiloObjects);
                ibp.PackDrawableBounds(outputDirectory, inputDirectory, drawableList);

                // Collect manifest data for archetype and instance metadata.
                ibp.GetManifestData(manifestDataBuilder);
            }
        }

        /// <summary>
        /// Process scene that represents an interior.
        /// </summary>
        private static void ProcessInteriorScene(BoundsProcessorTask task, CollisionData collisionData, String[] boundsZipPathnames,
            String outputDirectory, String inputDirectory, String drawableList,
            ManifestDataBuilder manifestDataBuilder, IProject project)
        {
            // Same sequence as the in-situ pass in ProcessMapSectionScene, but with the Normal
            // context.
            InteriorsBoundsProcessor ibp = new InteriorsBoundsProcessor(project, InteriorsBoundsProcessor.Context.Normal);
            ibp.LoadSceneBounds(collisionData.CollisionObjects, boundsZipPathnames);
            ibp.LoadRefBounds(collisionData.RSRefObjectsToBake);
            ibp.ProcessAndSerialise(outputDirectory, inputDirectory, collisionData.MiloObjects);
            ibp.PackDrawableBounds(outputDirectory, inputDirectory, drawableList);

            // Collect manifest data for archetype and instance metadata.
            ibp.GetManifestData(manifestDataBuilder);
        }

        /// <summary>
        /// Process scene that represents props.
        /// </summary>
        private static void ProcessPropScene(BoundsProcessorTask task, CollisionData collisionData, String boundsZipPathname,
            String outputDirectory, String inputDirectory, String drawableList,
            ManifestDataBuilder manifestDataBuilder, IProject project)
        {
            // Props skip the LoadRefBounds step and manifest collection; the task output name
            // given here becomes the default prop group name.
            PropsBoundsProcessor pbp = new PropsBoundsProcessor(project, task.Output.Name);
            pbp.LoadSceneBounds(collisionData.CollisionObjects, boundsZipPathname);
            pbp.ProcessAndSerialise(outputDirectory, inputDirectory);
            pbp.PackDrawableBounds(outputDirectory, inputDirectory, drawableList);
        }

        /// <summary>
        /// Forwards to GetManifestData on the given processor, adding its entries to the builder.
        /// </summary>
        private static void SerialiseIMAPGroupMetadata(
                String mapSectionName,
                MapSectionBoundsProcessor mapSectionBoundsProcessor,
                ManifestDataBuilder manifestDataBuilder)
        {
            // Get the manifest information
            mapSectionBoundsProcessor.GetManifestData(manifestDataBuilder);
        }

        /// <summary>
        /// Prepare output directory for bounds processor.
        /// </summary>
        internal static void PrepareOutputDirectory(String outputDirectory)
        {
            // The recursive delete removes an earlier run's files and subdirectories, so the
            // archive step in ProcessMap sees only this run's output.
            if (Directory.Exists(outputDirectory))
                Directory.Delete(outputDirectory, true);
            Directory.CreateDirectory(outputDirectory);
        }

        #endregion // Static Methods
    }
}
