/*
 * Writes a CSV of texture source files that share a file name but sit in different directories,
 * across all sections of a level's map hierarchy. GenerationTask first runs a loading step that
 * requests statistics for each section. It then runs a generating step that walks sections,
 * archetypes, textures and source files, keeps the first location seen for each name, and records
 * each further distinct directory as a conflict. Only names found in two or more directories
 * produce rows, one row per directory.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LORVIVIO.Base.Tasks;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Map;

namespace LORVIVIO.Model.Report.Reports.Map
{
    public class TextureNameConflictReport : CSVReport, IDynamicLevelReport
    {
        #region Constants
        private const string c_name = "Texture Conflict Report";
        private const string c_description = "Exports a texture conflict table into a .csv file";
        #endregion // Constants

        #region Constructor(s)
        public TextureNameConflictReport()
            : base(c_name, c_description)
        {
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// The task is built once on first access and cached. Loading is added before generating,
        /// and both steps cast the context to DynamicLevelReportContext.
        /// </summary>
        public ITask GenerationTask
        {
            get
            {
                if (m_task == null)
                {
                    m_task = new CompositeTask("Generate Report");
                    (m_task as CompositeTask).AddSubTask(new ActionTask("Loading data", (context, progress) => EnsureDataLoaded((DynamicLevelReportContext)context, progress)));
                    (m_task as CompositeTask).AddSubTask(new ActionTask("Generating report", (context, progress) => GenerateReport((DynamicLevelReportContext)context, progress)));
                }
                return (m_task);
            }
        }
        private ITask m_task;

        /// <summary>
        /// No particular statistics are named here; the loading step asks every section for all of
        /// its statistics instead.
        /// </summary>
        public IEnumerable<StreamableStat> RequiredStats
        {
            get
            {
                return null;
            }
        }
        #endregion // Properties

        #region Private Methods
        private void EnsureDataLoaded(DynamicLevelReportContext context, IProgress<TaskProgress> progress)
        {
            // A level without a map hierarchy loads nothing and reports no progress.
            IMapHierarchy hierarchy = context.Level.MapHierarchy;
            if (hierarchy != null)
            {
                // Progress is split evenly; five sections report 0.2 each.
                float percentPerLevel = 1.0f / hierarchy.AllSections.Count();
                String message;
                foreach (IMapSection item in hierarchy.AllSections)
                {
                    context.Token.ThrowIfCancellationRequested();
                    message = String.Format("Loading {0}", item.Name);
                    progress.Report(new TaskProgress(percentPerLevel, true, message));
                    item.RequestAllStatistics(false);
                }
            }
        }

        private void GenerateReport(DynamicLevelReportContext context, IProgress<TaskProgress> progress)
        {
            using (System.IO.StreamWriter w = new System.IO.StreamWriter(Filename))
            {
                // The header is written before the hierarchy check, so a level with no hierarchy
                // produces a file holding only this line.
                String header = "Texture Name,Object,Section,Parent Area,Grandparent Area, Texture Directory";
                w.WriteLine(header);

                IMapHierarchy hierarchy = context.Level.MapHierarchy;
                if (hierarchy == null)
                    return;
                
                // textureLookup keeps the first sighting of each file name. collisions maps a file
                // name to its sightings keyed by directory, holding only names seen in more than
                // one directory.
                Dictionary<String, Collision> textureLookup = new Dictionary<string, Collision>();
                Dictionary<String, Dictionary<String, Collision>> collisions = new Dictionary<string, Dictionary<string, Collision>>();
                foreach (IMapSection section in hierarchy.AllSections)
                {
                    // AreaName takes the section's parent area and ParentAreaName takes the
                    // grandparent area, matching the "Parent Area" and "Grandparent Area" columns.
                    // Each falls back to "n/a" when that level is missing.
                    String areaName = section.ParentArea != null ? section.ParentArea.Name : "n/a";
                    String parentAreaName = section.ParentArea != null ? (section.ParentArea.ParentArea != null ? section.ParentArea.ParentArea.Name : "n/a") : "n/a";
                    foreach (IMapArchetype archetype in section.Archetypes)
                    {
                        foreach (ITexture texture in archetype.Textures)
                        {
                            foreach (String filePath in texture.SourceFilenames)
                            {
                                // The extension is dropped and both parts are lowercased. So
                                // "Wall.dds" and "wall.tga" share the key "wall" and count as the
                                // same name, and are no conflict when their directories match.
                                String fileName = System.IO.Path.GetFileNameWithoutExtension(filePath).ToLower();
                                String directory = System.IO.Path.GetDirectoryName(filePath).ToLower();
                                if (!textureLookup.ContainsKey(fileName))
                                {
                                    Collision collision = new Collision();
                                    collision.ArchetypeName = archetype.Name;
                                    collision.AreaName = areaName;
                                    collision.Directory = directory;
                                    collision.Name = fileName;
                                    collision.ParentAreaName = parentAreaName;
                                    collision.SectionName = section.Name;
                                    textureLookup.Add(fileName, collision);
                                }
                                else if (textureLookup[fileName].Directory != directory)
                                {
                                    // This is reached only when the directory differs from the
                                    // first sighting's. The first sighting is copied in once under
                                    // its own directory, then the current one is added under its
                                    // directory. Example: "wall" seen in a, then in b, then in b
                                    // again gives two entries, a and b; the third sighting is
                                    // skipped by the ContainsKey check below.
                                    if (!collisions.ContainsKey(fileName))
                                    {
                                        collisions.Add(fileName, new Dictionary<string, Collision>());
                                    }
                                    if (!collisions[fileName].ContainsKey(textureLookup[fileName].Directory))
                                    {
                                        collisions[fileName].Add(textureLookup[fileName].Directory, textureLookup[fileName]);
                                    }

                                    if (!collisions[fileName].ContainsKey(directory))
                                    {
                                        Collision collision = new Collision();
                                        collision.ArchetypeName = archetype.Name;
                                        collision.AreaName = areaName;
                                        collision.Directory = directory;
                                        collision.Name = fileName;
                                        collision.ParentAreaName = parentAreaName;
                                        collision.SectionName = section.Name;
                                        collisions[fileName].Add(directory, collision);
                                    }
                                }
                            }
                        }
                    }
                }
                // Each conflicting name writes one row per distinct directory, with columns name,
                // archetype, section, parent area, grandparent area and directory.
                foreach (Dictionary<String, Collision> value in collisions.Values)
                {
                    foreach (Collision col in value.Values)
                    {
                        String line = String.Format("{0},", col.Name);
                        line += String.Format("{0},{1},{2},{3},", col.ArchetypeName, col.SectionName, col.AreaName, col.ParentAreaName);
                        line += String.Format("{0}", col.Directory);
                        w.WriteLine(line);
                    }
                }
            }
        }
        #endregion // Private Methods

        /// <summary>
        /// One sighting of a texture file name: the archetype, section and two area names where it
        /// was found, plus its lowercased directory.
        /// </summary>
        private class Collision
        {
            public String Name
            {
                get;
                set;
            }

            public String Directory
            {
                get;
                set;
            }

            public String ArchetypeName
            {
                get;
                set;
            }

            public String SectionName
            {
                get;
                set;
            }

            public String AreaName
            {
                get;
                set;
            }

            public String ParentAreaName
            {
                get;
                set;
            }
        }
    }

} // LORVIVIO.Model.Report.Reports.Map namespace
