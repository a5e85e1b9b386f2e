/*
 * Collects the result of checking a directory against a manifest as three path lists, which
 * ManifestDocument.ValidateDirectory fills, and turns them into a text report. HasErrors decides
 * what ResultsAsString returns: a fixed no-errors line, a one-line count summary, or that summary
 * followed by indented per-category lists.
 */
using System.Collections.Generic;
using System.Linq;

namespace LORVIVIO.TechArt.DirectoryManifest
{
    public class ValidationResults
    {
        /// <summary>
        /// Files that are mentioned in the manifest whose local size or hash does not match
        /// </summary>
        public List<string> CorruptFiles { get; }

        /// <summary>
        /// Files that are mentioned in the manifest that do not exist locally
        /// </summary>
        public List<string> MissingFiles { get; }

        /// <summary>
        /// Files found locally that are not mentioned in the manifest
        /// </summary>
        public List<string> UnexpectedFiles { get; }

        /// <summary>
        /// All three lists are created here and their properties have no setters, so they are never
        /// null and callers add to them in place.
        /// </summary>
        public ValidationResults()
        {
            this.MissingFiles = new List<string>();
            this.CorruptFiles = new List<string>();
            this.UnexpectedFiles = new List<string>();
        }

        public void Clear()
        {
            this.MissingFiles.Clear();
            this.CorruptFiles.Clear();
            this.UnexpectedFiles.Clear();
        }

        /// <summary>
        /// True when any one list has an entry, so unexpected files alone count as errors.
        /// </summary>
        public bool HasErrors()
        {
            if (this.MissingFiles.Any() || this.CorruptFiles.Any() || this.UnexpectedFiles.Any())
            {
                return true;
            }

            return false;
        }

        public string ResultsAsString(bool verbose = false)
        {
            var tab = "    ";
            // Prefix for each path line: eight spaces then a dash.
            var innerTab = (tab + tab + "- ");

            if (!this.HasErrors())
            {
                return "ValidationResults: No errors found.";
            }

            string headerText = "ValidationResults: ";

            var subHeader = new List<string>();
            // Only non-empty categories are named, so 2 missing and 1 unexpected give
            // "ValidationResults: 2 missing files, 1 unexpected files".
            if (this.MissingFiles.Any()) subHeader.Add($"{this.MissingFiles.Count} missing files");
            if (this.CorruptFiles.Any()) subHeader.Add($"{this.CorruptFiles.Count} corrupt files");
            if (this.UnexpectedFiles.Any()) subHeader.Add($"{this.UnexpectedFiles.Count} unexpected files");

            headerText += string.Join(", ", subHeader);

            if (!verbose)
                return headerText;

            // Each non-empty category becomes a block with an indented title and then one path per
            // line, and the blocks are joined by newlines.
            var output = new List<string> { headerText };

            if (this.MissingFiles.Any())
                output.Add($"{tab}Missing Files:\n{innerTab}{string.Join("\n" + innerTab, this.MissingFiles)}");

            if (this.CorruptFiles.Any())
                output.Add($"{tab}Corrupt Files:\n{innerTab}{string.Join("\n" + innerTab, this.CorruptFiles)}");

            if (this.UnexpectedFiles.Any())
                output.Add($"{tab}Unexpected Files:\n{innerTab}{string.Join("\n" + innerTab, this.UnexpectedFiles)}");

            return string.Join("\n", output);
        }

        /// <summary>
        /// Returns the short, non-verbose summary.
        /// </summary>
        public override string ToString()
        {
            return this.ResultsAsString();
        }
    }
}
