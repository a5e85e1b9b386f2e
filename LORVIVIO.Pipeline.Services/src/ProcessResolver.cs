using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.IO;
using LORVIVIO.Pipeline.Core; // IProcessor interface

using LORVIVIO.Pipeline.Core.Build; // File/Asset statics

using LORVIVIO.Pipeline.Content; // Asset/IProcess base types.
using LORVIVIO.Pipeline.Content.Algorithm; // Search methods.
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Tasks;
using LORVIVIO.Base.Windows.Dialogs;

namespace LORVIVIO.Pipeline.Services
{
    /// <summary>
    /// Static helper class for resolving output paths to engine processes.
    /// </summary>
    public static class ProcessResolver
    {
        #region Constants
        private static readonly string DEFAULT_PROCESSOR = "LORVIVIO.Pipeline.Processor.Platform.Rage";
        private static readonly string LOG_CTX = "Process Resolver";
        private static readonly string[] DEFAULT_INVALID_EXTENSIONS = new string[] 
        { 
            ".rpf" 
        };
        #endregion // Constants

        #region Controller Methods

        /// <summary>
        /// Resolve function; recursively resolving as necessary.
        /// </summary>
        public static IEnumerable<IProcess> ResolveProcessRecursive(IEngineParameters param, IContentTree tree, IEnumerable<String> filenames, bool assetBuilderOverride = false)
        {
            // The first pass runs on the caller's filenames; later passes only ever run on outputs
            // of the pass before.
            IEnumerable<IProcess> resolvedLevel = Resolve(param, tree, filenames);
            List<IProcess> results = new List<IProcess>(resolvedLevel);

            // The loop keys off the first pass only: if no outfit pre-process step resolves there,
            // outputs are never fed back unless the override is set.
            bool hasOutfitPreProcessProcess = resolvedLevel.Any(p => p.ProcessorClassName == "LORVIVIO.Pipeline.Processor.Character.OutfitPreProcess");
            // Ends once a pass resolves nothing. Outputs that keep resolving back to processes
            // would keep this loop running forever.
            while (resolvedLevel.Any() && (hasOutfitPreProcessProcess || assetBuilderOverride)) //As long as we are still resolving to content pipeline processes.
            {
                IEnumerable<IContentNode> outputs = resolvedLevel.SelectMany(p => p.Outputs);
                //Collect output filesystem node's full paths.  Exclude anything under the target path because those will never be input files;
                //Output can not map back to target paths.
                IEnumerable<String> outputPaths = outputs.OfType<IFilesystemNode>().Where(n => !(n.AbsolutePath.StartsWith("$(target)"))).Select(n => n.AbsolutePath);

                // Each pass replaces resolvedLevel, so only the newest outputs are searched next,
                // while results keeps every pass in order.
                resolvedLevel = Resolve(param, tree, outputPaths);
                results.AddRange(resolvedLevel);
            }

            return results;
        }

