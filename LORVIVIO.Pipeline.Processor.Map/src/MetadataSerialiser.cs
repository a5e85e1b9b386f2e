using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Composition;
using LORVIVIO.Interop.Incredibuild.XGE;
using LORVIVIO.Base.Logging;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Core.Attributes;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Services;
using System.IO;
using LORVIVIO.Pipeline.Services.AssetProcessor;
using LORVIVIO.Pipeline.Processor.Common;
using LORVIVIO.Pipeline.Services.Metadata;
using LORVIVIO.Platform;

namespace LORVIVIO.Pipeline.Processor.Map
{
	[Export(typeof(IProcessor))]
	[ProcessorFlags( ProcessorFlags.None )]
	public partial class MetadataSerialiser :
		ProcessorBase
	{
		#region Constants

		private static readonly string DESCRIPTION = "Map Metadata Serialiser";
		private static readonly string LOG_CTX = "Map Metadata Serialiser";
		private static readonly int defaultMaxTasksPerJob_ = 25;
		private static readonly int defaultLODTaskWeight_ = 10;

		#endregion // Constants

		#region Constructor(s)

		public MetadataSerialiser()
			: base( DESCRIPTION )
		{
		}

		#endregion // Constructor(s)

		#region Public methods

		/// <summary>
		/// Verify the IMAP stream directory output and mark the process as prebuilt.
		/// </summary>
		/// <param name="param"></param>
		/// <param name="process"></param>
		/// <param name="processors"></param>
		/// <param name="owner"></param>
		/// <param name="syncDependencies"></param>
		/// <param name="resultantProcesses"></param>
		/// <returns></returns>
		public override bool Prebuild(IEngineParameters param, IProcess process, IProcessorCollection processors, IContentTree owner,
										out IEnumerable<IContentNode> syncDependencies, out IEnumerable<IProcess> resultantProcesses)
		{
			bool result = true;

			// Find the built data directory from the output connections.
			IContentNode imapStreamDir = GetIMAPStreamDirOutput(param, process);
			// A missing output directory fails the prebuild, but the process is still marked
			// Prebuilt and returned below.
			result &= (null != imapStreamDir);

			ICollection<IProcess> resProcesses = new List<IProcess>();
			process.State = ProcessState.Prebuilt;
			resProcesses.Add(process);

			syncDependencies = new List<IContentNode>();
			resultantProcesses = resProcesses;

			return (result);
		}

		/// <summary>
		/// Main process execution method; and preamble for asset processing methods.
		/// </summary>
		/// <param name="param"></param>
		/// <param name="processes"></param>
		/// <param name="tools"></param>
		/// <param name="tasks"></param>
		/// <returns></returns>
		public override bool Prepare(IEngineParameters param, IEnumerable<IProcess> processes,
									out IEnumerable<ITool> tools, out IEnumerable<ITask> tasks)
		{
			// Load parameters for this processor [1].
			this.LoadParameters(param);
			// These parameters are cast directly; a value stored with another type throws an
			// InvalidCastException here.
			int maxTasksPerJob = this.Parameters.ContainsKey(Consts.MetadataSerialiser_MaxTasksPerJobParameterName) ? (int)this.Parameters[Consts.MetadataSerialiser_MaxTasksPerJobParameterName] : defaultMaxTasksPerJob_;
			int lodTaskWeight = this.Parameters.ContainsKey(Consts.MetadataSerialiser_LODTaskWeightParameterName) ? (int)this.Parameters[Consts.MetadataSerialiser_LODTaskWeightParameterName] : defaultLODTaskWeight_;
			string nonSerialisedTimeCycleTypes = this.Parameters.ContainsKey(Consts.MetadataSerialiser_NonSerialisedTimeCycleTypesParameterName) ? (string)this.Parameters[Consts.MetadataSerialiser_NonSerialisedTimeCycleTypesParameterName] : string.Empty;

			// Create our XGE task with allow_remote = false because this job uses a
			// huge amount of memory.
			bool result = true;
			// Defaults to local-only execution because the job's memory use is large; the engine
			// parameters may override this.
			bool allowRemote = GetXGEAllowRemote(param, false);
			ITool xgeTool = XGEFactory.GetMapProcessorTool(
				param.Log, param.Branch.Project.Config, XGEFactory.MapToolType.MetadataSerialiser2, "Map Metadata Serialiser", allowRemote);
			ITaskJobGroup xgeJobGroup = new TaskGroup("Map Metadata Serialiser", null, null, null, null);
			
			// Replaced by the out argument on the next line; the empty array only satisfies
			// definite assignment.
			var taskJobs = new ITaskJob[0];
			result &= this.CreateTaskJobsFromProcesses(param, processes, xgeTool, maxTasksPerJob, lodTaskWeight, nonSerialisedTimeCycleTypes, out taskJobs);

			// Add the task jobs we were supplied with to the task group.
			foreach (ITaskJob taskJob in taskJobs)
			{
				xgeJobGroup.Tasks.Add(taskJob);
			}

			tools = new List<ITool>(new ITool[] { xgeTool });
			tasks = new List<ITask>(new ITask[] { xgeJobGroup });

			return (result);
		}
		#endregion // Public methods

		#region Private methods

		/// <summary>
		/// Retrieve IMAP directory output Content-Tree node; null if none specified.
		/// </summary>
		/// <param name="param"></param>
		/// <param name="process"></param>
		/// <returns></returns>
		private IContentNode GetIMAPStreamDirOutput(IEngineParameters param, IProcess process)
		{
			IContentNode imapStreamDir = process.Outputs.FirstOrDefault(n => (n is LORVIVIO.Pipeline.Content.Directory));
			if (null == imapStreamDir)
			{
				param.Log.ErrorCtx(LOG_CTX, "No IMAP stream directory node attached to process.  Aborting.");
			}

			return (imapStreamDir);
		}

		/// <summary>
		/// Groups processes into named buckets, each becoming one build job. Everything stays in a
		/// single bucket unless an ITYP merge is present, more than one combine document is used,
		/// or the weighted task count exceeds maxTasksPerJob. Example: 20 non-LOD processes plus 1
		/// LOD with weight 10 gives 30 &gt; 25, so the work is split.
		/// </summary>
		private Dictionary<string, IEnumerable<IProcess>> SplitProcessesIntoBuckets(IEnumerable<IProcess> processes, int maxTasksPerJob, int lodTaskWeight)
		{
			Dictionary<string, IEnumerable<IProcess>> taskBuckets = new Dictionary<string, IEnumerable<IProcess>>();
			SortedSet<string> uniqueMetadataAssetCombineDefinitionDocuments = new SortedSet<string>();
			int numTasks = 0;
			bool hasITYPMergeProcess = false;

			// Get the number of tasks in total and check if we have an ITYP merge process
			foreach (IProcess process in processes)
			{
				if(process.Parameters.ContainsKey(Consts.MetadataSerialiser_ITYPMergeParameterName))
				{
					hasITYPMergeProcess |= (bool)process.Parameters[Consts.MetadataSerialiser_ITYPMergeParameterName];
				}

				// Check if the process has an IMAP combine document and adds it to the list of distinct combine documents.
				if (process.Parameters.ContainsKey(Consts.MetadataSerialiser_AssetCombineDocumentPathnameParameterName))
				{
					uniqueMetadataAssetCombineDefinitionDocuments.Add((string)process.Parameters[Consts.MetadataSerialiser_AssetCombineDocumentPathnameParameterName]);
				}

				// A process with no LOD parameter counts as non-LOD and weighs 1; a LOD process
				// weighs lodTaskWeight.
				if (!process.Parameters.ContainsKey(Consts.MetadataSerialiser_IsLODParameterName) || !(bool)process.Parameters[Consts.MetadataSerialiser_IsLODParameterName])
				{
					numTasks++;
				}
				else
				{
					// LOD Processes are more expensive
					numTasks += lodTaskWeight;
				}
			}

			int itymergejobNum = 1;
			// Processes sharing a combine document stay together in the same bucket(s), so two
			// distinct documents always force a split even when the total is small.
			if (hasITYPMergeProcess || uniqueMetadataAssetCombineDefinitionDocuments.Count > 1 || numTasks > maxTasksPerJob)
			{
				Dictionary<string, List<IProcess>> combineDocumentMapping = new Dictionary<string, List<IProcess>>();
				foreach (IProcess attachToProcess in processes)
				{
					// Processes without a combine document all share the empty-string group.
					string combineDocument = "";
					if (attachToProcess.Parameters.ContainsKey(Consts.MetadataSerialiser_AssetCombineDocumentPathnameParameterName))
					{
						combineDocument = (string)attachToProcess.Parameters[Consts.MetadataSerialiser_AssetCombineDocumentPathnameParameterName];
					}
					if (attachToProcess.Parameters.ContainsKey(Consts.MetadataSerialiser_ITYPMergeParameterName))
					{
						bool hasITYPMergeParam = (bool)attachToProcess.Parameters[Consts.MetadataSerialiser_ITYPMergeParameterName];
						if (hasITYPMergeParam)
						{
							// Each ITYP merge process gets its own uniquely numbered group, so
							// merge processes are never batched together even if they share a
							// combine document.
							combineDocument = string.Format("ITYP Merge Job {0}", itymergejobNum++);
						}
					}
					if (!combineDocumentMapping.ContainsKey(combineDocument))
					{
						combineDocumentMapping.Add(combineDocument, new List<IProcess>());
					}
					combineDocumentMapping[combineDocument].Add(attachToProcess);
				}

				int taskNum = 1;
				foreach (var pair in combineDocumentMapping)
				{
					int taskCounter = 0;
					List<IProcess> groupedProcesses = new List<IProcess>();
					// Do LOD processes first.
					IEnumerable<IProcess> lodProcesses = pair.Value.Where(process => process.Parameters.ContainsKey(Consts.MetadataSerialiser_IsLODParameterName) && (bool)process.Parameters[Consts.MetadataSerialiser_IsLODParameterName]);
					foreach (IProcess groupedProcess in lodProcesses)
					{
						groupedProcesses.Add(groupedProcess);
					}
					// LOD Processes are more expensive
					if (lodProcesses.Count() > 0)
					{
						// All LODs in a group count as one LOD weight plus one per extra LOD.
						// Example: 3 LODs at weight 10 give 12. LODs are never split across
						// buckets, so a bucket can exceed maxTasksPerJob.
						taskCounter += lodTaskWeight + lodProcesses.Count() - 1;
					}
					// Do nonLOD processes second so they appear after the LOD processes in the list of inputs.  Analysis will then automatically pick the LOD files before the non LOD ones.
                    IEnumerable<IProcess> nonLODProcesses = pair.Value.Where(process => !process.Parameters.ContainsKey(Consts.MetadataSerialiser_IsLODParameterName) || !(bool)process.Parameters[Consts.MetadataSerialiser_IsLODParameterName]);
					foreach (IProcess process in nonLODProcesses)
					{
						// The check runs before adding, so a bucket closes only once a further
						// non-LOD process arrives; a LOD-heavy start can therefore leave a full
						// bucket holding a single non-LOD process.
						if (taskCounter >= maxTasksPerJob)
						{
							// taskNum runs across all groups, so bucket names stay unique as
							// dictionary keys; a repeated name would make Add throw.
							string taskBucketName = string.Format("Map Metadata Serialiser {0}", taskNum++);
							taskBuckets.Add(taskBucketName, groupedProcesses);

							taskCounter = 0; // Reset counter
							groupedProcesses = new List<IProcess>();
						}
						groupedProcesses.Add(process);
						taskCounter++;
					}

					// An empty remainder is skipped, so no empty job is created.
					if (groupedProcesses.Count > 0)
					{
						// Include whatever is left in the task bucket.
						string taskBucketName = string.Format("Map Metadata Serialiser {0}", taskNum++);
						taskBuckets.Add(taskBucketName, groupedProcesses);
					}
				}
			}
			else
			{
				taskBuckets.Add("Map Metadata Serialiser", processes);
			}

			return taskBuckets;
		}

		#endregion // Private methods
	}
} // LORVIVIO.Pipeline.Processor.Map namespace
