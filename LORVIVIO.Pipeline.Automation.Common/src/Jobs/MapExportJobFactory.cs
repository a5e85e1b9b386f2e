/*
 * Builds map export jobs from DCC source filenames. Each file is looked up in the content tree,
 * and the processes that take it as input are found. For each process whose class name matches the
 * Dcc3dsmaxExportProcessor string, its output file paths are collected, and the textures named in
 * each output's scene XML are gathered. That texture list is narrowed through a Perforce check
 * before the MapExportJob is built. Both public Create overloads go through CreateBasicJob, which
 * returns null for a rejected file. They then attach a UserRequestTrigger for the current Windows
 * user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Content.Algorithm;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.SceneXml;
using LORVIVIO.SourceControl.Perforce;
using System.Xml.Linq;
using LORVIVIO.Pipeline.Automation.Common.Export;
using System.IO;
using LORVIVIO.Pipeline.Automation.Common.Triggers;
using LORVIVIO.Base.Logging;
using LORVIVIO.Pipeline.Automation.Common.Utils;

namespace LORVIVIO.Pipeline.Automation.Common.Jobs
{
    /// <summary>
    /// Stateless factory; every call works only on its arguments and the content tree, so calls do
    /// not affect each other.
    /// </summary>
    public static class MapExportJobFactory
    {
        /// <summary>
        /// Builds one job and gives its trigger a fresh Guid, the current UTC time and a
        /// placeholder description. Returns null when CreateBasicJob rejects the file.
        /// </summary>
        public static MapExportJob Create(IBranch branch, 
            IContentTree tree, 
            P4API.P4Connection p4, 
            string mapDccFilename, 
            bool network)            
        {
            MapExportJob exportJob = CreateBasicJob(branch, tree, p4, mapDccFilename, network);
            if (null == exportJob) return null;
            
            // A deferred Select over the job's export processes, handed to the trigger as the list
            // of paths the user asked to process.
            IEnumerable<string> pathnamesToProcess = exportJob.ExportProcesses.Select(p => p.DCCSourceFilename);
            exportJob.Trigger = new Triggers.UserRequestTrigger(Environment.UserName, pathnamesToProcess, Guid.NewGuid(), 
                DateTime.UtcNow, "No description provided - please do!");                

            return exportJob;
        }


        /// <summary>
        /// Builds one job per filename, in input order. An empty input yields an empty list. Any
        /// rejected filename discards the jobs already built.
        /// </summary>
        public static IEnumerable<MapExportJob> Create(IBranch branch, 
            IContentTree tree, 
            P4API.P4Connection p4, 
            IEnumerable<string> mapDccFilenames, 
            bool network)
        {
            ICollection<MapExportJob> exportJobs = new List<MapExportJob>();
            foreach (string mapDccFilename in mapDccFilenames)
            {
                MapExportJob exportJob = CreateBasicJob(branch, tree, p4, mapDccFilename, network);

                // Stops at the first failure and returns no jobs, so nothing from a partial batch
                // is submitted.
                if (null == exportJob) return new List<MapExportJob>();  //  if any files fail, best not to submit anything at all.
                IEnumerable<string> pathnamesToProcess = exportJob.ExportProcesses.Select(p => p.DCCSourceFilename);
                // Unlike the single-file overload, this uses the two-argument trigger constructor,
                // so no id, time or description is passed here.
                exportJob.Trigger = new Triggers.UserRequestTrigger(Environment.UserName, pathnamesToProcess);
                exportJobs.Add(exportJob);
            }
            return exportJobs;
        }

        #region Private Methods
        /// <summary>
        /// Return an export job for a map section.
        /// </summary>
        /// <param name="branch"></param>
        /// <param name="tree"></param>
        /// <param name="p4"></param>
        /// <param name="mapDccFilename"></param>
        /// <param name="network"></param>
        /// <returns></returns>
        private static MapExportJob CreateBasicJob(IBranch branch, IContentTree tree, P4API.P4Connection p4, string mapDccFilename, bool network)
        {
            // A file unknown to the content tree is rejected with a warning before any node is
            // created for it.
            if (!tree.IsFile(mapDccFilename))
            {
                Log.Log__Warning("DCC Source File: {0} is not a max file known by the Content-Tree.  Ignoring.", mapDccFilename);
                return null;  //  if any files fail, best not to submit anything at all.
            }
            IContentNode fileNode = tree.CreateFile(mapDccFilename);
            // FirstOrDefault serves only as an existence check. The loop below still walks every
            // process that takes the file as input.
            IEnumerable<IProcess> processes = Search.FindProcessesWithInput(tree, fileNode);
            IProcess mapProcess = processes.FirstOrDefault();

            if (null == mapProcess)
            {
                Log.Log__Warning("DCC Source File: {0} is not a map.  Ignoring.", mapDccFilename);
                return null;  //  if any files fail, best not to submit anything at all.
            }

            string mapName = Path.GetFileNameWithoutExtension(mapDccFilename).ToLower();
            List<String> outputProcessFiles = new List<string>();
            List<String> texturesRequired = new List<string>();
            foreach (IProcess subProcess in processes)
            {
                // Exact, case-sensitive match on the processor class name. Processes of any other
                // class add no outputs or textures.
                if (subProcess.ProcessorClassName.Equals("LORVIVIO.Pipeline.Processor.Common.Dcc3dsmaxExportProcessor"))
                {
                    foreach (IContentNode output in subProcess.Outputs)
                    {
                        if (output is LORVIVIO.Pipeline.Content.File)
                        {
                            LORVIVIO.Pipeline.Content.File subfile = output as LORVIVIO.Pipeline.Content.File;
                            outputProcessFiles.Add(subfile.AbsolutePath);
                            // A .zip output is paired with a sibling scene XML, e.g. out/sec_a.zip
                            // gives out/sec_a.xml. That XML path is added to the outputs even when
                            // the file is missing on disk.
                            if (subfile.AbsolutePath.EndsWith(".zip"))
                            {
                                String sceneXMLPath = Path.ChangeExtension(subfile.AbsolutePath, ".xml");
                                outputProcessFiles.Add(sceneXMLPath);
                                if (System.IO.File.Exists(sceneXMLPath))
                                {
                                    Scene scene = Scene.Load(sceneXMLPath, LORVIVIO.SceneXml.LoadOptions.All, false);
                                    if (null != scene)
                                    {
                                        // Appends this scene's texture filenames to the shared
                                        // list through the ref argument, so textures from every
                                        // zip output build up in one list.
                                        scene.GetSceneTextureFilenames(ref texturesRequired, true);
                                    }
                                    else
                                    {
                                        // A failed load is only logged. The job is still built,
                                        // just without this scene's textures.
                                        Log.Log__Error("Scene XML load of {0} for map name {1} failed, texture usage couldn't be found!", sceneXMLPath, mapDccFilename);
                                    }
                                }
                                else
                                {
                                    Log.Log__Error("Scene XML file does not exist! {0}", sceneXMLPath);
                                }

                            }
                        }
                    }
                    // Adds any File outputs whose paths the loop above has not already listed.
                    outputProcessFiles.AddRange(subProcess.Outputs.OfType<LORVIVIO.Pipeline.Content.File>().Select(output => output.AbsolutePath).Where(path => !outputProcessFiles.Contains(path)).ToList());                  
                }
            }
            // An empty texture list is only logged; the job is still created.
            if (!texturesRequired.Any())
            {
                Log.Log__Message("No source textures in map section {0} to check in map network export job setup.", mapDccFilename);
            }
            // Passes a copy of the gathered textures to the Perforce check. Only the returned list
            // is stored in the job.
            List<string> texturesRequiredFinal = CommonFuncs.GetTexturesRequiredToSend(p4, texturesRequired.ToList());     

            if (texturesRequiredFinal.Count == 0)
            {
                Log.Log__Message("No edited source textures to send with map network export job.");
            }

            // The job lists this single DCC file as its source, together with every collected
            // output path and the filtered textures.
            MapExportJob exportJob = new MapExportJob(branch, tree, new string[]{mapDccFilename},
                outputProcessFiles.ToList(), texturesRequiredFinal,   network);

            return exportJob;

        }
        #endregion // Private Methods
    }
} // LORVIVIO.Pipeline.Automation.Common.Jobs namespace
