using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Pipeline.Services.AssetProcessor;
using LORVIVIO.Platform;

namespace LORVIVIO.Pipeline.AssetProcessor.Operations
{
    /// <summary>
    /// Operation copying the animation export entries into the output,
    /// each under its file name.
    /// </summary>
    internal class RenameAnimation : IAssetProcessorOperation
    {
        #region Member Data
        private const String PROPERTY_SUFFIX = "_DO_NOT_RESOURCE";
        private const String PROPERTY_MATERIAL_NAME = "MaterialIndex_DO_NOT_RESOURCE";
        #endregion // Member Data

        #region Public Properties

        public Operation Operation
        {
            get { return (Operation.Rename); }
        }
        #endregion // Public Properties

        #region Public Methods

        public bool Run(AssetProcessorTask task, CommandOptions options, IUniversalLog log, IEnumerable<Tuple<String, ZipArchive>> inputs, ZipArchive output)
        {
            ZipArchive animInput = null;
            Dictionary<String, ZipArchive> cacheInput = new Dictionary<String, ZipArchive>();

            // At least one element is required, though the elements are not otherwise read.
            if (!task.Elements.Any())
            {
                log.ErrorCtx("Assetprocessor RenameAnimation", "No animation cache directory was given to processor elements.");
                return (false);
            }

            // Process all the child zips in turn.
            foreach (Tuple<String, ZipArchive> asset in inputs)
            {
                String file = asset.Item1;
                ZipArchive input = asset.Item2;

                // .ift.zip, .icd.zip extensions.  We need to ensure we strip
                // out the .icd as we need to determine the correct files.
                String pathSection = Path.GetFileNameWithoutExtension(file);
                FileType filetype = FileTypeUtils.ConvertExtensionToFileType(Path.GetExtension(pathSection));
                switch (filetype)
                {
                    case FileType.AnimFile:
                        // If several animation inputs exist, only the last one is used.
                        animInput = input;
                        break;
                    case FileType.ClipDictionary:
                        // Add throws if the same path comes in twice; the dictionary is filled but
                        // never read afterwards.
                        cacheInput.Add(file, input);
                        break;
                    case FileType.CutsceneMetadata:
                    default:
                        // Skip any other inputs.
                        log.DebugCtx("Assetprocessor RenameAnimation", "Skipping input file: {0}", file);
                        break;
                }
            }

            // If we don't have the animation export entry, we have no animations so there
            // is no point in continuing.
            if (animInput == null)
            {
                // With no animation input the task fails, and Main stops the remaining tasks.
                return (false);
            }

            foreach (var entry in animInput.Entries)
            {
                // Entries are flattened to their file names, so equal names from different folders
                // collide.
                CopyZipEntry(output, entry, entry.Name);
            }

            return (true);
        }
        #endregion // Public Methods

        #region Private Methods
        private ZipArchiveEntry CopyZipEntry(ZipArchive output, ZipArchiveEntry inputEntry, string newName)
        {
            ZipArchiveEntry outputEntry = output.CreateEntry(newName);
            using (Stream outStream = outputEntry.Open())
            {
                using (Stream inStream = inputEntry.Open())
                {
                    inStream.CopyTo(outStream);
                }
            }
            return outputEntry;
        }
        #endregion // Private Methods
    }
}