        /// <summary>
        /// General single-level of resolving.  Note the difference between this and ResolveProcessRecursive.  This function exists for convenience and to avoid duplicate recursive logic in different algorithms.
        /// This will almost certainly require a little bit more looking at to really make sense of how it really works.
        /// </summary>
        public static IEnumerable<IProcess> Resolve(IEngineParameters param, IContentTree tree, IEnumerable<String> filenames)
        {
            // A filename can be added here more than once, once for each node that found no
            // process, so the default resolver may see duplicates.
            ICollection<String> unresolvedFilenames = new List<String>();
            ICollection<IProcess> processes = new List<IProcess>();

            //Added to support directory resolution properly and to allow the handling of files as well (for instance zips).
            //Resolution should be:
            //* Look for folder.
            //** Then look for zips that match that folder.
            //*** Then look for underlying objects within that folder as a fallback.
            //* If folder is not found then look for files.
            //** Then look for zips.
            //*** Then look for underlying objects within that zip as a fallback.
            ICollection<IContentNode> contentNodes = new List<IContentNode>();
            // This list is reset for each filename, so only directories found for that input
            // are searched.
            ICollection<IContentNode> staticDirectories = new List<IContentNode>();
            
            foreach (String filename in filenames)
            {
                param.Log.Message(LOG_CTX, "Input filename: {0}.", filename);
                // Reset per filename so that only this input's nodes are searched in the first
                // loop below.
                contentNodes = new List<IContentNode>();
                staticDirectories = new List<IContentNode>();

                /**
                  * Is there a parent directory that contains the file in question?  It's possible this file was a part of the output
                  * for a definition/aggregator process.  In that case, the file exists but the parent directory does not.
                  */
                if (tree.HasParentDirectory(filename))
                {
                    // When one parent matches, the filename is recorded on it under
                    // Convert_Filenames. Every matching input is appended, so the list grows with
                    // each file resolved through the same parent.
                    IContentNode parentDirectory = tree.GetParentDirectoryFromWildcard(filename);
                    if (parentDirectory != null)
                    {
                        contentNodes.Add(parentDirectory);
                        
                        if(!parentDirectory.Parameters.ContainsKey(Constants.Convert_Filenames))
                            parentDirectory.Parameters.Add(Constants.Convert_Filenames, new List<String>());
                        (parentDirectory.Parameters[Constants.Convert_Filenames] as List<String>).Add(filename);
                    }
                    else
                    {
                        // When no single parent matches, every candidate parent is searched, with
                        // no filename recorded on any of them.
                        contentNodes.AddRange(tree.GetParentDirectories(filename));
                    }

                    // This path assumes at least one parent node was found, because First throws
                    // on an empty list.
                    if (param.Flags.HasFlag(EngineFlags.Preview))
                    {
                        // A process is to be built whose Input is a StaticDirectory, 
                        // this can be a simple check, just create it if necessary.

                        #region Custom Preview
                        IContentNode content = contentNodes.First();
                        if (content is StaticDirectory)
                        {
                            (content as StaticDirectory).StaticFiles.Add(tree.CreateFile(filename));
                        }
                        else
                        {
                            // Any parent that is not already static is swapped for a static copy
                            // holding just this file. The file then becomes the process input
                            // rather than the whole directory.
                            StaticDirectory staticDirectory = tree.CreateStaticDirectoryFromDirectory(content as LORVIVIO.Pipeline.Content.Directory) as StaticDirectory;
                            staticDirectory.StaticFiles.Add(tree.CreateFile(filename));
                            contentNodes.Clear();
                            contentNodes.Add(staticDirectory);
                        }
                        #endregion
                    }
                }
                else if (tree.IsDirectory(filename))
                {
                    IEnumerable<IContentNode> childDirectories = tree.GetDirectories(filename);
                    if (childDirectories != null)
                    {
                        foreach (IContentNode directory in childDirectories.ToList())
                        {
                            // The existing state is kept, so a node shared between inputs keeps
                            // whichever state it was given first.
                            if (!System.IO.Directory.Exists(filename) && !directory.Parameters.ContainsKey(Constants.Content_State))
                            {
                                directory.Parameters.Add(Constants.Content_State, ContentState.Fail);
                            }
                            else if (!directory.Parameters.ContainsKey(Constants.Content_State))
                            {
                                directory.Parameters.Add(Constants.Content_State, ContentState.Success);
                            }
                            staticDirectories.Add(directory);
                        }
                    }
                    else
                    {
                        // The tree has the path as a directory but no child nodes, so one node is
                        // created and is marked Fail when it is missing on disk.
                        IContentNode childDirectory = tree.CreateDirectory(filename);
                        if (!System.IO.Directory.Exists(filename) && !childDirectory.Parameters.ContainsKey(Constants.Content_State))
                        {
                            childDirectory.Parameters.Add(Constants.Content_State, ContentState.Fail);
                        }
                        else if (!childDirectory.Parameters.ContainsKey(Constants.Content_State))
                        {
                            childDirectory.Parameters.Add(Constants.Content_State, ContentState.Success);
                        }
                        contentNodes.Add(childDirectory);
                    }
                }
                else
                {
                    // Neither a known parent nor a directory, so the path is treated as a plain
                    // file and is marked Fail when it is missing.
                    IContentNode childFile = tree.CreateFile(filename);
                    if (!System.IO.File.Exists(filename) && !childFile.Parameters.ContainsKey(Constants.Content_State))
                    {
                        childFile.Parameters.Add(Constants.Content_State, ContentState.Fail);
                    }
                    else if (!childFile.Parameters.ContainsKey(Constants.Content_State))
                    {
                        childFile.Parameters.Add(Constants.Content_State, ContentState.Success);
                    }
                    contentNodes.Add(childFile);
                }

                foreach(IContentNode node in contentNodes)
                {
                    IEnumerable<IProcess> search = Search.FindProcessesWithInput(tree, node);

                    if (search.Any())
                    {
                        processes.AddRange(search);
                    }
                    else
                    {

                        // Any node with no process counts the whole filename as unresolved, even
                        // if another node for the same filename did resolve.
                        unresolvedFilenames.Add(filename);
                    }
                }

                foreach (IContentNode node in staticDirectories)
                {
                    IEnumerable<IProcess> search = Search.FindProcessesWithInput(tree, node);

                    if (search.Any())
                    {
                        processes.AddRange(search);
                    }
                    else
                    {

                        unresolvedFilenames.Add(filename);
                    }
                }
            }

            // Default processes are only built with the Default flag, and unresolved names are
            // otherwise just counted in the log.
            if (param.Flags.HasFlag(EngineFlags.Default) && unresolvedFilenames.Any())
            {
                IEnumerable<IProcess> defaultProcesses = ResolveDefault(param, tree, unresolvedFilenames);
                processes.AddRange(defaultProcesses);
            }
            else 
            {
                if (unresolvedFilenames.Any())
                    param.Log.Warning("Unresolved files ({0}) but Default Resolver is disabled.", unresolvedFilenames.Count);
                else
                    param.Log.Message("All filenames resolved to {0} processes.", processes.Count);
            }

            // One last time.
            return (processes);
        }

