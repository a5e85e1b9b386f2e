using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.Model.MaterialPresets;
using LORVIVIO.Pipeline.Services.AssetProcessor;

namespace LORVIVIO.Pipeline.AssetProcessor.Operations
{

    /// <summary>
    /// Operation for material preset converter.
    /// 
    /// Incoming drawables and fragments are searched for material presets; each one is
    /// loaded, expanded and written to the output under the same entry name.
    ///     - If a material preset fails to load an error is logged and it is skipped.
    /// </summary>
    internal class MaterialPresetOperation : IAssetProcessorOperation
    {
        private const string LoggingContext = "Material Preset Converter";
        private const string OPT_INPUT = "input";
        private const string OPT_OUTPUT = "output";
        private const string OPT_FORCE = "force";

        /// <summary>
        /// Gets the operation this instance implements.
        /// </summary>
        public Operation Operation
        {
            get { return Operation.MaterialPresetConversion; }
        }

        /// <summary>
        /// Runs this operation.
        /// </summary>
        /// <param name="task"></param>
        /// <param name="options"></param>
        /// <param name="log"></param>
        /// <param name="inputs"></param>
        /// <param name="output"></param>
        /// <returns></returns>
        public bool Run(AssetProcessorTask task, CommandOptions options, LORVIVIO.Base.Logging.Universal.IUniversalLog log, IEnumerable<Tuple<String, System.IO.Compression.ZipArchive>> inputs, System.IO.Compression.ZipArchive output)
        {
            // The inputs are read twice, once to validate and once to convert, so they are listed
            // once here to avoid enumerating them twice.
            IList<Tuple<String, System.IO.Compression.ZipArchive>> inputsList = (inputs as IList<Tuple<String, System.IO.Compression.ZipArchive>>) ?? inputs.ToList();
            // The suffix match is ordinal and case-sensitive, so "X.IDR.ZIP" is rejected; an empty
            // input list passes and writes nothing.
            IEnumerable<Tuple<String, System.IO.Compression.ZipArchive>> incorrectInputs = inputsList.Where(input => (!input.Item1.EndsWith("ift.zip") && !input.Item1.EndsWith("idr.zip")));
            if (incorrectInputs.Any())
            {
                foreach (Tuple<string, System.IO.Compression.ZipArchive> incorrectInput in incorrectInputs)
                {
                    log.ErrorCtx(LoggingContext, "Input {0} is not a drawable or a fragment.", incorrectInput.Item1);
                }
                // Every bad input is logged before failing, and nothing is written to the output
                // when any one is wrong.
                return false;
            }

            foreach (Tuple<String, System.IO.Compression.ZipArchive> inputDrawable in inputsList)
            {
                // Matching uses the entry's own name, while the output keeps the full path from
                // the archive.
                IEnumerable<System.IO.Compression.ZipArchiveEntry> materialPresets = inputDrawable.Item2.Entries.Where((entry) => IsMaterialPreset(entry.Name));
                foreach (System.IO.Compression.ZipArchiveEntry materialPresetEntry in materialPresets)
                {
                    using (Stream inStream = materialPresetEntry.Open())
                    {
                        using (MemoryStream memStream = new MemoryStream())
                        {
                            // The entry is copied to a memory stream before loading, because the
                            // preset loader receives that stream.
                            inStream.CopyTo(memStream);
                            memStream.Position = 0;

                            MaterialPreset preset;
                            bool loaded = MaterialPreset.LoadPreset(options.Branch, log, memStream, out preset, options.Config);
                            if (!loaded)
                            {
                                log.ErrorCtx(LoggingContext, "Unable to parse preset {0} within drawable/fragment {1}.", materialPresetEntry.Name, inputDrawable.Item1);
                                // A preset that fails to load is skipped, but the logged error
                                // still makes Main report failure.
                                continue;
                            }
                            preset.ExpandPreset();
                            
                            // Write this material preset to temp dir and copy to output
                            string convertedPresetFilename = Path.GetTempFileName();
                            preset.WriteSvaFile(convertedPresetFilename);
                            using (Stream convertedPresetStream = File.OpenRead(convertedPresetFilename))
                            {
                                // The expanded preset is written under the original full name; if
                                // an earlier step has already copied that entry, the archive ends
                                // up holding two entries with that name.
                                System.IO.Compression.ZipArchiveEntry convertedPresetEntry = output.CreateEntry(materialPresetEntry.FullName);
                                using (Stream outStream = convertedPresetEntry.Open())
                                {
                                    convertedPresetStream.CopyTo(outStream);
                                }
                            }
                            // The temp file is deleted only on success; an exception while writing
                            // or copying leaves it behind.
                            File.Delete(convertedPresetFilename);

                        } // MemoryStream - memStream
                    } // input stream - inStream.
                } // foreach materialPresetEntry
            }
            return true;
        }

        /// <summary>
        /// Determine whether a file is a material preset
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        private static bool IsMaterialPreset(String filename)
        {
            String extension = Path.GetExtension(filename);
            // Names with no extension are never presets; the comparison ignores case.
            if (String.IsNullOrEmpty(extension))
                return (false);

            return (extension.Equals(MaterialPreset.MaterialObjectExtension, StringComparison.OrdinalIgnoreCase) ||
                    extension.Equals(MaterialPreset.MaterialTemplateExportExtension, StringComparison.OrdinalIgnoreCase));
        }
    }

} // LORVIVIO.Pipeline.AssetProcessor.Operations namespace
