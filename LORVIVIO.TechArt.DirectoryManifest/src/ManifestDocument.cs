using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace LORVIVIO.TechArt.DirectoryManifest
{
    /// <summary>
    /// Holds one entry per file under a root folder, serialized to and from JSON by
    /// Newtonsoft.Json.
    /// </summary>
    public class ManifestDocument
    {
        public int FileFormatVersion { get; protected set; } = 1;
        /// <summary>
        /// The id is passed to HashAlgorithm.Create when building and validating, so both sides
        /// must use the same algorithm for digests to compare equal.
        /// </summary>
        public string HashAlgorithmId { get; set; } = DEFAULT_HASH_ALGORITHM_ID;
        public List<ManifestItem> Items { get; set; }
        
        public const string DEFAULT_HASH_ALGORITHM_ID = "SHA1";
        public const string FILE_EXTENSION = ".manifest.json";

        /// <summary>
        /// Creates a ManifestDocument based on files in a local directory.
        /// </summary>
        public static ManifestDocument CreateFromDirectory(string rootDirectoryPath, string hashAlgorithmId = DEFAULT_HASH_ALGORITHM_ID, Regex excludeRegex = null)
        {
            var manifest = new ManifestDocument
            {
                Items = new List<ManifestItem>(),
                HashAlgorithmId = hashAlgorithmId
            };

            var rootDirectory = new DirectoryInfo(rootDirectoryPath);
            // Includes files in every subfolder; the listing is later sorted so item order does
            // not depend on the file system's enumeration order.
            var sourceFiles = rootDirectory.GetFiles("*", SearchOption.AllDirectories);

            //Sort the files by their path relative to the root directory
            Array.Sort(sourceFiles, (first, second) =>
                string.Compare(MakePathRelativeTo(first.FullName, rootDirectoryPath), MakePathRelativeTo(second.FullName, rootDirectoryPath), StringComparison.OrdinalIgnoreCase));

            // HashAlgorithm.Create returns null for an unrecognized id, which would fail at the
            // first ComputeHash call.
            using (HashAlgorithm hashAlgorithm = HashAlgorithm.Create(manifest.HashAlgorithmId))
            {
                foreach (var sourceFile in sourceFiles)
                {
                    // The pattern is tested against the full absolute path, not the relative one,
                    // so anchors in it must account for the root folder.
                    if (excludeRegex == null || !excludeRegex.IsMatch(sourceFile.FullName))
                    {
                        var item = new ManifestItem
                        {
                            RelativeFilePath = MakePathRelativeTo(sourceFile.FullName, rootDirectory.FullName),
                            FileSize = sourceFile.Length,
                            HashDigest = GetDigest(sourceFile, hashAlgorithm)
                        };

                        manifest.Items.Add(item);
                    }
                }
            }

            return manifest;
        }

        /// <summary>
        /// Only files ending in the manifest extension are accepted; the check is case-sensitive
        /// ordinal.
        /// </summary>
        public static ManifestDocument Load(string manifestFilePath)
        {
            if (!manifestFilePath.EndsWith(ManifestDocument.FILE_EXTENSION))
            {
                throw new IOException($"Invalid file extension for manifest file: {manifestFilePath}");
            }

            string fileContents = File.ReadAllText(manifestFilePath);
            return JsonConvert.DeserializeObject<ManifestDocument>(fileContents);
        }

        public void Save(string manifestFilePath)
        {
            // Appends the extension when absent, so "out" is written as "out.manifest.json" and
            // Load can read it back.
            if (!manifestFilePath.EndsWith(ManifestDocument.FILE_EXTENSION))
            {
                manifestFilePath += ManifestDocument.FILE_EXTENSION;
            }

            string saveData = JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.Indented);
            File.WriteAllText(manifestFilePath, saveData);
        }

        /// <summary>
        /// Validates the current state of a directory against this ManifestDocument.
        /// This method can be slow for large directories, especially if compareHashes is true.
        /// </summary>
        /// <param name="compareHashes">False by default. If true, also hash check all local files against the manifest. This is a very slow process for large directories.</param>
        /// <param name="findLocalFilesNotInManifest">False by default. If true, will check files present in a local directory but not in the Manifest.</param>
        public ValidationResults ValidateDirectory(string rootDirectoryPath, bool compareHashes = false, bool findLocalFilesNotInManifest = false)
        {
            var results = new ValidationResults();

            using (HashAlgorithm hashAlgorithm = HashAlgorithm.Create(this.HashAlgorithmId))
            {
                foreach (var item in Items)
                {
                    // Relative paths stored on another machine may use the other separator;
                    // Path.Combine does not normalize them.
                    string localFilePath = Path.Combine(rootDirectoryPath, item.RelativeFilePath);
                    if (!File.Exists(localFilePath))
                    {
                        results.MissingFiles.Add(localFilePath);
                    }
                    else
                    {
                        var localFile = new FileInfo(localFilePath);

                        // Size-only comparison misses edits that keep the length unchanged; hash
                        // comparison reads every file in full.
                        if (compareHashes)
                        {
                            var localHashString = GetDigest(localFile, hashAlgorithm);
                            // Both digests are uppercase hex without dashes, so a plain ordinal
                            // comparison is enough when the same algorithm produced them.
                            if (localHashString != item.HashDigest)
                            {
                                results.CorruptFiles.Add(localFilePath);
                            }
                        }
                        else
                        {
                            if (localFile.Length != item.FileSize)
                            {
                                results.CorruptFiles.Add(localFilePath);
                            }
                        }
                    }
                }
            }

            //Find files in the local directory that are not in the manifest
            if (findLocalFilesNotInManifest)
            {
                //Get all the files that exist locally
                var localFilesHashSet = new HashSet<string>(
                    Directory.EnumerateFiles(rootDirectoryPath, "*", SearchOption.AllDirectories),
                    StringComparer.OrdinalIgnoreCase);

                //Get the paths of all the manifest items
                var manifestFilesHashSet = new HashSet<string>(
                    this.GetAbsoluteFilePathsFromManifest(rootDirectoryPath),
                    StringComparer.OrdinalIgnoreCase);

                //Remove the manifest files from the local files, which by process of elimination results in files that only the local directory has.
                localFilesHashSet.ExceptWith(manifestFilesHashSet);

                // Comparison is case-insensitive, so a file whose name differs only in letter case
                // from a manifest entry is not reported here.
                results.UnexpectedFiles.AddRange(localFilesHashSet);
            }

            return results;
        }

        private IEnumerable<string> GetAbsoluteFilePathsFromManifest(string rootDirectory)
        {
            foreach (var item in this.Items)
            {
                yield return Path.Combine(rootDirectory, item.RelativeFilePath);
            }
        }

        /// <summary>
        /// Returns uppercase hex with separators removed, e.g. bytes 0A 1B become "0A1B".
        /// </summary>
        private static string GetDigest(FileInfo file, HashAlgorithm hashAlgorithm)
        {
            using (FileStream input = file.OpenRead())
            {
                return BitConverter.ToString(hashAlgorithm.ComputeHash(input))
                    .Replace("-", String.Empty);
            }
        }

        /// <summary>
        /// Returns the path unchanged when it does not start with the root, so callers may receive
        /// an absolute path.
        /// </summary>
        private static string MakePathRelativeTo(string filePath, string rootDirectory)
        {
            //Format possible filepaths to use this file system's directory separators
            rootDirectory = rootDirectory.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
            // Trimming then appending one separator makes "C:\data" and "C:\data\" yield the same
            // prefix length.
            rootDirectory = rootDirectory.TrimEnd(Path.DirectorySeparatorChar);
            rootDirectory = $"{rootDirectory}{Path.DirectorySeparatorChar}";

            string fixedFilePath = filePath.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);

            //Quickly strip out the rootDirectory from the path
            string relativePath = filePath;
            if (fixedFilePath.StartsWith(rootDirectory, StringComparison.OrdinalIgnoreCase))
            {
                // Cuts the original path rather than the normalized one; both have equal length
                // because only single characters were swapped.
                relativePath = filePath.Substring(rootDirectory.Length);
            }

            return relativePath;
        }
    }
}
