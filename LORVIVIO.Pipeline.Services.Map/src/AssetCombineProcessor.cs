using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Pipeline.Services.Map.AssetCombine.Algorithms;
using LORVIVIO.SceneXml;
using LORVIVIO.SceneXml.MapExport.AssetCombine;
using System.Linq;
using AssetCombineConfigInput = LORVIVIO.Pipeline.Services.AssetCombine.AssetCombineInput;
using AssetCombineDocument = LORVIVIO.SceneXml.MapExport.AssetCombine.AssetFile;

namespace LORVIVIO.Pipeline.Services.Map.AssetCombine
{
    /// <summary>
    /// Asset combine input.  For NewDLC, this data should refer to the new dlc asset combine data.
    /// </summary>
    public class AssetCombineInput
    {
        #region Properties
        /// <summary>
        /// The sceneXml file pathname for this input.
        /// </summary>
        public String XmlPathname { get; private set; }

        /// <summary>
        /// The map zip file pathname for this input.
        /// </summary>
        public String ZipPathname { get; private set; }

        /// <summary>
        /// Indicates if this input is based on a DLC map.
        /// </summary>
        public bool IsDLC { get; private set; }

        /// <summary>
        /// For DLC inputs, this is the corresponding Core DLC input, if it exists.  If the scene xml for this input
        /// is marked as containing all the independent data required for asset combine, then config data in this object
        /// will override available data in the core input!  This can be null.
        /// </summary>
        public AssetCombineInput CoreInput { get; private set; }

        /// <summary>
        /// Content (SceneXml) name for this input.
        /// </summary>
        public String ContentName { get; private set; }

        /// <summary>
        /// Scene representing the SceneXml for this input.
        /// </summary>
        public Scene Scene { get; private set; }
        #endregion // Properties

        #region Private Constructor(s)
        private AssetCombineInput(AssetCombineConfigInput combineInput, Scene scene)
        {
            // ContentName is derived from the scene xml path, for example "C:\maps\area_01.xml"
            // becomes "area_01".
            this.ContentName = Path.GetFileNameWithoutExtension(combineInput.SceneXmlPathname);
            this.XmlPathname = combineInput.SceneXmlPathname;
            this.ZipPathname = combineInput.ZipPathname;
            this.Scene = scene;
            this.IsDLC = combineInput.IsDLC;
        }
        #endregion // Private Constructor

        #region Static Methods
        /// <summary>
        /// Factory method.
        /// </summary>
        /// <param name="combineInput">Asset combine config input.</param>
        /// <param name="scene">Scene for the input.</param>
        /// <returns>A new input instance.</returns>
        public static AssetCombineInput Create(AssetCombineConfigInput combineInput, Scene scene)
        {
            return (new AssetCombineInput(combineInput, scene));
        }

        /// <summary>
        /// Factory method for dlc.
        /// </summary>
        /// <param name="coreCombineInput">Core asset combine config input.</param>
        /// <param name="coreScene">Core scene.</param>
        /// <param name="coreSceneType">Core scene type.</param>
        /// <param name="dlcCombineInput">DLC asset combine config input.</param>
        /// <param name="dlcScene">DLC scene.</param>
        /// <param name="dlcSceneType">DLC scene type.</param>
        /// <returns>A new DLC input instance referencing its core input.</returns>
        public static AssetCombineInput Create(AssetCombineConfigInput coreCombineInput, Scene coreScene, SceneType coreSceneType,
            AssetCombineConfigInput dlcCombineInput, Scene dlcScene, SceneType dlcSceneType)
        {
            // The core scene type and DLC scene type are accepted but not stored; only the config
            // input and scene of each side are kept.
            AssetCombineInput coreInput = new AssetCombineInput(coreCombineInput, coreScene);

            // Only the returned DLC input links to its core input; the core input itself has no
            // CoreInput and is reachable only through this property.
            return (new AssetCombineInput(dlcCombineInput, dlcScene) { CoreInput = coreInput });
        }
        #endregion // Static Methods
    }

    /// <summary>
    /// Helper class to call individual algorithms.  This calls the
    /// algorithms and generates the SDK data (e.g. merged TXD's for upload).
    /// </summary>
    public static class AssetCombineProcessor
    {
        /// <summary>
        /// Process all area content to merge TXD's and produce an AssetCombine document.
        /// </summary>
        /// <param name="log">Pipeline log.</param>
        /// <param name="branch">Pipeline branch object.</param>
        /// <param name="inputs">Enumerable of inputs.</param>
        /// <param name="cacheDir">Cache directory.</param>
        /// <param name="outputName">Output name.</param>
        public static AssetCombineDocument ProcessArea(IUniversalLog log, IBranch branch,
            IEnumerable<AssetCombineInput> inputs, String cacheDir, String outputName)
        {
            // Algorithms are found by reflection over the calling assembly, so the set depends on
            // which assembly calls this method.
            List<IAssetCombineAlgorithm2> algs
                = LoadAlgorithms<IAssetCombineAlgorithm2>(log, false);
            
            // Zero algorithms is logged here as a tool error, and then the count check below also
            // throws.
            if (0 == algs.Count)
            {
                log.ToolError("No Asset Combine algorithms available.  This will cause problems as it propagates through map data.");
            }

            // Exactly one non-fallback, non-disabled IAssetCombineAlgorithm2 must exist; two or
            // more throw, so adding a second implementation requires disabling one with
            // DisableAlgorithm.
            if (1 != algs.Count)
            {
                throw new System.NotSupportedException("Only one IAssetCombineAlgorithm2 support at the current time.");
            }

            String outputFilename = Path.GetFullPath(Path.Combine(cacheDir, outputName));
            
            // The collection and the output filename built above are not passed to the algorithm;
            // the algorithm produces the document through its out parameter.
            MapAssetCollection assetCollection = new MapAssetCollection(outputName, outputFilename);

            AssetCombineDocument document = null;
            // On failure the error is logged and whatever the algorithm placed in document,
            // possibly null, is still returned, so callers must check for null.
            bool result = algs[0].ProcessArea(log, branch, outputName, inputs, out document);
            if (!result)
            {
                log.Error("Asset Combine Algorithm failed.  See previous errors.");
            }

            return (document);
        }

