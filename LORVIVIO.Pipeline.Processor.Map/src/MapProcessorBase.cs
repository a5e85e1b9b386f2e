using System;
using System.IO;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Xml;
using LORVIVIO.Interop.Incredibuild.XGE;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Services;
using ContentConstants = LORVIVIO.Pipeline.Core.Constants;

namespace LORVIVIO.Pipeline.Processor.Map
{
    /// <summary>
    /// Base class for all map processing pipeline stages.
    /// </summary>
    public abstract class MapProcessorBase :
        ProcessorBase,
        IProcessor
    {
        #region Constructor(s)
        /// <summary>
        /// Constructor; takes the processor description.
        /// </summary>
        public MapProcessorBase(String description)
            : base(description)
        {
        }
        #endregion // Constructor(s)

        #region Protected Virtual Methods

        /// <summary>
        /// Don't call this in the constructor as it makes the content dependent on your engine parameters.
        /// </summary>
        protected override void LoadParameters(IEngineParameters param)
        {
            // Check to see if they are already loaded.
            // No need to reconsatruct and reload when we already have it loaded.
            if (ParametersLoaded)
            {
                // Loading happens once per instance; later calls keep whatever was loaded first,
                // even with different engine parameters.
                return;
            }

            #region Common
            // Load common parameters & settings.
            String commonParamFilename = GetCommonMapParametersFilename(param);
            // A missing common map file is skipped silently; only a failed load of an existing
            // file is logged.
            if (System.IO.File.Exists(commonParamFilename))
            {
                if (!LORVIVIO.Base.Xml.Parameters.Load(commonParamFilename, ref _parameters, false, false) )
                {
                    param.Log.Error("Common Map Parameter load failed: {0}.", commonParamFilename);
                }
            }
            #endregion // COmmon

            // Load common parameters & settings.
            String commonFilename = GetParametersFilename(param);
            param.Log.Message("Loading parameters from {0}.", commonFilename);
            if (System.IO.File.Exists(commonFilename))
            {
                // Each later Load merges into the same _parameters, so on matching keys the later
                // file should take precedence: common map, then processor, project, then local.
                LORVIVIO.Base.Xml.Parameters.Load(commonFilename, ref _parameters, false, false);
            }

            // Load common project parameters.
            String projectFilename = GetProjectParametersFilename(param);
            param.Log.Message("Loading parameters from {0}.", projectFilename);
            if (System.IO.File.Exists(projectFilename))
            {
                LORVIVIO.Base.Xml.Parameters.Load(projectFilename, ref _parameters, false, false);

                // Overwrite parameters with anything in the local version
                String localFilename =
                    String.Format("local{0}",
                        Path.GetExtension(projectFilename));
                // For "x.xml" this gives "x.local.xml", a local override file checked only when
                // the project file itself exists.
                String localPath = Path.ChangeExtension(projectFilename, localFilename);
                if (System.IO.File.Exists(localPath))
                {
                    LORVIVIO.Base.Xml.Parameters.Load(localPath, ref _parameters, false, false);
                }
            }
            // Set even when files were missing or failed to load, so no retry happens.
            ParametersLoaded = true;
        }

        /// <summary>
        /// Return pipeline common map parameters filename.
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        protected virtual String GetCommonMapParametersFilename(IEngineParameters param)
        {
            return (Path.Combine(param.Branch.Project.Config.ToolsConfigDirectory,
                "processors", "LORVIVIO.Pipeline.Processor.Map.xml"));
        }
        #endregion // Protected Virtual Methods
    }
}
