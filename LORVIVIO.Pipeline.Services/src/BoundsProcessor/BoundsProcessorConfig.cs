/*
 * Reads and writes the bounds-processing configuration: one options block plus a list of tasks,
 * each parsed by BoundsProcessorTask. Load goes through the private path constructor, which copies
 * each recognised Options child into a fresh BoundsProcessorOptions and then builds the task list.
 * When no Tasks element exists, it treats the whole root as one task. Save writes a
 * BoundsProcessor root with the options element and a Tasks wrapper, so a saved file always uses
 * the multi-task layout. The public constructor builds a configuration in code, for example before
 * saving it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Configuration;
using System.Xml.Linq;

namespace LORVIVIO.Pipeline.Services.BoundsProcessor
{
    public class BoundsProcessorConfig
    {
        #region Properties
        public BoundsProcessorOptions Options { get; private set; }
        public IEnumerable<BoundsProcessorTask> Tasks
        {
            get { return tasks_; }
        }
        #endregion // Properties
        #region Private Data
        private List<BoundsProcessorTask> tasks_;
        #endregion // Private Data

        #region Static Functions
        /// <summary>
        /// Exceptions from loading the file or parsing any value in the private constructor
        /// propagate to the caller unchanged.
        /// </summary>
        public static BoundsProcessorConfig Load(String pathname)
        {
            return (new BoundsProcessorConfig(pathname));
        }
        #endregion // Static Functions

        #region Constructor(s)
        public BoundsProcessorConfig(BoundsProcessorOptions options,
            IEnumerable<BoundsProcessorTask> tasks)
        {
            Options = options;
            // Tasks are copied into a new list, so later changes to the caller's sequence do not
            // alter this configuration; a null sequence throws ArgumentNullException.
            tasks_ = new System.Collections.Generic.List<BoundsProcessorTask>(tasks);
        }
        #endregion // Constructor(s)

        #region Controller Methods
        public void Save(String pathname)
        {
            // Options.ToXElement supplies the options element; tasks are written in list order
            // inside a Tasks wrapper, which is the element the loader looks for first.
            XDocument xmlDoc = new XDocument(
                new XElement("BoundsProcessor",
                    Options.ToXElement(),
                    new XElement("Tasks",
                        from task in tasks_
                        select task.ToXElement()
                    )
                )
            );
            xmlDoc.Save(pathname);
        }
        #endregion // Controller Methods

        #region Private Methods
        private BoundsProcessorConfig(String pathname)
        {
            XDocument xmlDoc = XDocument.Load(pathname);
            // Starting from a freshly constructed options object means any element missing from
            // the file keeps whatever value BoundsProcessorOptions sets itself.
            Options = new BoundsProcessorOptions();
            
            // The Options element is required: if it is absent, xmlOptions is null and the first
            // Element call on it throws NullReferenceException.
            XElement xmlOptions = xmlDoc.Root.Element("Options");
            // Each option is applied only when its element is present. Some element names differ
            // from the property they fill: MaxStandardCompositeSizeXY sets MaxStandardBoundsXY,
            // MaxHighDetailCompositeSizeXY sets MaxHighDetailBoundsXY, and
            // MinPrimitivesPerComposite sets MinimumPrimitiveCount.
            if (xmlOptions.Element("MaxStandardCompositeSizeXY") != null)
            {
                // float.Parse and int.Parse use the current culture and throw FormatException on
                // malformed text, so one bad value aborts the whole load.
                Options.MaxStandardBoundsXY = 
                    float.Parse(xmlOptions.Element("MaxStandardCompositeSizeXY").Value);
            }
            if (xmlOptions.Element("MaxHighDetailCompositeSizeXY") != null)
            {
                Options.MaxHighDetailBoundsXY = 
                    float.Parse(xmlOptions.Element("MaxHighDetailCompositeSizeXY").Value);
            }
            if (xmlOptions.Element("MaxBVHDataSize") != null)
            {
                Options.MaxBVHDataSize = 
                    int.Parse(xmlOptions.Element("MaxBVHDataSize").Value);
            }
            if (xmlOptions.Element("MaxStandardMapBVHDataSize") != null)
            {
                Options.MaxStandardMapBVHDataSize =
                    int.Parse(xmlOptions.Element("MaxStandardMapBVHDataSize").Value);
            }
            if (xmlOptions.Element("MaxHighDetailMapBVHDataSize") != null)
            {
                Options.MaxHighDetailMapBVHDataSize =
                    int.Parse(xmlOptions.Element("MaxHighDetailMapBVHDataSize").Value);
            }
            if (xmlOptions.Element("MaxStandardMapCompositeDataSize") != null)
            {
                Options.MaxStandardMapCompositeDataSize =
                    int.Parse(xmlOptions.Element("MaxStandardMapCompositeDataSize").Value);
            }
            if (xmlOptions.Element("MaxHighDetailMapCompositeDataSize") != null)
            {
                Options.MaxHighDetailMapCompositeDataSize =
                    int.Parse(xmlOptions.Element("MaxHighDetailMapCompositeDataSize").Value);
            }
            if (xmlOptions.Element("MaxMaterialColourPaletteSize") != null)
            {
                Options.MaxMaterialColourPaletteSize = 
                    int.Parse(xmlOptions.Element("MaxMaterialColourPaletteSize").Value);
            }
            if (xmlOptions.Element("MinPrimitivesPerComposite") != null)
            {
                Options.MinimumPrimitiveCount =
                    int.Parse(xmlOptions.Element("MinPrimitivesPerComposite").Value);
            }
            if (xmlOptions.Element("Parallelise") != null)
            {
                // bool.Parse accepts True or False in any letter case, ignoring surrounding
                // whitespace, and throws on anything else, such as 1 or yes.
                Options.Parallelise =
                    bool.Parse(xmlOptions.Element("Parallelise").Value);
            }   
            if (xmlOptions.Element("Profile") != null)
            {
                Options.Profile = 
                    bool.Parse(xmlOptions.Element("Profile").Value);
            }
            if (xmlOptions.Element("ComplexMapCollisionSplitting") != null)
            {
                Options.ComplexMapCollisionSplitting = 
                    bool.Parse(xmlOptions.Element("ComplexMapCollisionSplitting").Value);
            }
            if (xmlOptions.Element("SplitAlternativesToConsider") != null)
            {
                Options.SplitAlternativesToConsider = 
                    int.Parse(xmlOptions.Element("SplitAlternativesToConsider").Value);
            }
            if (xmlOptions.Element("SplitDivergenceToConsider") != null)
            {
                Options.SplitDivergenceToConsider =
                    float.Parse(xmlOptions.Element("SplitDivergenceToConsider").Value);
            }
            if (xmlOptions.Element("MaxNonBVHPropVolume") != null)
            {
                Options.MaxNonBVHPropVolume =
                    float.Parse(xmlOptions.Element("MaxNonBVHPropVolume").Value);
            }
            if (xmlOptions.Element("MaxNonBVHPropPrimitiveCount") != null)
            {
                Options.MaxNonBVHPropPrimitiveCount =
                    int.Parse(xmlOptions.Element("MaxNonBVHPropPrimitiveCount").Value);
            }
            if (xmlOptions.Element("ArchiveOutput") != null)
            {
                Options.ArchiveOutput =
                    bool.Parse(xmlOptions.Element("ArchiveOutput").Value);
            }
            if (xmlOptions.Element("MaxBVHBoundsXY") != null)
            {
                Options.MaxBVHBoundsXY =
                    float.Parse(xmlOptions.Element("MaxBVHBoundsXY").Value);
            }

            // A Tasks element with no Task children yields an empty list, not the single-task
            // fallback.
            tasks_ = new System.Collections.Generic.List<BoundsProcessorTask>();
            XElement xmlTasks = xmlDoc.Root.Element("Tasks");
            // Without a Tasks element, the root itself must carry the Input and Output elements
            // that BoundsProcessorTask reads, producing exactly one task.
            if (xmlTasks != null)
            {
                foreach (XElement xmlTask in xmlTasks.Elements("Task"))
                {
                    tasks_.Add(new BoundsProcessorTask(xmlTask));
                }
            }
            else
            {
                // Legacy single-task format.
                tasks_.Add(new BoundsProcessorTask(xmlDoc.Root));
            }
        }
        #endregion // Private Methods

    }

} // LORVIVIO.Pipeline.Services.BoundsProcessor
