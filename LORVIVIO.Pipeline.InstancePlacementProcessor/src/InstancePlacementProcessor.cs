/*
 * Places instanced props and grass over a container's collision surface, driven by coloured mask
 * textures, and writes the results as imap files. The static Load must run before any instance is
 * built or processed, because it fills the state every instance shares: branch, log, content tree,
 * scene cache, texture metadata, and the per-container extents and partition caches. Process
 * either writes map data info, or runs one task. For a task it selects the placement category,
 * deletes stale imaps, loads or reuses a bounds partition, samples the masks on a grid in parallel
 * through ProcessTasks, and hands the placed objects to ProcessGrassInstances or
 * ProcessPropInstances. Those two group objects into entity lists, split and order them spatially,
 * apply archetype data and serialise the containers, recording manifest dependencies when asked.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml.XPath;

using LORVIVIO.Configuration;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Base.Math;
using LORVIVIO.Platform;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Content.Algorithm;
using LORVIVIO.Pipeline.Services;
using LORVIVIO.Pipeline.Services.Metadata;
using LORVIVIO.Pipeline.Services.InstancePlacement;
using LORVIVIO.Rage.Entity;
using LORVIVIO.Rage.TypeFile;
using LORVIVIO.SceneXml;
using LORVIVIO.SceneXml.MapExport;
using LORVIVIO.SceneXml.MapExport.Util;
using LORVIVIO.SceneXml.MapExport.Project.GTA5_NG;
using LORVIVIO.SceneXml.MapExport.Project.GTA5_NG.Collections;

using File = System.IO.File;
using Directory = System.IO.Directory;

namespace LORVIVIO.Pipeline.InstancePlacementProcessor
{
	/// <summary>
	/// Exports data using the instance placement serialiser.
	/// </summary>
	internal class InstancePlacementProcessor
	{
		#region Variables
		/// <summary>
		/// Log context
		/// </summary>
		private static readonly string LOG_CTX = "Instance Placement Processor";

		/// <summary>
		/// List of platforms to be targeted.
		/// </summary>
		private static string[] platformLists = new string[] { "xenon|ps3|x64|orbis|durango|prospero|scarlett" };

		/// <summary>
		/// Location of the instance placement metadata file for DLC projects.
		/// </summary>
		private static readonly string InstancePlacementXmlFilename = "$(assets)/metadata/terrain/InstancePlacement.xml";

		/// <summary>
		/// The options for this processor
		/// </summary>
		private InstancePlacementSerialiserOptions Options;

		/// <summary>
		/// The task containing all the placement data to be processed
		/// </summary>
		private InstancePlacementSerialiserTask InstancePlacementTask;

		/// <summary>
		/// Stores the extent of the container being processed.
		/// </summary>
		private BoundingBox3f ContainerExtents;

		/// <summary>
		/// Spatial partitioning system used to speed up texture placements.
		/// </summary>
		private BoundsPartition Partition;

		/// <summary>
		/// True if the task is meant to preview collisions.
		/// </summary>
		private bool Preview;

		/// <summary>
		/// True if manifest data should be generated.
		/// </summary>
		private bool SerialiseManifestData;

		/// <summary>
		/// Directory the imap files are written to: the output's directory, else its file's.
		/// </summary>
		private String OutputDirectory;

		/// <summary>
		/// Starts empty in the constructor and gains one entry per imap written while
		/// SerialiseManifestData is set; the caller reads it after Process returns.
		/// </summary>
		public List<ManifestDependency> ManifestDependencies;
		#endregion // Variables

		#region Static variables
		/// <summary>
		/// Contains information about the branch being processed.
		/// </summary>
		private static IBranch Branch;

		/// <summary>
		/// Contains information about the current log file.
		/// </summary>
		private static IUniversalLog Log;

		/// <summary>
		/// Full filename to the placement xml file.
		/// </summary>
		private static string TextureMetadataPath;

		/// <summary>
		/// Definition file containing all of the processing data.
		/// </summary>
		private static TextureMetadata TextureMetadata;

		/// <summary>
		/// Local cache directory where all the texture zip files are written to.
		/// </summary>
		private static String CacheDirectory;

		/// <summary>
		/// Content tree stats.
		/// </summary>
		private static IContentTree ContentTree;

		/// <summary>
		/// Content tree helpers.
		/// </summary>
		private static ContentTreeHelper ContentHelper;

		/// <summary>
		/// Scene collection used to caching reference scenes.
		/// </summary>
		private static SceneCollection SceneCollection;

		/// <summary>
		/// aka Prop Extents
		/// </summary>
		private static Dictionary<string, BoundingBox3f> ContainerExtentsDictionary;

		/// <summary>
		/// Keyed by task name and filled together with ContainerExtentsDictionary, so later
		/// category passes over the same container reuse the sorted partition instead of reading
		/// the collision file again; only Load resets both.
		/// </summary>
		private static Dictionary<string, BoundsPartition> BoundsPartitionDictionary;
		#endregion // Static variables

		#region Constructor(s)

		/// <summary>
		/// Initialises a new instance of the PlacementProcessor class initialising it all the required data.
		/// </summary>
		public InstancePlacementProcessor(InstancePlacementSerialiserOptions options, InstancePlacementSerialiserTask task, bool preview, bool serialiseManifestData)
		{
			this.Options = options;
			this.InstancePlacementTask = task;
			this.Preview = preview;
			this.SerialiseManifestData = serialiseManifestData;

			this.ManifestDependencies = new List<ManifestDependency>();
		}
		#endregion // Constructor(s)

		#region Controller Methods

		/// <summary>
		/// Sets the static state shared by every instance, so it must be called before any instance
		/// is constructed or processed. Calling it again replaces the metadata and starts both
		/// container caches empty. It returns true in every case.
		/// </summary>
		public static bool Load(IBranch branch, IContentTree tree, ContentTreeHelper contentHelper, IUniversalLog log)
		{
			Log = log;
			Branch = branch;
			ContentTree = tree;
			ContentHelper = contentHelper;
			SceneCollection = new SceneCollection(branch, tree);
			// Texture type files extracted in GetInstancedEntitiesFromInputs go under this
			// directory, in a subfolder per task name and per reference scene.
			CacheDirectory = Path.Combine(Branch.Project.Cache, "maps", Branch.Name, "_instance_placement");

			// For DLC, the metadata file can be found in our assets folder. In the core game, we'll need to build up a path dynamically.
			if (branch.Project.IsDLC)
			{
				// The $(assets) token is expanded by the branch environment, so the DLC metadata
				// path follows that branch's asset root.
				TextureMetadataPath = branch.Environment.Subst(InstancePlacementXmlFilename);
			}
			else
			{
				TextureMetadataPath = Path.Combine(branch.Project.Config.ToolsConfig, "processors\\LORVIVIO.Pipeline.InstancePlacementProcessor.xml");
			}

			// Category selection, texture lookups and every feature switch used later read this
			// static metadata, so it has to be loaded before Process runs.
			TextureMetadata = TextureMetadata.Load(TextureMetadataPath, branch, log);

			// New dictionaries mean no extents or partition from an earlier Load are ever reused.
			ContainerExtentsDictionary = new Dictionary<string, BoundingBox3f>();
			BoundsPartitionDictionary = new Dictionary<string, BoundsPartition>();

			return true;
		}

		/// <summary>
		/// With generateMapDataInfo true, only map data info is written and the task is ignored.
		/// Otherwise one placement pass runs for the task's category. It returns false when the
		/// category is unknown, the textures fail to load, or prop processing fails.
		/// </summary>
		public bool Process(bool generateMapDataInfo)
		{
			if (generateMapDataInfo)
			{
				return this.GenerateMapDataInfo();
			}
			else
			{
				// Load up all the selected textures that are being used for instance placement.
				if (!TextureMetadata.SetSelectedCategory(InstancePlacementTask.PlacementType))
				{
					Log.ErrorCtx(LOG_CTX, "Unable to find placement type with the name {0}.", InstancePlacementTask.PlacementType);
					return false;
				}

				Log.MessageCtx(LOG_CTX, "Processing task {0}...", InstancePlacementTask.Name);

				string baseName = InstancePlacementTask.Name;
				// Only the first output is used for the directory; First throws if the task has no
				// outputs.
				InstancePlacementSerialiserOutput output = InstancePlacementTask.Outputs.First();
				String outputDirectory = null;

				// With no OutputDirectory the output file's directory is used, e.g. an OutputFile
				// of out/cont.xml writes imaps into out.
				if (output.OutputDirectory == null)
				{
					outputDirectory = Path.GetDirectoryName(output.OutputFile);
				}
				else
				{
					outputDirectory = output.OutputDirectory;
				}

				if (!Directory.Exists(outputDirectory))
				{
					Directory.CreateDirectory(outputDirectory);
				}
				this.OutputDirectory = outputDirectory;

				// Deletes imaps from earlier runs matching <task>_<type>*, e.g. task cont with
				// grass gives cont_grass*.imap, so a pass that writes fewer grid files leaves none
				// behind. A file that can't be deleted is logged and the pass carries on.
				String[] filesToDelete = Directory.GetFiles(outputDirectory, String.Format("{0}_{1}*.imap", baseName, InstancePlacementTask.PlacementType.ToString().ToLower()));
				foreach (String fileToDelete in filesToDelete)
				{
					try
					{
						File.Delete(fileToDelete);
					}
					catch (Exception)
					{
						Log.ErrorCtx(LOG_CTX, "Unable to delete file '{0}'.", fileToDelete);
					}
				}

				// Starts as a new box; on a cache miss it is handed to ProcessBounds below and
				// then rounded.
				this.ContainerExtents = new BoundingBox3f();

				// See if a spatial partition already exists for this container from a previous category pass to avoid loading in the same file multiple times.
				if (BoundsPartitionDictionary.ContainsKey(baseName))
				{
					// Both dictionaries are filled together under the same task name, so a hit in
					// one means the other holds the matching extents.
					this.ContainerExtents = ContainerExtentsDictionary[baseName];
					this.Partition = BoundsPartitionDictionary[baseName];
				}
				else
				{
					// Load in the collision file and create a spatial partition around all the primitives for 
					// fast collision tests.
					List<OptimisedBound> optimisedPrimitives = new List<OptimisedBound>();
					// Only the first input's collision file is read; its primitives go into
					// optimisedPrimitives for the partition.
					BoundsProcessing.ProcessBounds(InstancePlacementTask.Inputs.First().CollisionFilename, optimisedPrimitives, this.ContainerExtents, Log);

					// Only X and Y are rounded, since placement samples a 2D grid over these
					// bounds; Z stays as read.
					this.ContainerExtents.Min.X = BoundsProcessing.RoundNearest(this.ContainerExtents.Min.X);
					this.ContainerExtents.Min.Y = BoundsProcessing.RoundNearest(this.ContainerExtents.Min.Y);
					this.ContainerExtents.Max.X = BoundsProcessing.RoundNearest(this.ContainerExtents.Max.X);
					this.ContainerExtents.Max.Y = BoundsProcessing.RoundNearest(this.ContainerExtents.Max.Y);

					Log.MessageCtx(LOG_CTX, String.Format("Container Minimum Bounds: ({0}, {1}) Maximum Bounds: ({2}, {3})", this.ContainerExtents.Min.X, this.ContainerExtents.Min.Y, this.ContainerExtents.Max.X, this.ContainerExtents.Max.Y));

					// The order is needed: the partition is sized from the extents, then filled
					// with primitives, then sorted, all before any collision test runs.
					this.Partition = new BoundsPartition(this.ContainerExtents, TextureMetadata.EnableAccurateBoundsRounding);
					this.Partition.AddBoundPrimitives(optimisedPrimitives, TextureMetadata.EnableAccurateBoundsRounding);
					this.Partition.SortPartitions();

					// Cached after building so the next category pass for the same task name
					// reuses it; the ContainsKey check above keeps Add from meeting a duplicate
					// key.
					ContainerExtentsDictionary.Add(baseName, this.ContainerExtents);
					BoundsPartitionDictionary.Add(baseName, this.Partition);
				}


				// Load our required textures.
				if (!TextureMetadata.LoadTextures(InstancePlacementTask.InputTextures, this.ContainerExtents))
				{
					// Texture loading failed, so nothing is placed or written, though stale imaps
					// for this task and type have already been deleted.
					return false;
				}

				// Create our placement tasks to be parallelized
				Stopwatch stopWatch = new Stopwatch();
				stopWatch.Start();

				ParallelOptions taskOptions =  new ParallelOptions();
				taskOptions.MaxDegreeOfParallelism = taskOptions.MaxDegreeOfParallelism;
				// Lazily yields one grid point per Resolution step over the rounded extents; e.g.
				// X from 0 to 4 with resolution 2 gives x of 0 and 2.
				IEnumerable<PlacementTask> tasks = CreatePlacementTasks(this.ContainerExtents.Min.X, this.ContainerExtents.Max.X, this.ContainerExtents.Min.Y, this.ContainerExtents.Max.Y, TextureMetadata.Resolution);

				Log.ProfileCtx(LOG_CTX, "Processing instance placement tasks...");
				// All sampling and collision work runs here; the array comes back in no fixed
				// order because workers push results concurrently.
				InstanceObject[] objects = ProcessTasks(tasks, taskOptions, this.Partition);
				Log.ProfileEnd();
				Log.ProfileCtx(LOG_CTX, "{0} objects have been placed.", objects.Length);

				// Process the instancing.
				if (InstancePlacementTask.PlacementType == InstancePlacementType.Grass)
				{
					// Create the static scene file for any grass placement.
					foreach (InstancePlacementSerialiserInput input in InstancePlacementTask.Inputs)
					{	
						// The output scene xml is copied from the first input only when it is
						// missing; an existing file is left as is and the remaining inputs are
						// ignored.
						if (!File.Exists(InstancePlacementTask.Outputs.First().SceneXml))
						{
							File.Copy(input.SceneFilename, InstancePlacementTask.Outputs.First().SceneXml);

							FileInfo info = new FileInfo(InstancePlacementTask.Outputs.First().SceneXml);
							// The copy can keep the source's read-only attribute; clearing it lets
							// later passes rewrite the file.
							info.IsReadOnly = false;
							info.Refresh();

							break;
						}
					}

					ProcessGrassInstances(objects, this.Partition);
				}
				else
				{
					// Prop processing returns false on logged errors, which ends the pass before
					// timing and preview.
					if (!ProcessPropInstances(objects))
					{
						return false;
					}
				}

				// Closes the profile section opened when the placed object count was logged.
				Log.ProfileEnd();

				stopWatch.Stop();
				// The elapsed seconds go to standard output, not to the log.
				System.Console.WriteLine(stopWatch.Elapsed.TotalSeconds);

				// Copy over this container file to cache for preview in the collision explorer.
				if (Preview)
				{	
					// Preview writes imaps for the task's container scene into the output
					// directory; the serialiser gets no reference scenes and empty names.
					Scene containerScene = SceneCollection.LoadScene(InstancePlacementTask.Inputs.First().SceneFilename);
					List<Scene> refScenes = new List<Scene>();
					InteriorContainerNameMap interiorDictionary = new InteriorContainerNameMap();
					SceneSerialiserIMAP imapSerialiser = new SceneSerialiserIMAP(Branch, refScenes.ToArray(), null, null, "", "", interiorDictionary, null);
					IMAPPreview.GenerateIMAPsForPreview_GTA5_NG(Branch, outputDirectory, ContentTree, containerScene, imapSerialiser, false);
				}
			}
			return true;
		}

		/// <summary>
		/// Walks every map export node, keeps those fed to the export process named below, and for
		/// environment containers loads the scene xml beside that process's zip output. Each such
		/// scene is serialised to an imap beside it, and all their map data info goes into one xml
		/// file. Returns true in every case.
		/// </summary>
		private bool GenerateMapDataInfo()
		{
			List<MapDataInfo> infoList = new List<MapDataInfo>();

			// Go upstream to find out if this node has any map export nodes that is
			// associated with a 3dsmax export process (whether for a test or non-test
			// area).
			List<Scene> scenes = new List<Scene>();
			IContentNode[] mapExportNodes = ContentHelper.GetAllMapExportNodes();
			foreach (IContentNode mapExportNode in mapExportNodes)
			{
				IEnumerable<IProcess> processes = Search.FindProcessesWithInput(ContentTree, mapExportNode);
				// Only the first process per node whose processor class name matches exactly is
				// used.
				IProcess datExportProcess = processes.FirstOrDefault(p =>
					string.Equals(p.ProcessorClassName, "LORVIVIO.Pipeline.Processor.Common.Dcc3dsmaxExportProcessor")
				);
				if (null != datExportProcess)
				{
					IEnumerable<IContentNode> outputs = datExportProcess.Outputs;
					// The extension is compared to ".zip" exactly, dot included and case
					// sensitive.
					LORVIVIO.Pipeline.Content.File processZipNode = outputs.OfType<LORVIVIO.Pipeline.Content.File>().FirstOrDefault(f => String.Equals(".zip", f.Extension));

					LORVIVIO.Pipeline.Content.File file = (mapExportNode as LORVIVIO.Pipeline.Content.File);
					// Only environment containers are serialised; every other scene type is
					// skipped.
					SceneType sceneType = Scene.GetSceneType(ContentTree, file.AbsolutePath);
					if (sceneType == SceneType.EnvironmentContainer)
					{
						// The scene xml is expected beside the zip output with the same name, e.g.
						// area.zip gives area.xml; missing files are skipped.
						string sceneXmlFilename = Path.ChangeExtension(processZipNode.AbsolutePath, ".xml");
						if (File.Exists(sceneXmlFilename))
						{
							Scene scene = SceneCollection.LoadScene(sceneXmlFilename);
							scenes.Add(scene);
						}
					}
				}
			}

			foreach (Scene scene in scenes)
			{
				// The imap is named after the scene in the same directory, e.g. area.xml gives
				// area.imap.
				String imapFilename = Path.ChangeExtension(scene.Filename, ".imap");
				List<Scene> refScenes = new List<Scene>();
				refScenes.Add(scene);
				InteriorContainerNameMap interiorDictionary = new InteriorContainerNameMap();
				SceneSerialiserIMAP imapSerialiser = new SceneSerialiserIMAP(Branch, refScenes.ToArray(), null, null, imapFilename, Branch.Build, interiorDictionary, null);
				imapSerialiser.Process(imapFilename);

				infoList.Add(imapSerialiser.GetMapDataInfo());
			}
			// The whole list is written as one xml document to the metadata's map data info path,
			// replacing any earlier file.
			StreamWriter writer = new StreamWriter(TextureMetadata.MapDataInfoFilename);
			XmlSerializer serialiser = new XmlSerializer(typeof(List<MapDataInfo>));
			serialiser.Serialize(writer, infoList);
			writer.Close();
			
			return true;
		}

		/// <summary>
		/// Processes the list of placement tasks by distributing the workload across multiple threads
		/// and returns the instance objects that were placed.
		/// </summary>
		/// <param name="tasks"></param>
		/// <param name="options">The TPL parallel options.</param>
		/// <param name="partition">The spatial partition used for collision tests.</param>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", 
			Justification = "Catching possible race conditions.")]
		private InstanceObject[] ProcessTasks(IEnumerable<PlacementTask> tasks, ParallelOptions options, BoundsPartition partition)
		{
			// With texture placement switched off in the metadata, an empty array is returned and
			// the later stages still run with no objects.
			if (!TextureMetadata.EnableTexturePlacement)
			{
				return new InstanceObject[0];
			}

			// Concurrent stacks let each worker push without a lock; afterwards only their
			// contents and counts are used, not their order.
			ConcurrentStack<InstanceObject> results = new ConcurrentStack<InstanceObject>();
			ConcurrentStack<InstanceRejection> rejections = new ConcurrentStack<InstanceRejection>();
			Parallel.ForEach(tasks, options, delegate(PlacementTask task)
			{
				float x = task.x;
				float y = task.y;

				// The seed depends only on the category seed and the truncated cell coordinates,
				// so a cell draws the same sequence on every run whatever thread handles it; e.g.
				// seed 7 at (10, 3) gives 73.
				Random random = new Random(TextureMetadata.SelectedCategory.RandomSeed * (int)x + (int)y);
				// The sample point is the cell's corner; Z is left at float.MinValue here.
				Vector3f position = new Vector3f(x, y, float.MinValue);
				// Null means the point lies outside every loaded mask and the cell is skipped;
				// otherwise each reference names a mask colour and the texture it came from.
				ColorReference[] colorRefs = TextureMetadata.GetColorFromImage(position.X, position.Y);

				// Test to see if this location is part of the bitmap in any way
				if (colorRefs == null)
				{
					return;
				}

				// Test each colour ref to see if any instancing is required.
				foreach (ColorReference colorRef in colorRefs)
				{
					// One mask colour can map to several definitions, and each is placed on its
					// own at this cell.
					InstanceDefinition[] definitions = TextureMetadata.GetObjectsFromPixel(colorRef.Color);

					foreach (InstanceDefinition definition in definitions)
					{
						// Blue and White are only defaults that both branches overwrite.
						// Definitions using local textures read the texture that matched this
						// colour through colorRef.TextureIndex; the rest pass -1.
						Color data = Color.Blue;
						if (definition.UseLocalDataTexture)
						{
							data = TextureMetadata.GetPixelData((float)x, (float)y, colorRef.TextureIndex);
						}
						else
						{
							data = TextureMetadata.GetPixelData((float)x, (float)y, -1);
						}

						Color tint = Color.White;
						if (definition.UseLocalTint)
						{
							tint = definition.CalculateTintIntensityVariation(random, TextureMetadata.GetPixelTint((float)x, (float)y, colorRef.TextureIndex));
						}
						else
						{
							tint = definition.CalculateTintIntensityVariation(random, TextureMetadata.GetPixelTint((float)x, (float)y, -1));
						}

						// Process props differently due to the complexity of them as they need to all build this huge list and serialise the entire metadata as a whole.
						if (this.InstancePlacementTask.PlacementType != InstancePlacementType.Grass)
						{
							// Randomise
							position.X += Convert.ToSingle(random.NextDouble()) * TextureMetadata.Bounds.PixelResolution - TextureMetadata.MaxPositionOffset;
							// Each axis moves by a random amount in [-MaxPositionOffset,
							// PixelResolution - MaxPositionOffset), e.g. resolution 2 and offset 1
							// give [-1, 1). position is declared once per cell, so these offsets
							// and the height compensation below carry over to the next definition
							// placed at the same cell.
							position.Y += Convert.ToSingle(random.NextDouble()) * TextureMetadata.Bounds.PixelResolution - TextureMetadata.MaxPositionOffset;

							OptimisedPrimitive primitive = null;
							// A prop is kept only when the point hits a primitive, its material is
							// not excluded for the definition and the slope test passes; the &&
							// order means primitive is only read after a hit.
							if (partition.TestCollision(position, out primitive) &&
								!TextureMetadata.CheckForExclusion(definition.ExclusionType, primitive.MaterialName) &&
								partition.TestForRejection(definition.MaxSlope, primitive))
							{
								// Find the hit and apply the appropriate height compensation
								position.Z -= definition.HeightCompensation;

								// The final true marks a prop placement; the grass path passes
								// false.
								InstanceObject placementObject = TextureMetadata.CreateInstance(definition, position, primitive.Plane, primitive.Color, data, tint, true);
								results.Push(placementObject);
							}
						}
						// Grass Placements
						else
						{
							OptimisedPrimitive primitive = null;
							// Grass first tests the unjittered cell point, then sprays instances
							// around it.
							if (partition.TestCollision(position, out primitive))
							{
								// Density comes from the green channel of the data texture,
								// converted by the definition; it sets how many instances sit on
								// the ring.
								float density = definition.CalculateDensity(data.G);

								// Deterministically spray instances so we eliminate as many visual artifacts as possible
								// We don't really need to check each sampled bitmap position so skipping this is fine
								float step = 2.0f * (float)Math.PI / density;
								// Instances sit on a circle of the definition's Radius around the
								// cell point, step radians apart from a random start angle in [0,
								// π); e.g. density 4 gives step π/2, four points a quarter turn
								// apart. A fractional density rounds up (2.5 runs i of 0, 1 and 2)
								// and a density of 0 or less places nothing.
								float initialBias = definition.Radius;
								float initialRotation = Convert.ToSingle(random.NextDouble() * Math.PI);

								for (int i = 0; i < density; ++i)
								{
									Vector3f diff = new Vector3f(initialBias, 0.0f, 0.0f);
									// Turns the radius vector about the z axis to this point's
									// angle.
									diff.RotateAboutAxis(initialRotation + step * i, 'z');

									Vector3f newPosition = position + diff;

									// Randomise
									newPosition.X += Convert.ToSingle(random.NextDouble()) * TextureMetadata.Bounds.PixelResolution - TextureMetadata.MaxPositionOffset;
									// The jitter is applied to newPosition, a new value each
									// iteration, so unlike the prop path it does not carry over
									// between points.
									newPosition.Y += Convert.ToSingle(random.NextDouble()) * TextureMetadata.Bounds.PixelResolution - TextureMetadata.MaxPositionOffset;

									OptimisedPrimitive newPrimitive = null;
									// Points that miss the surface or land on an excluded material
									// are dropped silently; only slope failures become rejections.
									if (partition.TestCollision(newPosition, out newPrimitive) &&
										!TextureMetadata.CheckForExclusion(definition.ExclusionType, newPrimitive.MaterialName))
									{
										if (partition.TestForRejection(definition.MaxSlope, newPrimitive))
										{
											// Find the hit and apply the appropriate height compensation
											newPosition.Z -= definition.HeightCompensation;

											InstanceObject placementObject = TextureMetadata.CreateInstance(definition, newPosition, newPrimitive.Plane, newPrimitive.Color, data, tint, false);
											results.Push(placementObject);
										}
										else
										{
											// Create a rejection.
											InstanceRejection rejection = new InstanceRejection(definition.Name, new Vector2f(newPosition.X, newPosition.Y));
											// Rejections are only counted, for one warning after
											// the loop.
											rejections.Push(rejection);
										}
									}
								}
							}
						}
					}
				}
			});

			// The array is sized after every worker has finished; TryPopRange fills it in pop
			// order, newest first.
			InstanceObject[] result = new InstanceObject[results.Count];
			if (results.Count > 0)
				results.TryPopRange(result);

			if (rejections.Count > 0)
				Log.WarningCtx(LOG_CTX, "{0} instances were rejected due to bad placements", rejections.Count);

			return result;
		}

		/// <summary>
		/// Writes a script snippet that creates a half-unit box named IPBox&lt;n&gt; at the
		/// position's X and Y, with Z fixed at 0.
		/// </summary>
		private void GenerateMaxscriptHit(StreamWriter writer, Vector3f position, int boxCount)
		{
			string name = "IPBox" + boxCount.ToString();
			writer.WriteLine(name + " = box length:0.5 width:0.5 height:0.5");
			writer.WriteLine(name + ".pos = [{0}, {1}, {2}]", position.X, position.Y, 0.0);
			writer.WriteLine("");
		}

		/// <summary>
		/// This optimizes the entity lists by finding the correct z position based on the maximum slope allowed and updating all 
		/// the z positions of the instanced entities to their correct location on the spatial partition.
		/// </summary>
		/// <param name="entityLists"></param>
		/// <param name="partition"></param>
		/// <param name="maxSlope"></param>
		private void RecalculateZPosition(ref List<InstancedEntityList> entityLists, BoundsPartition partition, float maxSlope)
		{
			// Recalculate the position of the entities
			foreach (InstancedEntityList entityList in entityLists)
			{
				// Each entity's compressed coordinates are fractions of 65535 across the list's
				// bounding box; e.g. CompressedX 0 in a box from 10 to 110 gives X 10 and 65535
				// gives 110.
				Vector3f lengths = entityList.BoundingBox.Max - entityList.BoundingBox.Min;
				foreach (InstancedEntity entity in entityList)
				{
					Vector3f compressedNormal = new Vector3f((float)entity.CompressedX, (float)entity.CompressedY, (float)entity.CompressedZ);
					compressedNormal /= 65535.0f;
					Vector3f position = new Vector3f(compressedNormal.X * lengths.X, compressedNormal.Y * lengths.Y, compressedNormal.Z * lengths.Z);
					position += entityList.BoundingBox.Min;

					OptimisedPrimitive primitive = null;
					// Entities whose point misses the partition or fails the slope test keep their
					// earlier position.
					partition.TestCollision(position, out primitive);
					if (primitive != null && partition.TestForRejection(maxSlope, primitive))
					{
						// Z is read from the hit primitive's plane at the entity's X and Y,
						// putting it on the surface.
						float z = primitive.Plane.GetZCoordinate(position.X, position.Y);
						position.Z = z;
						entity.Position = position;
					}
				}
				// Process is called again with the list's own archetype box, LOD, orientation,
				// scale and brightness values once its entities have moved.
				entityList.Process(entityList.ArchetypeBoundingBox, entityList.LODDistance, entityList.LODFadeStartDistance, entityList.LODInstFadeRange, entityList.OrientToTerrain, new Vector3f(entityList.MinScale, entityList.MaxScale, entityList.RandomScale), entityList.Brightness);
			}
		}

		/// <summary>
		/// Splits an entity list into smaller sub lists that can be sent to intersection tests.
		/// </summary>
		/// <param name="entityList"></param>
		/// <param name="options"></param>
		/// <returns></returns>
		private List<InstancedEntityList> OptimiseBatchLists(InstancedEntityList entityList, InstancePlacementSerialiserOptions options, bool reorderLists = false)
		{
			// A 2D KD tree built from the entity list and options splits it into leaf lists; with
			// reorderLists set they also pass through OrderEntityLists.
			KDTree tree = new KDTree(2, entityList, options);
			tree.ProcessEntities();
			List<InstancedEntityList> optimisedEntityLists = tree.GetEntityLeaves();

			if (reorderLists)
			{
				return OrderEntityLists(optimisedEntityLists);
			}
			else
			{
				return optimisedEntityLists;
			}
		}

		/// <summary>
		/// Splits an entity list into smaller sub lists that can be sent to intersection tests.
		/// </summary>
		/// <param name="entityList"></param>
		/// <param name="options"></param>
		/// <returns></returns>
		private List<List<InstancedEntityList>> GenerateSpatialBatchLists(List<InstancedEntityList> batchLists, InstancePlacementSerialiserOptions options)
		{
			// Groups whole lists rather than entities: each batch leaf becomes one imap group in
			// ProcessGrassInstances.
			KDTree tree = new KDTree(2, batchLists, options);
			tree.ProcessBatches();
			return tree.GetBatchLeaves();
		}

		/// <summary>
		/// Finds the entity that is furtherst away from a given position.
		/// </summary>
		/// <param name="entity"></param>
		/// <param name="entityList"></param>
		/// <returns></returns>
		private void FindFurthestEntity(ref InstancedEntity startEntity, ref InstancedEntity foundEntity, ref InstancedEntityList currentList, InstancedEntityList entityList)
		{
			// Picks the entity in entityList farthest from startEntity that is neither at the same
			// position nor already in currentList. If none qualifies, foundEntity falls back to
			// startEntity; callers pass foundEntity in as null.
			double maxDistance = 0;

			if (entityList.Count == 1)
			{
				foundEntity = startEntity;
			}

			foreach (InstancedEntity comparedEntity in entityList)
			{
				// Entities sharing the start position are skipped, so one at the same spot is
				// never taken as the far entity.
				if (startEntity.Position == comparedEntity.Position)
					continue;

				if (currentList.Contains(comparedEntity))
					continue;

				double distance = startEntity.Position.Dist(comparedEntity.Position);
				if (distance > maxDistance)
				{
					maxDistance = distance;
					foundEntity = comparedEntity;
				}
			}

			// Nothing could be found to break away from the start position. Lets just play this entitiy in their start position.
			if (foundEntity == null)
			{
				foundEntity = startEntity;
			}
		}

		/// <summary>
		/// Reorders the entity list to be as far aways as possible by searching for the closest entity to the fist corner of the bounding box issued and
		/// finding the furthest away entity from the previously found entity.
		/// </summary>
		/// <param name="entityList"></param>
		/// <returns></returns>
		private List<InstancedEntityList> OrderEntityLists(List<InstancedEntityList> instancedEntityList)
		{
			// Returns a new list per input list with the same entities reordered so consecutive
			// ones are spread apart, using farthest-entity picking or quadrant round-robin
			// depending on EnableFarthestEntityShuffling. If the farthest mode finds no start
			// entity, only the lists finished so far are returned.
			List<InstancedEntityList> sortedLists = new List<InstancedEntityList>();

			foreach (InstancedEntityList entityList in instancedEntityList)
			{
				InstancedEntity closestEntityToStart = null;
				// Only an entity closer than 100000 units to the box minimum can become the start.
				double startDistance = 100000;

				InstancedEntityList sortedList = new InstancedEntityList();
				sortedList.ListColour = entityList.ListColour;

				if (TextureMetadata.EnableFarthestEntityShuffling)
				{
					// Find the closest entity to the start position (first corner of bounding box).
					foreach (InstancedEntity entity in entityList)
					{
						double distance = entity.Position.Dist(entityList.BoundingBox.Min);
						if (distance < startDistance)
						{
							closestEntityToStart = entity;
							startDistance = distance;
						}
					}

					// Reached when the list is empty or every entity is at least 100000 units from
					// the minimum corner.
					if (closestEntityToStart == null)
					{
						Log.ErrorCtx(LOG_CTX, "Could not find an entity close to the bounding box min point.");
						return sortedLists;
					}

					// Find an entity furtherst away from this first entity and progressivly get furthers away from entityies found before them.
					foreach (InstancedEntity entity in entityList)
					{
						// One pick per entity, each jumping to the farthest entity not yet taken;
						// e.g. entities on a line at 0, 1, 2 and 3 starting from 0 come out as 3,
						// 0, 2, 1.
						InstancedEntity furthestEntity = null;
						FindFurthestEntity(ref closestEntityToStart, ref furthestEntity, ref sortedList, entityList);
						sortedList.Add(furthestEntity);
						closestEntityToStart = furthestEntity;
					}
				}
				// To create some kind of nice distribution, we are going to chop up the arrays into 4 smaller arrays and use those to pull more entities from.
				else
				{
					// Get a random instanced entity and work our way out from there.
					// Start by building our boundss.
					Dictionary<BoundingBox3f, InstancedEntityList> boundsDictionary = new Dictionary<BoundingBox3f, InstancedEntityList>();
					// Splits the list's box into four quadrants at the X and Y midpoints, each
					// keeping the full Z range; e.g. X from 0 to 10 and Y from 0 to 4 split at X 5
					// and Y 2.
					BoundingBox3f initialBounds = entityList.GetBoundingBox(new BoundingBox3f(Vector3f.Zero, Vector3f.Zero));
					float xMedian = initialBounds.Min.X + (initialBounds.Max.X - initialBounds.Min.X) / 2.0f;
					float yMedian = initialBounds.Min.Y + (initialBounds.Max.Y - initialBounds.Min.Y) / 2.0f;

					BoundingBox3f firstBounds = new BoundingBox3f();
					firstBounds.Min.X = initialBounds.Min.X;
					firstBounds.Min.Y = initialBounds.Min.Y;
					firstBounds.Max.X = xMedian;
					firstBounds.Max.Y = yMedian;
					firstBounds.Min.Z = initialBounds.Min.Z;
					firstBounds.Max.Z = initialBounds.Max.Z;
					boundsDictionary.Add(firstBounds, new InstancedEntityList());

					BoundingBox3f secondBounds = new BoundingBox3f();
					secondBounds.Min.X = xMedian;
					secondBounds.Min.Y = initialBounds.Min.Y;
					secondBounds.Max.X = initialBounds.Max.X;
					secondBounds.Max.Y = yMedian;
					secondBounds.Min.Z = initialBounds.Min.Z;
					secondBounds.Max.Z = initialBounds.Max.Z;
					boundsDictionary.Add(secondBounds, new InstancedEntityList());

					BoundingBox3f thirdBounds = new BoundingBox3f();
					thirdBounds.Min.X = initialBounds.Min.X;
					thirdBounds.Min.Y = yMedian;
					thirdBounds.Max.X = xMedian;
					thirdBounds.Max.Y = initialBounds.Max.Y;
					thirdBounds.Min.Z = initialBounds.Min.Z;
					thirdBounds.Max.Z = initialBounds.Max.Z;
					boundsDictionary.Add(thirdBounds, new InstancedEntityList());

					BoundingBox3f fourthBounds = new BoundingBox3f();
					fourthBounds.Min.X = xMedian;
					fourthBounds.Min.Y = yMedian;
					fourthBounds.Max.X = initialBounds.Max.X;
					fourthBounds.Max.Y = initialBounds.Max.Y;
					fourthBounds.Min.Z = initialBounds.Min.Z;
					fourthBounds.Max.Z = initialBounds.Max.Z;
					boundsDictionary.Add(fourthBounds, new InstancedEntityList());

					// Assign the entities to their spatial bounding box.
					foreach (InstancedEntity entity in entityList)
					{
						foreach (KeyValuePair<BoundingBox3f, InstancedEntityList> bounds in boundsDictionary)
						{
							// Every quadrant that contains the entity receives it; the loop
							// doesn't stop at the first match.
							if (bounds.Key.Contains(entity.Position, true))
							{
								boundsDictionary[bounds.Key].Add(entity);
							}
						}
					}

					// Shuffle the entities in each of these spatial bounding boxes.
					foreach (KeyValuePair<BoundingBox3f, InstancedEntityList> bounds in boundsDictionary)
					{
						// Each quadrant's order is shuffled before the round-robin below.
						boundsDictionary[bounds.Key].Shuffle();
					}
					// Pop a random element off of each spatial bounding box list until we have a new sorted list.
					int i = 0;
					// Takes one entity from each non-empty quadrant per round until as many have
					// been taken as the source list holds; e.g. quadrants of 2, 1, 0 and 1 give a
					// round of three, then a round of one.
					while (i < entityList.Count)
					{
						foreach (KeyValuePair<BoundingBox3f, InstancedEntityList> bounds in boundsDictionary)
						{
							if (bounds.Value.Count > 0)
							{
								sortedList.Add(bounds.Value[0]);
								bounds.Value.RemoveAt(0);
								++i;
							}
						}
					}
					
				}

				// The sorted list gets a zero archetype box but keeps the source list's LOD,
				// orientation, scale and brightness values.
				sortedList.Process(new BoundingBox3f(Vector3f.Zero, Vector3f.Zero), entityList.LODDistance, entityList.LODFadeStartDistance, entityList.LODInstFadeRange, entityList.OrientToTerrain, new Vector3f(entityList.MinScale, entityList.MaxScale, entityList.RandomScale), entityList.Brightness);
				sortedLists.Add(sortedList);
			}
			return sortedLists;
		}

		/// <summary>
		/// Places the batch lists in their final positions in the uber map.
		/// </summary>
		/// <param name="archetypes"></param>
		/// <param name="entityLists"></param>
		private void ProcessBatchLists(Dictionary<string, TargetObjectDef> archetypes, List<InstancedEntityList> entityLists)
		{
			foreach (InstancedEntityList entityList in entityLists)
			{
				// Matches the first entity's archetype name to a key, ignoring case, and uses it
				// for the whole list; no match gives a default pair whose Value is null.
				KeyValuePair<String, TargetObjectDef> lodArchetypeDictionaryPair = archetypes.Where(entry => string.Compare(entityList[0].ArchetypeName, entry.Key, true) == 0).FirstOrDefault();
				string lodArchetypeName = lodArchetypeDictionaryPair.Key;
				InstanceDefinition instanceDefinition = TextureMetadata.GetDefinition(lodArchetypeName);
				TargetObjectDef lodArchetype = lodArchetypeDictionaryPair.Value;
				if (lodArchetype == null)
				{
					Log.ErrorCtx(LOG_CTX, String.Format("Archetype {0} can not be found.", entityList[0].ArchetypeName));
				}
				else
				{
					// Check to see if the RPF directory needs updated.
					if (Branch.Project.IsDLC && lodArchetype.IsNewDLCObject())
					{
						// For objects new to the DLC, the map prefix is applied and written into
						// the list's archetype names.
						string rpfName = MapAsset.AppendMapPrefixIfRequired(Branch.Project, lodArchetype);
						entityList.UpdateArchetypeNames(rpfName);
					}

					// The definition's LODDistance wins when positive; e.g. archetype 150 with
					// definition 0 keeps 150, while definition 200 gives 200.
					float lodDistance = lodArchetype.GetLODDistance();
					if (instanceDefinition.LODDistance > 0)
					{
						lodDistance = instanceDefinition.LODDistance;
					}

					BoundingBox3f archBox = lodArchetype.GetLocalBoundingBox();
					// OrientToTerrain is capped at 1; values below 1 pass through unchanged.
					float orientToTerrain = Math.Min(1, instanceDefinition.OrientToTerrain);
					entityList.Process(archBox, lodDistance, instanceDefinition.LODFadeStartDistance, instanceDefinition.LODInstFadeRange, orientToTerrain, new Vector3f(instanceDefinition.MinScale, instanceDefinition.MaxScale, instanceDefinition.RandomScale), instanceDefinition.Brightness);
				}
			}
		}

		/// <summary>
		/// Groups grass objects by definition, finds archetypes in the category's dependency
		/// scenes, and splits, orders, applies archetype data to and height-snaps each group. It
		/// then regroups the batches spatially and writes one imap per group, named
		/// &lt;task&gt;_&lt;type&gt;_&lt;n&gt;.
		/// </summary>
		private void ProcessGrassInstances(InstanceObject[] instanceObjects, BoundsPartition partition)
		{
			// Check to see if we have any objects. If not, we still need to process the empty file so that it gets loaded into correctly.
			if (instanceObjects.Count() == 0)
			{
				Log.WarningCtx(LOG_CTX, String.Format("No instance objects created, will create an emtpy .imap file."));
			}

			List<string> dependencies = new List<string>();

			// Definitions are the dictionary keys, so objects sharing a definition end up in one
			// list coloured by it.
			Dictionary<InstanceDefinition, InstancedEntityList> grassEntityListDictionary = new Dictionary<InstanceDefinition, InstancedEntityList>();
			foreach (InstanceObject instanceObject in instanceObjects)
			{
				if (!grassEntityListDictionary.ContainsKey(instanceObject.Definition))
				{
					InstancedEntityList entityList = new InstancedEntityList();
					entityList.ListColour = instanceObject.Definition.Color;
					grassEntityListDictionary.Add(instanceObject.Definition, entityList);
				}
				// The object's single Scale is passed for both scale arguments.
				InstancedGrassEntity newEntity = new InstancedGrassEntity(instanceObject.Definition.Name, instanceObject.Definition.HighDetailName, instanceObject.Position, instanceObject.Rotation, instanceObject.Scale, instanceObject.Scale, instanceObject.Plane, instanceObject.Color, instanceObject.Tint, instanceObject.AO);
				grassEntityListDictionary[instanceObject.Definition].Add(newEntity);
			}

			Dictionary<String, TargetObjectDef> archetypes = new Dictionary<string, TargetObjectDef>();
			IEnumerable<string> filenames = TextureMetadata.SelectedCategory.Dependencies;
			// Expands environment tokens in each dependency path; Select is lazy, so it runs again
			// each time filenames is enumerated, as for the physics dictionaries below.
			filenames = filenames.Select((string path) => { return path = Branch.Environment.Subst(path); });
			List<Scene> refScenes = new List<Scene>();
			foreach (string file in filenames)
			{
				Scene scene = SceneCollection.LoadScene(file);
				refScenes.Add(scene);
			}

			// Names of the scenes that supplied archetypes; every grass imap's manifest entry
			// lists all of them.
			List<string> referencedSceneNames = new List<string>();
			// Find all the archetypes used.
			foreach (KeyValuePair<InstanceDefinition, InstancedEntityList> entityListPair in grassEntityListDictionary)
			{
				TargetObjectDef lodArchetype = null;
				foreach (Scene refScene in refScenes)
				{
					// The first reference scene with an object of the definition's name supplies
					// the archetype; later scenes aren't searched.
					TargetObjectDef foundArchetype = refScene.FindObject(entityListPair.Key.Name);
					if (foundArchetype != null)
					{
						lodArchetype = foundArchetype;
						if (!referencedSceneNames.Contains(Path.GetFileNameWithoutExtension(refScene.Filename)))
						{
							// DLC scenes under the project root are recorded with the map prefix;
							// others by file name alone.
							if (Branch.Project.IsDLC && refScene.Filename.StartsWith(Branch.Project.Root))
							{
								referencedSceneNames.Add(MapAsset.AppendMapPrefixIfRequired(Branch.Project, Path.GetFileNameWithoutExtension(refScene.Filename)));
							}
							else
							{
								referencedSceneNames.Add(Path.GetFileNameWithoutExtension(refScene.Filename));
							}
						}
					}

					if (lodArchetype != null)
						break;
				}

				// A definition with no archetype gets a warning and stays out of archetypes, but
				// its entities remain in grassEntityListDictionary and are still processed below.
				if (lodArchetype == null)
				{
					Log.WarningCtx(LOG_CTX, String.Format("Archetype \"{0}\" could not be found.", entityListPair.Key.Name));
					continue;
				}

				dependencies.Add(entityListPair.Key.Name);
				if (!archetypes.ContainsKey(entityListPair.Key.Name))
				{
					archetypes.Add(entityListPair.Key.Name, lodArchetype);
				}
			}

			// Attempt to reduce the number of entities in the lists besed on distance from any existing neighbour entities.
			Log.ProfileCtx(LOG_CTX, "Processing/optimising grass lists...");
			try
			{
				List<InstancedEntityList> optimisedGrassEntityListsSubLists = new List<InstancedEntityList>();
				
				BatchSplitter batchSplitter = new BatchSplitter(Options, Log);
				foreach (KeyValuePair<InstanceDefinition, InstancedEntityList> entityListPair in grassEntityListDictionary)
				{
					InstancedEntityList entityList = entityListPair.Value;
					// Processed with a zero box and default values before splitting; archetype
					// values come later from ProcessBatchLists.
					entityList.Process(new BoundingBox3f(Vector3f.Zero, Vector3f.Zero), -1, 0, 0, 0, Vector3f.Zero, 0);

					List<InstancedEntityList> optimisedLists = new List<InstancedEntityList>();
					// BatchSplitter fills optimisedLists with sub-lists of this definition's
					// entities.
					batchSplitter.Split(entityList, ref optimisedLists);
					// Order matters: sub-lists are reordered, then given archetype LOD and scale
					// data, then height-snapped with the definition's MaxSlope, which reprocesses
					// them with that data.
					optimisedLists = OrderEntityLists(optimisedLists);
					ProcessBatchLists(archetypes, optimisedLists);
					RecalculateZPosition(ref optimisedLists, partition, entityListPair.Key.MaxSlope);

					foreach (InstancedEntityList currentEntityList in optimisedLists)
					{
						optimisedGrassEntityListsSubLists.Add(currentEntityList);
					}
				}

				int gridCount = 0;

				// Group up the lists into a spatial grid according to their spatial position.
				List<List<InstancedEntityList>> batchedGrassEntityLists = GenerateSpatialBatchLists(optimisedGrassEntityListsSubLists, Options);

				List<Scene> emptyScene = new List<Scene>();
				InteriorContainerNameMap dictionary = new InteriorContainerNameMap();

				// Create the separate containers based off of the spatial grid.
				foreach (List<InstancedEntityList> entityLists in batchedGrassEntityLists)
				{
					SceneSerialiserIMAP serialiser = new SceneSerialiserIMAP(Branch, emptyScene.ToArray(), null, null, "", "", dictionary, null);
					// Every grass container takes the task name; the files differ only by
					// gridCount.
					string containerName = String.Format("{0}", InstancePlacementTask.Name);
					IMAPContainer container = new IMAPContainer(containerName);

					// Each physics dictionary is named after a substituted dependency file,
					// without its extension.
					foreach (string refFile in filenames)
					{
						container.AddPhysicsDictionary(Path.GetFileNameWithoutExtension(refFile));
					}

					string imapFilename = Path.Combine(this.OutputDirectory, String.Format("{0}_{1}_{2}.imap", InstancePlacementTask.Name, InstancePlacementTask.PlacementType.ToString().ToLower(), gridCount));
					Log.MessageCtx(LOG_CTX, String.Format("Writing {0}...", imapFilename));

					// Entities are added once for each entry of platformLists, using the entry as
					// the platform key.
					foreach (string platform in platformLists)
					{
						foreach (InstancedEntityList entityList in entityLists)
						{
							container.AddGrassEntities(platform, entityList);
						}
					}

					// Entity and streaming boxes are set on the container before it is written.
					ProcessIMAPContainer(container);
					serialiser.WriteInstanceMapDataContainer(container, imapFilename);

					if (SerialiseManifestData)
					{
						ManifestDependency mainIMAPDependency = new ManifestDependency(imapFilename, referencedSceneNames.ToArray(), false);
						ManifestDependencies.Add(mainIMAPDependency);
					}

					// Generate stats if required.
					if (this.Options.GenerateDebugStats)
					{
						// Stats go in a reports folder named after the last directory of the first
						// input's scene path; e.g. a scene at maps/area/cont.xml gives area.
						InstancePlacementSerialiserInput input = InstancePlacementTask.Inputs.FirstOrDefault();
						String fullpath = Path.GetDirectoryName(input.SceneFilename);
						String[] directoryTokens = fullpath.Split(new char[] { Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar });
						String containerNameDir = directoryTokens[directoryTokens.Length - 1];

						InstanceStats stats = new InstanceStats(ContainerExtents, Options, InstancePlacementTask.Name, containerNameDir);
						stats.AddBatchList(entityLists);

						string directoryToSave = Branch.Environment.Subst("$(assets)/reports/InstancePlacement");
						directoryToSave = Path.Combine(directoryToSave, containerNameDir);
						if (!Directory.Exists(directoryToSave))
						{
							Directory.CreateDirectory(directoryToSave);
						}

						// One stats xml and one bitmap per grid group, named from the task name
						// and gridCount.
						String saveFile = Path.Combine(directoryToSave, String.Format("{0}_{1}_stats.xml", InstancePlacementTask.Name, gridCount));
						String saveThumbFile = Path.Combine(directoryToSave, String.Format("{0}_{1}_stats.bmp", InstancePlacementTask.Name, gridCount));
						stats.SaveStats(saveFile, saveThumbFile);
					}

					++gridCount;
				}
			}
			finally
			{
				// Closes the profile section even when serialisation throws.
				Log.ProfileEnd();
			}
		}

		/// <summary>
		/// Groups placed props by lower-case archetype and high detail name, merges in entities
		/// taken from the input scenes, resolves LOD and high detail archetypes, and builds KD
		/// batches in parallel. It then writes one entity imap, or a grid of instance imaps with
		/// optional high detail companions. Returns false when the shared log holds any errors
		/// after merging or after batching.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", 
			Justification = "Added warning message with exception message. Added to reduce hundreds of exceptions when build happens (cross thread collection modification.")]
		private bool ProcessPropInstances(InstanceObject[] instanceObjects)
		{
			Dictionary<String, InstancedEntityList> entityListDictionary = new Dictionary<string, InstancedEntityList>();

			// Separate the defintions out into entity lists that will share archetypes.
			foreach (InstanceObject instanceObject in instanceObjects)
			{
				// Names are lower-cased so keys and later archetype lookups match regardless of
				// case.
				String archetypeName = instanceObject.Definition.Name.ToLower();
				String highDetailName = instanceObject.Definition.HighDetailName.ToLower();

				// e.g. definition Tree_A with high detail Tree_A_Hi gives the key
				// tree_a:tree_a_hi.
				String key = archetypeName + ":" + highDetailName;
				if (!entityListDictionary.ContainsKey(key))
				{
					InstancedEntityList entityList = new InstancedEntityList();
					entityListDictionary.Add(key, entityList);
				}
				InstancedPropEntity newEntity = new InstancedPropEntity(archetypeName, highDetailName, instanceObject.Plane, instanceObject.Position, instanceObject.Rotation, instanceObject.Scale, instanceObject.Scale);
				entityListDictionary[key].Add(newEntity);
			}

			List<string> extraDependencies = new List<string>();
			// Also adds the objects it turns into entities to the output scene xml's excluded
			// objects, and returns the scenes they came from as extra dependencies.
			InstancedEntityList entities = GetInstancedEntitiesFromInputs(InstancePlacementTask.Inputs, InstancePlacementTask.Outputs.First(), out extraDependencies);

			// Grab any instanced entities from the entity scene input so that we can process them together.
			foreach (InstancedPropEntity entity in entities)
			{
				bool foundReference = false;
				String referenceKey = "";
				String archetypeName = entity.ArchetypeName.ToLower();
				foreach (String existingKey in entityListDictionary.Keys)
				{
					// A scene entity joins the first list whose part before ':' matches its
					// archetype, whatever that list's high detail name; with no match it goes
					// under a key with no ':' part.
					String lookupKey = existingKey.Split(':')[0];
					if (archetypeName == lookupKey)
					{
						foundReference = true;
						referenceKey = existingKey;
						break;
					}
				}

				if (foundReference)
				{
					entityListDictionary[referenceKey].Add(entity);
				}
				else
				{
					if (!entityListDictionary.ContainsKey(archetypeName))
					{
						InstancedEntityList entityList = new InstancedEntityList();
						entityListDictionary.Add(archetypeName, entityList);
					}
					entityListDictionary[archetypeName].Add(entity);
				}
			}
			Log.MessageCtx(LOG_CTX, String.Format("{0} objects from the scene file have been placed.", entities.Count()));
			// HasErrors covers every error logged so far on the shared log, not only those from
			// this method.
			if (Log.HasErrors) return false;

			Dictionary<String, TargetObjectDef> archetypes = new Dictionary<string, TargetObjectDef>();
			Dictionary<String, TargetObjectDef> archetypesHD = new Dictionary<string, TargetObjectDef>();
			IEnumerable<string> filenames = TextureMetadata.SelectedCategory.Dependencies;
			filenames = filenames.Concat(extraDependencies);
			// Extra dependencies are appended before substitution; Select is lazy, so each later
			// enumeration of filenames substitutes again.
			filenames = filenames.Select((string path) => { return path = Branch.Environment.Subst(path); });
			List<Scene> refScenes = new List<Scene>();
			foreach (string file in filenames)
			{
				Scene scene = SceneCollection.LoadScene(file);

				// Avoid any file being loaded twice.
				if (refScenes.Contains(scene) == false)
				{
					refScenes.Add(scene);
				}
			}

			List<string> dependencies = new List<string>();
			// Find all the archetypes used.
			foreach (String key in entityListDictionary.Keys)
			{
				String[] names = key.Split(':');
				String archetypeName = "";
				String highDetailArchetypeName = "";

				// Keys without ':' come only from scene entities and are looked up with the
				// single-name GetDefinition overload.
				if (names.Length > 1)
				{
					archetypeName = names[0];
					highDetailArchetypeName = names[1];
				}
				else
				{
					archetypeName = key;
					highDetailArchetypeName = "";
				}

				TargetObjectDef lodArchetype = null;
				TargetObjectDef highDetailArchetype = null;
				InstanceDefinition instanceDefinition = String.IsNullOrEmpty(highDetailArchetypeName) == true ?
					TextureMetadata.GetDefinition(archetypeName) : TextureMetadata.GetDefinition(archetypeName, highDetailArchetypeName);

				// An unknown archetype gets a new definition using its name as both LOD and high
				// detail name, added to the selected category so later lookups by that name find
				// it.
				if (instanceDefinition == null)
				{
					instanceDefinition = new InstanceDefinition(archetypeName, archetypeName);
					TextureMetadata.SelectedCategory.Definitions.Add(instanceDefinition);
				}

				// Scenes are searched in order, with later finds overwriting earlier ones, until
				// both archetypes have been found; only the scene at which that happens is
				// recorded as a dependency.
				foreach (Scene refScene in refScenes)
				{
					TargetObjectDef foundArchetype = refScene.FindObject(archetypeName);
					if (foundArchetype != null)
					{
						lodArchetype = foundArchetype;
					}

					TargetObjectDef foundHighDetailArchetype = refScene.FindObject(instanceDefinition.HighDetailName);
					if (foundHighDetailArchetype != null)
					{
						highDetailArchetype = foundHighDetailArchetype;
					}

					if (lodArchetype != null && highDetailArchetype != null)
					{
						if (!dependencies.Contains(Path.GetFileNameWithoutExtension(refScene.Filename)))
						{
							dependencies.Add(Path.GetFileNameWithoutExtension(refScene.Filename));
						}

						break;
					}
				}

				// Archetypes are keyed by the definition's lower-case name, which
				// ProcessBatchLists and the entity lookups below compare against ignoring case.
				String lodLookup = instanceDefinition.Name.ToLower();
				if (lodArchetype == null)
				{
					Log.WarningCtx(LOG_CTX, String.Format("Archetype \"{0}\" could not be found.", instanceDefinition.Name));
				}
				else if (!archetypes.ContainsKey(lodLookup))
				{
					archetypes.Add(lodLookup, lodArchetype);
				}

				if (highDetailArchetype == null)
				{
					Log.WarningCtx(LOG_CTX, String.Format("High detail archetype \"{0}\" could not be found.", instanceDefinition.HighDetailName));
				}
				else
				{
					String highDetailLookup = instanceDefinition.HighDetailName.ToLower();
					// High detail archetypes use the same lod:hd key that
					// WriteHighDetailEntityIMAP builds from each entity.
					if (!archetypesHD.ContainsKey(lodLookup + ":" + highDetailLookup))
					{
						archetypesHD.Add(lodLookup + ":" + highDetailLookup, highDetailArchetype);
					}
				}
			}

			// Attempt to reduce the number of entities in the lists besed on distance from any existing neighbour entities.
			Log.ProfileCtx(LOG_CTX, "Processing/optimising tree lists...");
			try
			{
				// Parallel workers share this collection, so each Add is done under a lock on it.
				ICollection<List<InstancedEntityList>> optimisedTreeEntityListsCollection = new List<List<InstancedEntityList>>();

				// Per tree type.
				ParallelOptions options = new ParallelOptions();
				// Parallelism here is bounded by the options' DegreeOfParallelism.
				options.MaxDegreeOfParallelism = Options.DegreeOfParallelism;
				Parallel.ForEach(entityListDictionary.Values, options, task =>
				{
					var entityList = task;
					// Each archetype group is split on its own, with reordering left at its
					// default of off.
					List<InstancedEntityList> optimisedEntityLists = OptimiseBatchLists(entityList, Options);
					lock (optimisedTreeEntityListsCollection)
					{
						optimisedTreeEntityListsCollection.Add(optimisedEntityLists);
					}
				});

				// Errors logged by workers stop the pass before anything is written.
				if (Log.HasErrors) 
                    return false;

                // No groups means nothing to write, which counts as success.
                if (optimisedTreeEntityListsCollection.Count == 0)
                    return true;

				// Grows to cover every batch's position box and later sets the grid origin and
				// extent.
				BoundingBox3f globalBound = new BoundingBox3f();
				// Put back all the entities in their range of influence.
				foreach (List<InstancedEntityList> optimisedEntityLists in optimisedTreeEntityListsCollection)
				{
					// Archetype LOD, orientation and scale data are applied before the position
					// boxes are read.
					ProcessBatchLists(archetypes, optimisedEntityLists);

					foreach (InstancedEntityList entityList in optimisedEntityLists)
					{
						globalBound.Expand(entityList.PositionBoundingBox);
					}
				}

				// Create the containers based off of the spatial grid.
				if (TextureMetadata.EnableEntityPlacement == true)
				{
					// With entity placement on, every prop goes into one container as an ordinary
					// entity with its own transform rather than as instanced lists.
					IMAPContainer container = new IMAPContainer();
					// Entity.Branch is static and has to be set before entities are created.
					Entity.Branch = Branch;

					float maxZRot = (float)(Math.PI * 2.0);
					// Seeded from the category seed; one angle is drawn per entity in iteration
					// order.
					Random random = new Random(TextureMetadata.SelectedCategory.RandomSeed);
					foreach (List<InstancedEntityList> optimisedEntityLists in optimisedTreeEntityListsCollection)
					{
						foreach (InstancedEntityList entityList in optimisedEntityLists)
						{
							InstancedEntity lodEntity = entityList.FirstOrDefault();

							InstanceDefinition instanceDefinition = TextureMetadata.GetDefinition(lodEntity.ArchetypeName);
							foreach (InstancedEntity entity in entityList)
							{
								TargetObjectDef archetype;
								if (!archetypes.TryGetValue(entity.ArchetypeName.ToLower(), out archetype))
								{
									Log.WarningCtx(LOG_CTX, String.Format("Archetype \"{0}\" could not be found.", entity.ArchetypeName));
									continue;
								}
								Entity newEntity = new Entity(archetype);
								newEntity.LODDistance = entityList.LODDistance;
								newEntity.IsInstancedObject = true;

								// Randomise the z rotation. This is given so that two trees are not perfectly linedup if you rotated the tree along its z plane.
								float zRot = (float)random.NextDouble() * maxZRot;

								// Determine our orientation matrix and apply it correctly the entity.
								Matrix34f orient = new Matrix34f();
								// With terrain orientation on, this builds a frame whose C axis is
								// the ground normal, with B and A from cross products against the
								// X axis. A new quaternion is slerped towards that frame by the
								// definition's OrientToTerrain and rotated about the normal by
								// zRot. With it off, the newly constructed matrix is used as is
								// and zRot goes unused.
								if (entityList.OrientToTerrain != 0)
								{
									Vector3f current = entity.GroundPlane.GetNormal();
									current.Normalise();

									orient.C = current;
									orient.B = Vector3f.Cross(current, new Vector3f(1.0f, 0.0f, 0.0f));
									orient.B.Normalise();
									orient.A = Vector3f.Cross(orient.B, orient.C);

									Quaternionf c0 = new Quaternionf();
									Quaternionf c1 = Quaternionf.FromMatrix34(orient);
									c0.PrepareSlerp(c1);
									c0.Slerp(instanceDefinition.OrientToTerrain, c0, c1);
									orient.FromQuaternionf(c0);
									orient.RotateUnitAxis(entity.GroundPlane.GetNormal(), zRot);
								}
								Quaternionf orientFinal = Quaternionf.FromMatrix34(orient);
								orientFinal.Normalise();

								newEntity.WorldTransformOverride = new Matrix34f(orientFinal);
								newEntity.WorldTransformOverride.Translation = entity.Position;
								// World bounds are the archetype's local box moved by rotation and
								// translation; the scale override set next doesn't enter this box.
								newEntity.Object.WorldBoundingBox = new BoundingBox3f(archetype.LocalBoundingBox);
								newEntity.Object.WorldBoundingBox.Transform(newEntity.WorldTransformOverride);
								newEntity.ScaleOverride = new Vector3f(entity.ScaleXY, entity.ScaleXY, entity.ScaleZ);

								container.AddEntity(newEntity);
							}
						}
					}

					List<Scene> emptyScene = new List<Scene>();
					InteriorContainerNameMap dictionary = new InteriorContainerNameMap();
					SceneSerialiserIMAP serialiser = new SceneSerialiserIMAP(Branch, emptyScene.ToArray(), null, null, "", "", dictionary, null);
					// The single entity imap is named <task>_<type>.imap.
					String imapFilename = Path.Combine(this.OutputDirectory, String.Format("{0}_{1}.imap", InstancePlacementTask.Name, InstancePlacementTask.PlacementType.ToString().ToLower(), ".imap"));

					Log.MessageCtx(LOG_CTX, String.Format("Writing {0}...", imapFilename));
					serialiser.Write(imapFilename, container);

					if (SerialiseManifestData)
					{
						ManifestDependency mainIMAPDependency = new ManifestDependency(imapFilename, dependencies.ToArray(), false);
						ManifestDependencies.Add(mainIMAPDependency);
					}
				}
				else
				{
					InstancePlacementSerialiserOutput output = InstancePlacementTask.Outputs.First();
					float xLength = globalBound.Max.X - globalBound.Min.X;
					float yLength = globalBound.Max.Y - globalBound.Min.Y;
					// A non-positive MaximumBoundLength means no limit: int.MaxValue makes both
					// counts 1, so one container holds everything.
					int maxLength = TextureMetadata.SelectedCategory.MaximumBoundLength > 0 ? TextureMetadata.SelectedCategory.MaximumBoundLength : int.MaxValue;
					// Cells per axis is the span over the cell length, truncated, plus one; e.g. a
					// span of 250 with length 100 gives 3.
					int xCount = (int)(xLength / maxLength) + 1;
					int yCount = (int)(yLength / maxLength) + 1;

					// Split the entities up based on the global bound and maximum imbound length.
					// Can't use a 2d array due to performance issues.
					IMAPContainer[][] containers = new IMAPContainer[xCount][];
					for (int i = 0; i < xCount; i++)
					{
						containers[i] = new IMAPContainer[yCount];
					}

					foreach (List<InstancedEntityList> optimisedEntityLists in optimisedTreeEntityListsCollection)
					{
						foreach (InstancedEntityList entityList in optimisedEntityLists)
						{
							Vector3f center = entityList.PositionBoundingBox.Centre();
							// A list goes to the cell holding its position box centre; e.g. a
							// centre 130 units past the global minimum with length 100 lands in
							// cell 1.
							int xIndex = (int)(center.X - globalBound.Min.X) / maxLength;
							int yIndex = (int)(center.Y - globalBound.Min.Y) / maxLength;

							if (containers[xIndex][yIndex] == null)
							{
								// Container names carry the grid cell, while the file names below
								// use a running index.
								string containerName = String.Format("{0}_{1}_{2}", InstancePlacementTask.Name, xIndex, yIndex);
								containers[xIndex][yIndex] = new IMAPContainer(containerName);

								// Add all the physics dictionaries separately.
								foreach (string refFile in filenames)
								{
									containers[xIndex][yIndex].AddPhysicsDictionary(Path.GetFileNameWithoutExtension(refFile));
								}
							}

							foreach (string platform in platformLists)
							{
								containers[xIndex][yIndex].AddTreeEntities(platform, entityList);
							}
						}
					}

					List<Scene> emptyScene = new List<Scene>();
					InteriorContainerNameMap dictionary = new InteriorContainerNameMap();
					SceneSerialiserIMAP serialiser = new SceneSerialiserIMAP(Branch, emptyScene.ToArray(), null, null, "", "", dictionary, null);
					int containerIndex = 0;
					for (int x = 0; x < xCount; x++)
					{
						for (int y = 0; y < yCount; y++)
						{
							if (containers[x][y] != null)
							{
								ProcessIMAPContainer(containers[x][y]);

								// containerIndex counts only filled cells in X-then-Y order, so
								// file numbers have no gaps; e.g. filled cells (0,1) and (2,0)
								// become _0 and _1.
								string imapFilename = Path.Combine(this.OutputDirectory, String.Format("{0}_{1}_{2}.imap", InstancePlacementTask.Name, InstancePlacementTask.PlacementType.ToString().ToLower(), containerIndex, ".imap"));
								
								// With high detail generation on, a companion _hi imap is written
								// first and linked from the main container by its name.
								if (TextureMetadata.EnableHighDefEntityGeneration == true)
								{
									string imapFilenameHD = Path.Combine(this.OutputDirectory, String.Format("{0}_{1}_{2}_hi.imap", InstancePlacementTask.Name, InstancePlacementTask.PlacementType.ToString().ToLower(), containerIndex, ".imap"));
									string imapHDContainerName = Path.GetFileNameWithoutExtension(imapFilenameHD);
									containers[x][y].SetInstancedDataIMAPLink(imapHDContainerName);
									Log.MessageCtx(LOG_CTX, String.Format("Writing {0}...", imapFilenameHD));
									WriteHighDetailEntityIMAP(archetypesHD, containers[x][y], imapHDContainerName, imapFilenameHD);
								}

								Log.MessageCtx(LOG_CTX, String.Format("Writing {0}...", imapFilename));
								serialiser.WriteInstanceMapDataContainer(containers[x][y], imapFilename);

								if (SerialiseManifestData)
								{
									ManifestDependency mainIMAPDependency = new ManifestDependency(imapFilename, dependencies.ToArray(), false);
									ManifestDependencies.Add(mainIMAPDependency);
								}

								++containerIndex;
							}
						}
					}
				}
			}
			finally
			{
				Log.ProfileEnd();
			}
			return true;
		}

		/// <summary>
		/// Calculates the entity and streaming bounding boxes of the container.
		/// </summary>
		/// <param name="container"></param>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", 
			Justification = "Added warning message with exception message.")]
		private void ProcessIMAPContainer(IMAPContainer container)
		{
			// Sets the entity box to the union of the lists' boxes, and the streaming box to that
			// box widened in X and Y by the largest list LOD distance plus the category's buffer;
			// e.g. entity X 0..100, LOD 150 and buffer 50 give streaming X -200..300.
			BoundingBox3f entityBoundingBox = new BoundingBox3f();
			// Only the first key of the tree and of the grass dictionaries is looked at.
			String lodName = container.InstanceEntityData.TreeEntitiesList.Keys.FirstOrDefault();
			int index = 0;
			float maxLODDistance = 0;

			if (!String.IsNullOrEmpty(lodName) && container.InstanceEntityData.TreeEntitiesList.ContainsKey(lodName))
			{
				foreach (InstancedEntityList entityList in container.InstanceEntityData.TreeEntitiesList[lodName])
				{
					// Indices run across all lists of that key in order, so they are unique within
					// the container, and are only assigned when high detail imaps are generated.
					if (TextureMetadata.EnableHighDefEntityGeneration)
					{
						foreach (InstancedPropEntity entity in entityList)
						{
							entity.Index = index;
							++index;
						}
					}

					entityBoundingBox.Expand(entityList.BoundingBox);
					if (entityList.LODDistance > maxLODDistance)
					{
						maxLODDistance = entityList.LODDistance;
					}
				}
			}

			lodName = container.InstanceEntityData.GrassEntitiesList.Keys.FirstOrDefault();
			if (!String.IsNullOrEmpty(lodName) && container.InstanceEntityData.GrassEntitiesList.ContainsKey(lodName))
			{
				foreach (InstancedEntityList entityList in container.InstanceEntityData.GrassEntitiesList[lodName])
				{
					entityBoundingBox.Expand(entityList.BoundingBox);
					if (entityList.LODDistance > maxLODDistance)
					{
						maxLODDistance = entityList.LODDistance;
					}
				}
			}

			// An empty container gets a zero-size box at the origin, which the LOD distance and
			// buffer then widen.
			if (entityBoundingBox.IsEmpty)
			{
				entityBoundingBox.Min = new Vector3f(0, 0, 0);
				entityBoundingBox.Max = new Vector3f(0, 0, 0);
			}

			BoundingBox3f streamingBox = new BoundingBox3f(entityBoundingBox);
			streamingBox.Min.X = streamingBox.Min.X - (maxLODDistance + TextureMetadata.SelectedCategory.StreamingBoundSizeBuffer);
			streamingBox.Max.X = streamingBox.Max.X + (maxLODDistance + TextureMetadata.SelectedCategory.StreamingBoundSizeBuffer);
			streamingBox.Min.Y = streamingBox.Min.Y - (maxLODDistance + TextureMetadata.SelectedCategory.StreamingBoundSizeBuffer);
			streamingBox.Max.Y = streamingBox.Max.Y + (maxLODDistance + TextureMetadata.SelectedCategory.StreamingBoundSizeBuffer);

			container.EntityBoundingBox = entityBoundingBox;
			container.StreamingBoundingBox = streamingBox;
		}

		/// <summary>
		/// Given a list of archetypes and the actual instanced entity data, generates a high def entity imap file with a high detail archetype.
		/// </summary>
		/// <param name="archetypes"></param>
		/// <param name="entityLists"></param>
		private void WriteHighDetailEntityIMAP(Dictionary<string, TargetObjectDef> archetypes, IMAPContainer instancedEntityContainer, string containerName, string outputFile)
		{
			// Clone the LOD IMAP.
			BoundingBox3f boundingBox = new BoundingBox3f();
			// Builds a container with empty boxes and the instanced container's physics
			// dictionaries, then turns each entity under its first tree key into an ordinary
			// entity of its high detail archetype, falling back to the name:name key and skipping
			// entities with neither. Duplicate checking is off while adding and on again before
			// writing.
			IMAPContainer newContainer = new IMAPContainer(containerName, boundingBox, boundingBox);
			newContainer.AddPhysicsDictionaryRange(instancedEntityContainer.PhysicsDictionaries);
			newContainer.DisableEntityDuplicationCheck = true;

			// Only the first tree key's lists are copied.
			string treeKey = instancedEntityContainer.InstanceEntityData.TreeEntitiesList.Keys.First();
			if (instancedEntityContainer.InstanceEntityData.TreeEntitiesList.ContainsKey(treeKey))
			{
				foreach (InstancedEntityList entityList in instancedEntityContainer.InstanceEntityData.TreeEntitiesList[treeKey])
				{
					foreach (InstancedPropEntity entity in entityList)
					{
						string archKey = entity.ArchetypeName.ToLower() + ":" + entity.HighDetailArchetypeName.ToLower();
						// e.g. Tree_A with high detail Tree_A_Hi tries tree_a:tree_a_hi, then
						// tree_a:tree_a.
						string fallbackArchKey = entity.ArchetypeName.ToLower() + ":" + entity.ArchetypeName.ToLower();
						Entity newEntity = null;
						TargetObjectDef archetype = null;
						if (archetypes.ContainsKey(archKey))
						{
							archetype = archetypes[archKey];
							newEntity = new Entity(archetype);
						}
						else if (archetypes.ContainsKey(fallbackArchKey))
						{
							archetype = archetypes[fallbackArchKey];
							newEntity = new Entity(archetype);
						}
						else continue;

						InstanceDefinition definition = null;
						if (!string.IsNullOrEmpty(entity.HighDetailArchetypeName))
						{
							definition = TextureMetadata.GetDefinition(entity.ArchetypeName, entity.HighDetailArchetypeName);
						}
						else
						{
							definition = TextureMetadata.GetDefinition(entity.ArchetypeName);
						}

						// The high detail LOD distance replaces the entity's default only when
						// positive.
						if (definition != null && definition.HighDetailLODDistance > 0)
						{
							newEntity.LODDistance = definition.HighDetailLODDistance;
						}

						// The stored rotation is used directly, with no random z spin added.
						newEntity.WorldTransformOverride = new Matrix34f(entity.Rotation);
						newEntity.WorldTransformOverride.Translation = entity.Position;
						newEntity.Object.WorldBoundingBox = new BoundingBox3f(archetype.LocalBoundingBox);
						newEntity.Object.WorldBoundingBox.Transform(newEntity.WorldTransformOverride);
						newEntity.ScaleOverride = new Vector3f(entity.ScaleXY, entity.ScaleXY, entity.ScaleZ);
						newContainer.AddEntity(newEntity);
					}
				}
			}
			newContainer.DisableEntityDuplicationCheck = false;

			Log.MessageCtx(LOG_CTX, String.Format("Writing {0}...", outputFile));
			List<Scene> emptyScene = new List<Scene>();
			InteriorContainerNameMap dictionary = new InteriorContainerNameMap();
			SceneSerialiserIMAP serialiser = new SceneSerialiserIMAP(Branch, emptyScene.ToArray(), null, null, "", "", dictionary, null);
			serialiser.WriteInstanceMapDataContainer(newContainer, outputFile);
		}

		/// <summary>
		/// Generates a list of instanced entities that have a reference to an external file which is included in the texture files.
		/// </summary>
		/// <param name="inputs"></param>
		/// <returns></returns>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", 
			Justification = "Added warning message with exception message.")]
		private InstancedEntityList GetInstancedEntitiesFromInputs(IEnumerable<InstancePlacementSerialiserInput> inputs, InstancePlacementSerialiserOutput output, out List<string> additionalDependencies)
		{
			// Turns objects in the input scenes that reference a dependency scene, and whose
			// drawable type uses one of the category's shaders, into instanced prop entities.
			// Their GUIDs are appended to the output scene xml's excluded_objects, and the scenes
			// they came from are returned as additional dependencies.
			additionalDependencies = new List<string>();
			InstancedEntityList entities = new InstancedEntityList();
			// With no shaders in the category no object can match, so the inputs aren't read and
			// the output scene xml is not copied.
			if (TextureMetadata.SelectedCategory.Shaders.Count == 0)
				return entities;

			foreach (InstancePlacementSerialiserInput input in inputs)
			{
				if (string.IsNullOrWhiteSpace(input.SceneFilename))
					continue;

				Scene scene = SceneCollection.LoadScene(input.SceneFilename);
				Dictionary<Scene, List<TargetObjectDef>> lookup = new Dictionary<Scene, List<TargetObjectDef>>();
				// Find all the archetypes used.
				foreach (TargetObjectDef obj in scene.Walk(Scene.WalkMode.DepthFirst))
				{
					string refFile = obj.RefFile;
					if (refFile == null)
						continue;
					
					string sceneName = Path.GetFileNameWithoutExtension(refFile);
					// An object counts only if its ref file's name matches a dependency file name,
					// ignoring case and extension; e.g. ref props/trees.xml matches dependency
					// deps/trees.xml.
					IEnumerable<string> validDependency = TextureMetadata.SelectedCategory.Dependencies.Where(dependency => (
						string.Compare(Path.GetFileNameWithoutExtension(dependency), sceneName, true) == 0));
					if (!validDependency.Any())
						continue;

					// The reference scene is fetched from SceneCollection by name; a miss logs a
					// warning and skips the object.
					Scene refScene = SceneCollection.GetScene(sceneName);
					if (refScene == null)
					{
						Log.WarningCtx(LOG_CTX, String.Format("Unable to find external reference \"{0}\" in file \"{1}\".", obj.Name, obj.RefFile));
						continue;
					}

					if (!lookup.ContainsKey(refScene))
					{
						lookup.Add(refScene, new List<TargetObjectDef>());
					}

					lookup[refScene].Add(obj);
				}

				List<Guid> excludedGuids = new List<Guid>();
				// Entry names inside the reference zip: the ref name plus a drawable or fragment
				// export extension and a zip extension.
				String entityFileSuffix = "." + FileTypeUtils.GetExportExtension(FileType.Drawable) + "." + FileTypeUtils.GetExportExtension(FileType.ZipArchive);
				String fragmentFileSuffix = "." + FileTypeUtils.GetExportExtension(FileType.Fragment) + "." + FileTypeUtils.GetExportExtension(FileType.ZipArchive);
				foreach (KeyValuePair<Scene, List<TargetObjectDef>> refSceneInfo in lookup)
				{
					String zipFilename = Path.ChangeExtension(refSceneInfo.Key.Filename, "zip");
					String sceneCacheName = Path.Combine(CacheDirectory, InstancePlacementTask.Name, Path.GetFileNameWithoutExtension(refSceneInfo.Key.Filename));
					if (!Directory.Exists(sceneCacheName))
					{
						Directory.CreateDirectory(sceneCacheName);
					}

					Dictionary<String, FragmentType> gatheredTypes = new Dictionary<String, FragmentType>();
					foreach (TargetObjectDef archetype in refSceneInfo.Value)
					{
						TargetObjectDef sceneArchetype = refSceneInfo.Key.FindObject(archetype.RefName);
						if (sceneArchetype == null)
							continue;
						
						if (sceneArchetype.IsFragment())
							continue;
							
						if (sceneArchetype.IsMiloTri())
							continue;
							
						FragmentType fragType = null;
						// Each ref name's type file is read once per reference scene and cached in
						// gatheredTypes for later objects with the same ref name.
						if (!gatheredTypes.ContainsKey(archetype.RefName))
						{
							String fragZipFilename = archetype.RefName;
							if (sceneArchetype.IsFragment())
							{
								fragZipFilename += fragmentFileSuffix;
							}
							else
							{
								fragZipFilename += entityFileSuffix;
							}

							// The reference scene's zip sits beside its xml with the same name,
							// e.g. trees.xml gives trees.zip.
							if (!File.Exists(zipFilename))
							{
								Log.WarningCtx(LOG_CTX, String.Format("Unable to find zip archive {0}.", zipFilename));
								continue;
							}
							MemoryStream typeStream = Zip.ExtractFile(zipFilename, fragZipFilename);
							if (typeStream == null)
							{
								Log.WarningCtx(LOG_CTX, String.Format("Unable to find file {0} in zip archive.", fragZipFilename));
								continue;
							}

							// A nested extraction: the drawable's own zip is read out of the scene
							// zip, then entity.type out of that.
							typeStream = Zip.ExtractFile(typeStream, "entity.type");
							if (typeStream == null)
							{
								Log.WarningCtx(LOG_CTX, String.Format("Unable to find file {0} in zip archive.", archetype.RefName + entityFileSuffix));
								continue;
							}

							// Write to disk for rage loader.
							String filenameOnly = Path.GetFileNameWithoutExtension(fragZipFilename) + ".type";
							String filenameFull = Path.Combine(sceneCacheName, filenameOnly);
							FileStream outputTypeFile = new FileStream(filenameFull, FileMode.Create);
							typeStream.WriteTo(outputTypeFile);
							outputTypeFile.Close();

							fragType = new FragmentType(Log);
							if (!fragType.LoadFromFile(filenameFull))
							{
								Log.Error("Unable to load {0} to gather material information.", filenameFull);
								continue;
							}

							gatheredTypes.Add(archetype.RefName, fragType);
							
							// Delete cached file.
							File.Delete(filenameFull);
						}
						else
						{
							fragType = gatheredTypes[archetype.RefName];
						}

						// An entity is created for each shader whose preset name matches a
						// category shader ignoring case, so an object with two matching shaders
						// yields two entities and two GUID entries.
						for (int shaderIndex = 0; shaderIndex < fragType.ShadingGroup.Shaders.Count(); shaderIndex++)
						{
							Shader shader = fragType.ShadingGroup.Shaders.ElementAt(shaderIndex);
							IEnumerable<string> filteredShader = TextureMetadata.SelectedCategory.Shaders.Where(shaderName => (string.Compare(shader.PresetName, shaderName, true) == 0));
							if (filteredShader.Any())
							{
								// The rotation is the node transform relative to its parent;
								// translation and scale are taken from the node as they are.
								Matrix34f invParentNodeTransform = Matrix34f.Identity;
								if (archetype.Parent != null)
								{
									invParentNodeTransform = archetype.Parent.NodeTransform.Inverse();
								}
								
								Vector3f translation = archetype.NodeTransform.Translation;
								Quaternionf quaternion = new Quaternionf(invParentNodeTransform * archetype.NodeTransform);
								Vector3f nodeScale = archetype.NodeScale; // use node scale as it is in scene space
								// Scene entities have no high detail name and an empty ground
								// plane, and use node scale X for XY and node scale Z for Z.
								InstancedEntity newEntity = new InstancedPropEntity(archetype.RefName, "", new Plane(), translation, quaternion, nodeScale.X, nodeScale.Z);
								entities.Add(newEntity);
								excludedGuids.Add(archetype.AttributeGuid);

								if (!additionalDependencies.Contains(refSceneInfo.Key.Filename))
								{
									additionalDependencies.Add(refSceneInfo.Key.Filename);
								}
							}
						}
					}
				}

				// The output scene xml is created from the input scene only when missing; later
				// passes edit the existing copy.
				string newDirPath = Path.GetDirectoryName(output.SceneXml);
				if (!Directory.Exists(newDirPath))
				{
					Directory.CreateDirectory(newDirPath);
				}

				if (!File.Exists(output.SceneXml))
				{
					File.Copy(input.SceneFilename, output.SceneXml);

					FileInfo info = new FileInfo(output.SceneXml);
					info.IsReadOnly = false;
					info.Refresh();
				}

				// Resets the file's attributes, read-only included, so the document can be saved
				// below.
				File.SetAttributes(output.SceneXml, FileAttributes.Normal);

				// Each GUID is appended as a new excluded_object element with a guid attribute
				// under /scene/excluded_objects, which is created when missing; existing entries
				// are kept.
				if (excludedGuids.Count > 0)
				{
					XDocument document;
					XmlReaderSettings readerSettings = new XmlReaderSettings();
					// DTDs are ignored and no resolver is set, so no external entities are fetched
					// while reading.
					readerSettings.DtdProcessing = DtdProcessing.Ignore;
					readerSettings.XmlResolver = null;
					using (XmlReader reader = XmlReader.Create(output.SceneXml, readerSettings))
					{
						document = XDocument.Load(reader);
					}
					var excludedObjectsNode = document.XPathSelectElement("/scene/excluded_objects");
					if (excludedObjectsNode == null)
					{
						excludedObjectsNode = new XElement("excluded_objects");
					}

					foreach (Guid guid in excludedGuids)
					{
						XElement excludedObject = new XElement("excluded_object");
						XAttribute guidAttribute = new XAttribute("guid", guid);
						excludedObject.Add(guidAttribute);
						excludedObjectsNode.Add(excludedObject);
					}

					var sceneNode = document.XPathSelectElement("/scene");
					if (excludedObjectsNode.Parent == null)
					{
						sceneNode.Add(excludedObjectsNode);
					}
					document.Save(output.SceneXml);
				}
			}
			return entities;
		}
		#endregion

		#region Auxiliary Methods

		/// <summary>
		/// Generates a <= CELL_SIZE list of equal placement tasks for the given bounds.
		/// </summary>
		/// <param name="minX"></param>
		/// <param name="minY"></param>
		/// <param name="maxX"></param>
		/// <param name="maxY"></param>
		/// <returns></returns>
		public static IEnumerable<PlacementTask> CreatePlacementTasks(float minX, float maxX, float minY, float maxY, float resolution)
		{
			// Yields lazily, every Y for each X, from the minimum in steps of resolution with the
			// maximum excluded; e.g. X 0..3 and Y 0..2 at resolution 1 give six points, starting
			// (0,0), (0,1), (1,0).
			for (float x = minX; x < maxX; x += resolution)
			{
				for (float y = minY; y < maxY; y += resolution)
				{
					yield return new PlacementTask(x, y);
				}
			}
		}
		#endregion // Auxiliary Methods

		#region Test Code

		/// <summary>
		/// Creates a preview instance placement serialiser configuration file from a zip file containing all the export data to file. 
		/// It basically substitutes a texture name in so that the processor can come back to the same file multiple times with different masks that are only
		/// specified as a command line argument and have no external data.
		/// </summary>
		/// <param name="inputZipFile"></param>
		/// <param name="inputTexture"></param>
		/// <returns></returns>
		public static InstancePlacementSerialiserConfig CreatePreviewConfiguration(string inputZipFile, string inputTexture)
		{
			// Builds a preview config: extracts <container>_collision.zip from the input zip into
			// the branch cache under maps/<branch>/<container>, unpacks it, and makes one task per
			// metadata category whose name parses as a placement type. Returns null when the
			// collision zip is missing. Load must have run, since Branch, Log and TextureMetadata
			// are read.
			string containerName = Path.GetFileNameWithoutExtension(inputZipFile);
			string collisionZipFilename = containerName + "_collision.zip";
			string autogenReferencesDir = Path.Combine(Branch.Project.Cache, "maps", Branch.Name, containerName);
			string autogenZipExtractionDir = Path.Combine(autogenReferencesDir, Path.GetFileNameWithoutExtension(collisionZipFilename));
			string autoGenZipFilename = Path.Combine(autogenReferencesDir, collisionZipFilename);
			string sceneXmlFilename = Path.ChangeExtension(inputZipFile, ".xml");
			string autoGenSceneOverridesFilename = Path.Combine(autogenReferencesDir, Path.GetFileName(sceneXmlFilename));
			string autoGenPlacementAdditionsFilename = Path.Combine(autogenReferencesDir, "InstancePlacementAdditions.xml");
			IEnumerable<String> extractedFiles = null;

			MemoryStream inputCollisionZipData = Zip.ExtractFile(inputZipFile, collisionZipFilename);
			
			if (inputCollisionZipData == null)
			{
				return null;
			}
			
			if (!Directory.Exists(autogenZipExtractionDir))
			{
				Directory.CreateDirectory(autogenZipExtractionDir);
			}

			FileStream extractedZipOutputDataStream = new FileStream(autoGenZipFilename, FileMode.Create);
			inputCollisionZipData.WriteTo(extractedZipOutputDataStream);
			extractedZipOutputDataStream.Close();
			
			Zip.ExtractAll(autoGenZipFilename, autogenZipExtractionDir, true, null, out extractedFiles);

			InstancePlacementSerialiserOptions options = new InstancePlacementSerialiserOptions();
			List<InstancePlacementSerialiserTask> tasks = new List<InstancePlacementSerialiserTask>();

			// Add a task for every instance category found in the configuration file.
			foreach (InstanceCategory category in TextureMetadata.Categories)
			{
				InstancePlacementType type = InstancePlacementType.Undefined;
				// Categories whose names don't parse as a placement type, ignoring case, are
				// skipped with a warning.
				if (!Enum.TryParse<InstancePlacementType>(category.Name, true, out type))
				{
					Log.WarningCtx(LOG_CTX, String.Format("Unable to find instance placement type {0}.  Skipping...", category.Name));
					continue;
				}

				// Convert our input texture by replacing the category name in the input texture.
				string convertedTexturePath = inputTexture.Replace("$(instance_category)", category.Name);
				List<InstancePlacementSerialiserInputTexture> inputTextures = new List<InstancePlacementSerialiserInputTexture>();
				// A '*' makes the converted path a file pattern within its directory, and every
				// match becomes an input texture; e.g. masks/$(instance_category)_*.tif for
				// category Grass lists masks/Grass_*.tif.
				if (convertedTexturePath.Contains("*"))
				{
					string directory = Path.GetDirectoryName(convertedTexturePath);
					string pattern = Path.GetFileName(convertedTexturePath);
					string[] files = Directory.GetFiles(directory, pattern);
					foreach (string file in files)
					{
						inputTextures.Add(new InstancePlacementSerialiserInputTexture(file, InstancePlacementTextureType.UserInput));
					}
				}
				else
				{
					inputTextures.Add(new InstancePlacementSerialiserInputTexture(convertedTexturePath, InstancePlacementTextureType.UserInput));
				}

				List<InstancePlacementSerialiserInput> inputs = new List<InstancePlacementSerialiserInput>();
				InstancePlacementSerialiserInput input = new InstancePlacementSerialiserInput(sceneXmlFilename, autoGenZipFilename);
				inputs.Add(input);

				string autogenDirectory = Path.Combine(autogenReferencesDir, "instance_placement");

				List<InstancePlacementSerialiserOutput> outputs = new List<InstancePlacementSerialiserOutput>();
				InstancePlacementSerialiserOutput output = new InstancePlacementSerialiserOutput(autogenDirectory, null, null, autoGenSceneOverridesFilename, autoGenPlacementAdditionsFilename);
				outputs.Add(output);

				List<InstancePlacementIntersectionInput> intersectionInputs = new List<InstancePlacementIntersectionInput>();
				List<String> dependencies = new List<String>();
				// Every task carries the container name, so all categories share one cached bounds
				// partition in Process.
				InstancePlacementSerialiserTask task = new InstancePlacementSerialiserTask(containerName, inputs, intersectionInputs, inputTextures, outputs, dependencies, type);
				tasks.Add(task);
			}
			return new InstancePlacementSerialiserConfig(options, tasks);
		}
		#endregion // Test Code
	}
}
