using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Composition;
using LORVIVIO.Interop.Incredibuild.XGE;
using LORVIVIO.Base.Logging;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Core.Attributes;
using LORVIVIO.Pipeline.Services;
using LORVIVIO.SceneXml;
using LORVIVIO.Model.GlobalTXD;
using System.IO;
using System.IO.Compression;

namespace LORVIVIO.Pipeline.Processor.Map
{

	[Export(typeof(IProcessor))]
	[ProcessorFlags(ProcessorFlags.None)]
	public class ParentTextureDictionary 
		: MapProcessorBase
	{
		public ParentTextureDictionary()
			: base(DESCRIPTION)
		{
		}
				
		#region IProcessor Re-Implementation

		private static readonly string DESCRIPTION = "Parent Texture Dictionary Processor";
		private static readonly string LOG_CTX = "ParentTxd PreProcess";

		private static GlobalRoot GtxdRoot;

		/// <summary>
		/// Parse assets and dependent assets.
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

			ICollection<IProcess> resProcesses = new List<IProcess>();
			ICollection<IContentNode> resDependencies = new List<IContentNode>();
			bool result = true;

			IFilesystemNode globalTxdXmlFile = process.GetParameter<IFilesystemNode>(Consts.Textures_ParentTextureDictionaryModel, null);

			if (globalTxdXmlFile != null)
			{
				// Two-pass prebuild: the first pass asks for the GTXD model file to be synced and
				// returns the process, and the second pass, once Prepared, does the actual work.
				if (process.State == ProcessState.Waiting)
				{
					process.State = ProcessState.Prepared;
					resProcesses.Add(process);
					resDependencies.Add(globalTxdXmlFile);
					syncDependencies = resDependencies;
					resultantProcesses = resProcesses;
				}
				else if (process.State == ProcessState.Prepared)
				{
					process.State = ProcessState.Processing;

					if (System.IO.File.Exists(globalTxdXmlFile.AbsolutePath))
					{
						// The parsed GlobalRoot is static, so the first model file loaded is
						// reused by every later process and run in this domain, even if a
						// different file is supplied.
						if (GtxdRoot == null)
						{
							GtxdRoot = new GlobalRoot(globalTxdXmlFile.AbsolutePath, System.IO.Path.Combine(param.Branch.Assets, "maps", "Textures"), ValidationOptions.DontValidate, true);
						}

						// discatch the case where the GTXD xml definition could not be opened.
						if (GtxdRoot != null)
						{
							// The return value is ignored, so a failed extraction does not change
							// the prebuild result.
							ProcessDictionaryTextures(param, process, GtxdRoot);
						} 
					}
					else
					{
						string message = String.Format("Process {0} parameter's file doest not exists: {1}",
							Consts.Textures_ParentTextureDictionaryModel, globalTxdXmlFile.AbsolutePath);

						param.Log.ErrorCtx(LOG_CTX, message);
						result = false;
					}
				}
			}
			else
			{
				param.Log.ErrorCtx(LOG_CTX, "Process does not contain the {0} parameter", Consts.Textures_ParentTextureDictionaryModel);
				result = false;
			}

			syncDependencies = resDependencies;
			resultantProcesses = resProcesses;

			return result;
		}

		/// <summary>
		/// Process execution.
		/// </summary>
		/// <param name="param"></param>
		/// <param name="processes"></param>
		/// <param name="tools"></param>
		/// <param name="tasks"></param>
		/// <returns></returns>
		public override bool Prepare(IEngineParameters param, IEnumerable<IProcess> processes,
									out IEnumerable<ITool> tools, out IEnumerable<ITask> tasks)
		{
			tools = new List<ITool>();
			tasks = new List<ITask>();
			// All work happens during Prebuild, so this processor never schedules tools or tasks.
			return false;
		}