        /// <summary>
        /// Process all area content to merge TXD's and produce the raw data.
        /// </summary>
        /// <param name="branch">Pipeline branch object.</param>
        /// <param name="log">Pipeline log.</param>
        /// <param name="inputs">Array of inputs.</param>
        /// <param name="cacheDir">Cache directory.</param>
        /// <param name="outputName">Output name.</param>
        /// <param name="outputs">Resulting map asset collections.</param>
        /// <returns>True on success; false otherwise.</returns>
        public static bool Process(IBranch branch, IUniversalLog log, AssetCombineInput[] inputs,
            String cacheDir, String outputName, out MapAssetCollection[] outputs)
        {
            // An empty array yields an empty output array and false; a null array throws on
            // Length.
            if (0 == inputs.Length)
            {
                outputs = new MapAssetCollection[0];
                log.Error("No inputs specified to Asset Combine Processor.");
                return (false);
            }

            bool success = true;
            List<MapAssetCollection> outputsList = new List<MapAssetCollection>();

            // One call produces a single combined collection for all inputs, so outputs holds at
            // most one element.
            MapAssetCollection outputMap = ProcessArea(branch, log, inputs, cacheDir, outputName);
            if (outputMap != null)
                outputsList.Add(outputMap);
            else
                success = false;


            outputs = outputsList.ToArray();
            return (success);
        }

        /// <summary>
        /// Process all area content to merge TXD's and produce the raw data.
        /// </summary>
        /// <param name="branch">Pipeline branch object.</param>
        /// <param name="log">Pipeline log.</param>
        /// <param name="inputs">Array of inputs.</param>
        /// <param name="cacheDir">Cache directory.</param>
        /// <param name="outputName">Output name.</param>
        /// <returns>The resulting map asset collection.</returns>
        private static MapAssetCollection ProcessArea(IBranch branch, IUniversalLog log,
            AssetCombineInput[] inputs,
            String cacheDir, string outputName)
        {
            // Unlike the IAssetCombineAlgorithm2 path, any number of algorithms is accepted here,
            // and with none the empty collection is still returned.
            List<IAssetCombineAlgorithm> algs
               = LoadAlgorithms<IAssetCombineAlgorithm>(log, false);

            if (0 == algs.Count)
            {
                log.ToolError("No Asset Combine algorithms available.  This will cause problems as it propagates through map data.");
            }


            String outputFilename = Path.GetFullPath(Path.Combine(cacheDir, outputName));

            MapAssetCollection assetCollection = new MapAssetCollection(outputName, outputFilename);

            // Algorithms run in the order GetTypes returns them, each passing the same collection
            // by ref, so later algorithms see and can replace earlier results. If any of them
            // returns false, null is returned.
            bool algsSucceeded = true;
            foreach (IAssetCombineAlgorithm alg in algs)
                algsSucceeded &= alg.ProcessArea(branch, log, ref assetCollection, inputs);

            return (algsSucceeded ? assetCollection : null);
        }

        /// <summary>
        /// Helper function to load the algorithms of the given type
        /// defined in the calling assembly.
        /// </summary>
        /// <returns>List of algorithm instances.</returns>
        private static List<T> LoadAlgorithms<T>(IUniversalLog log, bool fallback) where T : class
        {
            // GetCallingAssembly gives the assembly of the method that called this one. If that
            // caller is inlined, the result can change, so keep the call sites in this assembly.
            Assembly assem = Assembly.GetCallingAssembly();
            Type[] types = assem.GetTypes();
            List<T> algs = new List<T>();

            foreach (Type type in types)
            {
                // Only concrete types are considered; Activator.CreateInstance below needs a
                // public parameterless constructor or it throws.
                if (false == type.IsAbstract && typeof(T).IsAssignableFrom(type))
                {
                    bool fallbackAlg = false;
                    bool disabled = false;
                    Attribute[] attrs = Attribute.GetCustomAttributes(type);
                    foreach (Attribute att in attrs)
                    {
                        // DisableAlgorithm wins over FallbackAlgorithm: a disabled type is never
                        // loaded, whatever the fallback flag.
                        if (att is DisableAlgorithm)
                            disabled = true;
                        else if (att is FallbackAlgorithm)
                            fallbackAlg = true;
                    }

                    if (false == disabled)
                    {
                        // The fallback flag selects one of two disjoint sets: fallback algorithms
                        // only, or non-fallback algorithms only. Both callers pass false, so
                        // fallback algorithms are never loaded here.
                        if (fallback && fallbackAlg)
                            algs.Add(Activator.CreateInstance(type) as T);
                        else if (!fallback && !fallbackAlg)
                            algs.Add(Activator.CreateInstance(type) as T);
                    }
                    else
                        log.Warning("Algorithm disabled: {0}.  Not loaded.", type.Name);
                }
            }

            return (algs);
        }
    }

} // LORVIVIO.Pipeline.Services.Map.AssetCombine namespace
