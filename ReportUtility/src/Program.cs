/*
 * Reports which object definitions in a level use given files as textures. Main reads a level name
 * and trailing file or directory paths from the command line, expands directories into the files
 * they contain, and loads the level through LoadLevel. When the references option is present, it
 * scans every map section in parallel and matches each archetype's texture and alpha filenames
 * against the files. It then writes a sorted per-file report to a temporary file, opens it in
 * notepad and deletes the file after notepad exits.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using LORVIVIO.Base.OS;
using LORVIVIO.Configuration;
using LORVIVIO.Model.Asset.Level;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Map3;
using LORVIVIO.Model.Common.Map;
using ILevel = LORVIVIO.Model.Common.ILevel;
using ILevelCollection = LORVIVIO.Model.Common.ILevelCollection;

namespace ReportUtility
{
    class Program
    {
        #region Constants
        /// <summary>
        /// Option for listing references
        /// </summary>
        private static readonly string OPTION_REFERENCES = "references";

        /// <summary>
        /// Option for specifying a level name
        /// </summary>
        private static readonly string OPTION_LEVEL = "level";
        #endregion // Constants

        static int Main(string[] args)
        {
            // Only the presence of the references option is read; the level option's value is
            // taken as the level name.
            LongOption[] opts = new LongOption[] {
                new LongOption(OPTION_REFERENCES, LongOption.ArgType.Required, 'r'),
                new LongOption(OPTION_LEVEL, LongOption.ArgType.Optional, 'l')
            };
            Getopt options = new Getopt(args, opts);
            IConfig config = ConfigFactory.CreateConfig();


            // A level and at least one trailing path are both required; if either is missing, Main
            // returns -1 before touching any files.
            if (!options.HasOption(OPTION_LEVEL))
            {
                Console.WriteLine("No level specified.  Aborting...");
                return -1;
            }
            string levelName = (string)options.Options[OPTION_LEVEL];
            bool writeReferences = options.HasOption(OPTION_REFERENCES);
            if (options.TrailingOptions.Length == 0)
            {
                Console.WriteLine("No files specified.  Aborting...");
                return -1;
            }

            string[] files = options.TrailingOptions;
            List<string> resolvedFiles = new List<string>();
            // Directory.GetFiles with "*.*" lists only the top directory, so subfolders are not
            // searched. Backslashes become forward slashes, so "C:\tex\a.dds" is stored as
            // "C:/tex/a.dds".
            for (int n = 0; n < files.Length; ++n)
            {
                if (Directory.Exists(files[n]))
                {
                    string[] targetFiles = Directory.GetFiles(files[n], "*.*");
                    foreach (string targetFile in targetFiles)
                    {
                        string fileUnixFormat = targetFile.Replace("\\", "/");
                        resolvedFiles.Add(fileUnixFormat);
                    }
                }
                else
                {
                    files[n] = files[n].Replace("\\", "/");
                    resolvedFiles.Add(files[n]);
                }
            }

            if (resolvedFiles.Count() == 1)
            {
                Console.WriteLine(String.Format("Searching for references to {0}.", resolvedFiles[0]));
            }
            else
            {
                Console.WriteLine(String.Format("Searching for references for {0} files.", resolvedFiles.Count()));
            }

            string tempPath = Path.GetTempFileName();
            StreamWriter tempFileStream = new StreamWriter(tempPath);
            if (writeReferences)
            {
                // Every file gets an empty list before the scan, so the parallel workers only
                // index existing keys. A path that resolves twice makes Add throw here.
                Dictionary<String, List<IMapArchetype>> referencedArchetypes = new Dictionary<String, List<IMapArchetype>>();
                foreach (string file in resolvedFiles)
                {
                    referencedArchetypes.Add(file, new List<IMapArchetype>());
                }

                ILevel level = LoadLevel(levelName);
                if (null == level)
                {
                    Console.WriteLine("Level not found.  Aborting...");
                    return -1;
                }

                // Sections are processed concurrently and share the dictionary's lists, so every
                // Add is done under a lock on the dictionary. The alpha filename is checked only
                // when the main filename did not match the same file, so one texture adds an
                // archetype at most once per file. An archetype with two matching textures is
                // still listed twice.
                level.MapHierarchy.AllSections.AsParallel().ForAll(
                    section =>
                    {
                        foreach (IMapArchetype archetype in section.Archetypes)
                        {
                            foreach (ITexture texture in archetype.Textures)
                            {
                                foreach (string file in resolvedFiles)
                                {
                                    if (0 == String.Compare(file, texture.Filename, true))
                                    {
                                        lock (referencedArchetypes)
                                        {
                                            referencedArchetypes[file].Add(archetype);
                                        }
                                    }
                                    else if ((texture.AlphaFilename != null) && 0 == String.Compare(file, texture.AlphaFilename, true))
                                    {
                                        lock (referencedArchetypes)
                                        {
                                            referencedArchetypes[file].Add(archetype);
                                        }
                                    }
                                }
                            }
                        }
                    });

                // The case-insensitive sort orders only the report; the dictionary lookups below
                // are unaffected.
                resolvedFiles.Sort((x, y) => { return String.Compare(x, y, true); });
                foreach (string file in resolvedFiles)
                {
                    // Each block is a header with the match count, tab-indented "section -
                    // archetype" lines ordered by section name, and a blank line.
                    tempFileStream.WriteLine(String.Format("{0} is referenced by {1} object definition(s).",
                        file, referencedArchetypes[file].Count()));
                    foreach (IMapArchetype archetype in referencedArchetypes[file].OrderBy(x => x.ParentSection.Name))
                    {
                        tempFileStream.WriteLine(String.Format("\t{0} - {1}", archetype.ParentSection.Name, archetype.Name));
                    }
                    tempFileStream.WriteLine();
                }
                // Closing flushes the writer before notepad opens the file.
                tempFileStream.Close();
                Process modifyProcess = new Process();
                modifyProcess.StartInfo.FileName = "notepad";
                modifyProcess.StartInfo.Arguments = tempPath;
                modifyProcess.Start();
                // This blocks until the user closes notepad. Only then is the temporary file
                // deleted, and any error from the delete is ignored.
                modifyProcess.WaitForExit();

                try
                {
                    File.Delete(tempPath);
                }
                catch (Exception)
                {
                }
            }

            return (0);
        }

        /// <summary>
        /// Loads the specified level.
        /// </summary>
        private static ILevel LoadLevel(string levelName)
        {
            // Load the level.
            ILevelFactory levelFactory = new LevelFactory();
            // All levels are loaded from the database with the listed stats, and the one wanted is
            // then picked by an exact, case-sensitive name match.
            ILevelCollection levels = levelFactory.CreateCollection(DataSource.Database, null);
            levels.LoadStats(new StreamableStat[]
            {
                StreamableLevelStat.ExportDataPath,
                StreamableLevelStat.ProcessedDataPath,
                StreamableLevelStat.ImageBounds,
                StreamableLevelStat.BackgroundImage
            });
            // FirstOrDefault yields null for an unknown name; the caller checks the result.
            ILevel level = (from item in levels where item.Name == levelName select item).FirstOrDefault();
            // Map data is loaded only for a found level; a null level is returned unchanged for
            // Main to reject.
            if (null != level)
            {
                IMapFactory mapFactory = new MapFactory();
                level.MapHierarchy = mapFactory.CreateHierarchy(DataSource.Database, level, null);
                object objectLock = new object();
                // Each finished section adds one share of the total. For example, four sections
                // give 0.25 each: 25%, 50%, 75%, 100%.
                float increment = 1.0f / level.MapHierarchy.AllSections.Count();
                float progress = 0.0f;
                level.MapHierarchy.AllSections.AsParallel().ForAll(section =>
                {
                    // Archetypes must be loaded before the section's Archetypes list is walked
                    // below.
                    section.LoadStats(new StreamableStat[]
                    {
                        StreamableMapSectionStat.Archetypes,
                        StreamableMapSectionStat.Entities
                    }
                    );
                    // The textures that the scan compares come with each archetype's shaders.
                    foreach (IMapArchetype archetype in section.Archetypes)
                    {
                        archetype.LoadStats(new StreamableStat[] { StreamableMapArchetypeStat.Shaders });
                    }
                    // progress is shared by the parallel workers, so the update and the console
                    // line happen together under objectLock and the printed percentage never goes
                    // backwards.
                    lock (objectLock)
                    {
                        progress += increment;
                        Console.Write("\rLoading level data...{0}%   ", (int)(progress * 100));
                    }
                });
                // Setting the value to exactly 1 after all workers finish covers float rounding. A
                // sum of 0.9999 would otherwise print 99%.
                progress = 1.0f;
                Console.Write("\rLoading level data...{0}%   ", (int)(progress * 100));
            }
            return (level);
        }
    }
}