        /// <summary>
        /// Default resolver.
        /// </summary>
        /// This is the big one.  This function takes any remaining, unresolved filenames 
        /// and construcs an asset-to-asset converter
        /// engine process.
        /// 
        public static IEnumerable<IProcess> ResolveDefault(IEngineParameters param, IContentTree tree, IEnumerable<String> filenames)
        {
            ICollection<IProcess> processes = new List<IProcess>();
            List<string> resolvableFilenames = new List<string>();
            foreach (String filename in filenames)
            {
                // Paths are lower-cased here so that the export and processed roots, lower-cased
                // the same way further down, can be cut out by plain string Replace.
                String fullpath = Path.GetFullPath(filename).ToLower();
                if (System.IO.Directory.Exists(fullpath))
                {
                    // Only the top level is taken: files in subfolders of a folder given as input
                    // get no default process.
                    String[] files = System.IO.Directory.GetFiles(fullpath, "*.*", SearchOption.TopDirectoryOnly);
                    resolvableFilenames.AddRange(files.Select(f => Path.GetFullPath(f).ToLower()));
                }
                else
                {
                    // In this case we don't resolve filenames with certain extensions as they
                    // are not top-level assets we handle; and require another process to determine
                    // how to convert them.  This is likely a User error, e.g. trying to convert a
                    // .rpf to another format; which we currently don't handle.
                    String extension = Path.GetExtension(fullpath);
                    // The extension keeps the case of the lower-cased path, so ".RPF" is also
                    // rejected.
                    if (DEFAULT_INVALID_EXTENSIONS.Contains(extension))
                    {
                        param.Log.Error("Cannot resolve build path for '{0}'.  It is not a valid independent asset.", fullpath);
                        continue;
                    }

                    resolvableFilenames.Add(fullpath);
                }
            }
            
            foreach (String filename in resolvableFilenames)
            {
                #region Preview specific changes.
                if (param.Flags.HasFlag(EngineFlags.Preview))
                {
                    Asset fileAsset = tree.CreateAsset(filename, LORVIVIO.Platform.Platform.Independent) as Asset;
                    if (fileAsset == null)
                    {
                        param.Log.WarningCtx(LOG_CTX, "Input file does not resolve to Content.Asset content type.  It will be ignored.  Filename: {0}.", filename);
                        continue;
                    }
                    // In preview the output goes under $(preview) with the same name, for example
                    // "a/b/car.zip" gives "$(preview)/car.zip", and the branch-root check is
                    // skipped.
                    String previewPath = Path.Combine("$(preview)", string.Format("{0}.{1}", fileAsset.Basename, fileAsset.Extension));
                    IContentNode previewAsset = tree.CreateAsset(previewPath, LORVIVIO.Platform.Platform.Independent);

                    ProcessBuilder fileBuilder = new ProcessBuilder(DEFAULT_PROCESSOR, tree);
                    fileBuilder.Inputs.Add(fileAsset);
                    fileBuilder.Outputs.Add(previewAsset);
                    IProcess fileProcess = fileBuilder.ToProcess();
                    processes.Add(fileProcess);
                    continue;
                } //if
                #endregion // Preview specific changes.

                // Determine whether the filename is already branch-mapped.  This will
                // depend on where the input file resides (export or processed).
                if (!filename.StartsWith(param.Branch.Export, StringComparison.OrdinalIgnoreCase) &&
                    !filename.StartsWith(param.Branch.Processed, StringComparison.OrdinalIgnoreCase))
                {
                    param.Log.ErrorCtx(LOG_CTX, "Input file is not under export or processed root path; cannot convert.  Filename: {0}.  Processed root path: {1}.  Export path: {2}.",
                        filename, param.Branch.Processed, param.Branch.Export);
                    continue;
                }

                #region Ignore incorrect extensions.
                Asset currentFile = tree.CreateAsset(filename, LORVIVIO.Platform.Platform.Independent) as Asset;

                if (currentFile == null)
                {
                    param.Log.WarningCtx(LOG_CTX, "Input file does not resolve to Content.Asset content type.  It will be ignored.  Filename: {0}.", filename);
                    continue;
                }

                // A missing file still gets a process, only marked Fail; the state is left alone
                // if the node already has one.
                if (!System.IO.File.Exists(filename) && !currentFile.Parameters.ContainsKey(Constants.Content_State))
                {
                    currentFile.Parameters.Add(Constants.Content_State, ContentState.Fail);
                }
                else if (!currentFile.Parameters.ContainsKey(Constants.Content_State))
                {
                    currentFile.Parameters.Add(Constants.Content_State, ContentState.Success);
                }
                #endregion // Ignore incorrect extensions.

                string export = Path.GetFullPath(param.Branch.Export).ToLower();
                string processed = Path.GetFullPath(param.Branch.Processed).ToLower();
                // The export root is removed first, then the processed root. For example, with
                // export "c:\x\export", the input "c:\x\export\a\b.zip" becomes
                // "$(target)\a\b.zip". Replace removes the root anywhere in the path, not just at
                // the start.
                string newFilename = "$(target)" + filename.Replace(export, "").Replace(processed, "");
                // Zip inputs build a packfile output, so "$(target)\a\b.zip" becomes
                // "$(target)\a\b.rpf".
                if (newFilename.EndsWith(".zip"))
                    newFilename = Path.ChangeExtension(newFilename, ".rpf");
                IContentNode end = tree.CreateAsset(newFilename, LORVIVIO.Platform.Platform.Independent);

                ProcessBuilder builder = new ProcessBuilder(DEFAULT_PROCESSOR, tree);
                builder.Inputs.Add(currentFile);
                builder.Outputs.Add(end);
                IProcess process = builder.ToProcess();
                processes.Add(process);
            }

            return (processes);
        }
        #endregion // Controller Methods
    }
} // LORVIVIO.Pipeline.Services namespace