		/// <summary>
		/// Duplicate the entire map texture zip archive and parent all the textures to 
		/// the global texture dictionary defined in the gtxd.pso.meta file.
		/// </summary>
		private bool ProcessDictionaryTextures(IEngineParameters param, IProcess process, GlobalRoot gtxdRoot)
		{
			Asset input = process.Inputs.First() as Asset;
			Asset output = process.Outputs.First() as Asset;

			string archiveInputFilepath = input.AbsolutePath;
			string archiveOutputFilepath = output.AbsolutePath;

			// Cuts at the first '.' in the whole path, so a dot in a directory name shortens the
			// result to that point; IndexOf returning -1 makes Substring throw.
			string txdRelPath = archiveInputFilepath.Substring(0, archiveInputFilepath.IndexOf("."));
			// B* 1703742: Same archive name in different directories can result in them being overwtriten by each other.
			string extractionPath = Path.Combine(Path.GetDirectoryName(archiveOutputFilepath), Path.GetFileName(txdRelPath));

			// create the temp location if it doesn't yet exist.
			if (!System.IO.Directory.Exists(extractionPath))
			{
				System.IO.Directory.CreateDirectory(extractionPath);
			}

			IEnumerable<String> zipEntries;
			bool extractionResult = true;
			// A forced rebuild re-extracts everything; otherwise only newer entries are extracted,
			// and zipEntries comes from whichever call runs.
			if (process.Rebuild == RebuildType.Force || param.Flags.HasFlag(EngineFlags.ForceRebuild))
			{
				extractionResult = Zip.ExtractAll(archiveInputFilepath, extractionPath, false, null, out zipEntries);
			}
			else
			{
				extractionResult = Zip.ExtractNewer(archiveInputFilepath, extractionPath, null, out zipEntries);
			}
			
			
			if (!extractionResult)
			{
				param.Log.ErrorCtx(LOG_CTX, "Extracting '{0}' to '{1}' failed.", archiveInputFilepath, extractionPath);
				return false;
			}

			string mapName = LORVIVIO.Platform.Filename.GetBasename(archiveInputFilepath);
			string mapSectionName = (string)process.Parameters[Consts.MapProcess_MapSectionName];

			// With no parent dictionary, the output archive is neither deleted nor rewritten, and
			// the method still returns true.
			GlobalTextureDictionary parent = GlobalRoot.GetSourceDictionaryParent(mapName, mapSectionName, gtxdRoot);

			// B* 837913: Only test the following assets are parented correctly if there
			// is a source GTXD for it.
			if (parent != null)
			{
				IList<string> globalTextures = new List<string>();
				// Get all the textures that the dictionary belongs to, including the ones on the global texture dictionary
				GlobalRoot.GetAllPromotedTexturesFromBase(parent, ref globalTextures);

				// Set a holder for all the new textures that are extracted from the dictionary
				List<string> zippableFiles = new List<string>();
				foreach(String extractedFile in zipEntries)
				{
					// Only these texture extensions are filtered, with case-sensitive matches; any
					// other file is copied through unchanged.
					if (Path.GetExtension(extractedFile) == ".tcl" ||
						Path.GetExtension(extractedFile) == ".tif" ||
						Path.GetExtension(extractedFile) == ".dds")
					{
						string txdFileName = Path.GetFileNameWithoutExtension(extractedFile);

						// Filter the textures that we will include in the final TXD package
						// 1. Make sure they're not on the globalTextures, because those texture should not be on child TXDs
						//    but this check is done for errors/debugging purposes.
						IEnumerable<string> filterTexture = globalTextures.Where(globalTexture => String.Compare(txdFileName, globalTexture, true) == 0);
						// Matching is by file name without extension and ignores case, so
						// "Rock.dds" is dropped when "rock" has been promoted.
						if (filterTexture.Count() == 0)
						{
							zippableFiles.Add(extractedFile);
						}
						else
						{
							param.Log.WarningCtx(LOG_CTX, "'{0}' will be omitted from '{1}/{2}' because it has been promoted to the global texture dictionary.", txdFileName, mapSectionName, mapName);
						}
					}
					else
					{
						// If it's not a texture
						zippableFiles.Add(extractedFile);
					}
				}

				// Delete the zip file if it currently exists.
				if (System.IO.File.Exists(output.AbsolutePath))
					System.IO.File.Delete(output.AbsolutePath);

				// The output is rebuilt from zipEntries only, so whether other files in the
				// extraction folder are included depends on what the extract call reported.
				Zip.Create(param.Branch, output.AbsolutePath, zippableFiles);
			}

			return true;
		}
		#endregion // IProcessor Re-Implementation
	}

} // LORVIVIO.Pipeline.Processor.Map namespace
