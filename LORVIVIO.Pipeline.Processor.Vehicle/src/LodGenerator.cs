using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Core.Attributes;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Services.Rage;

namespace LORVIVIO.Pipeline.Processor.Vehicle
{
    /// <summary>
    /// Vehicle LOD generator: fabricates the data folder of each LOD description (read from the
    /// LOD hierarchy definition, the process's dependent file) from the vehicle's extracted
    /// export folder, on this machine.
    /// </summary>
    [ProcessorFlags(ProcessorFlags.None)]
    [Export(typeof(IProcessor))]
    public class LodGenerator : ProcessorBase, IProcessorWithLocalBuild
    {
        #region Constants
        private static readonly string DESCRIPTION = "Vehicle LOD Generator";
        private static readonly string LOG_CTX = "Vehicle LOD";
        #endregion // Constants

        #region Constructor
        public LodGenerator()
            : base(DESCRIPTION)
        {
        }
        #endregion // Constructor

        #region IProcessorWithLocalBuild Methods
        /// <summary>
        /// Each process: input the extracted folder, first output the fabrication folder; every
        /// LOD description's data goes to its data location under the fabrication folder.
        /// </summary>
        public bool BuildLocal(IEngineParameters param, IEnumerable<IProcess> processes)
        {
            bool result = true;
            foreach (IProcess process in processes)
            {
                String source = ((Directory)process.Inputs.First()).AbsolutePath;
                String fabrication = ((Directory)process.Outputs.First()).AbsolutePath;
                File definition = process.AdditionalDependentContent.OfType<File>().FirstOrDefault();
                if (null == definition)
                {
                    param.Log.ErrorCtx(LOG_CTX, "No LOD hierarchy definition for {0}.", source);
                    result = false;
                    continue;
                }

                foreach (ILodDescription description in LodDescription.LoadLodDescriptionsFromFile(
                    definition.AbsolutePath, param.Branch.Project.Config, param.Log))
                {
                    // Written where the process's output folders are (the content tree names them in lower case).
                    LodHierarchyBuilder builder = new LodHierarchyBuilder(description, source,
                        description.GetDataLocation(fabrication).ToLower(), param.Log);
                    result &= builder.Fabricate();
                }
            }
            return (result);
        }
        #endregion // IProcessorWithLocalBuild Methods
    }
} // LORVIVIO.Pipeline.Processor.Vehicle namespace
