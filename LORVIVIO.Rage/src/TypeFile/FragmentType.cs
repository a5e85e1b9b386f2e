/*
 * Reads and writes an entity type file that holds a shading group, a main and a damaged LOD group,
 * and environmental cloth. Loading first rebuilds all three parts. It then registers each part's
 * loader with a TypeFileParser, keyed by section and entity name, and the parser calls those
 * loaders while it reads the tokenized file. Saving writes the base type's data and then each part
 * into one ASCII tokenizer.
 */
using System;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.ManagedRage.File;
using LORVIVIO.Rage.Entity;

namespace LORVIVIO.Rage.TypeFile
{
    /// <summary>
    /// An entity type file (entity.type) of a drawable or fragment: its shading group, its LOD
    /// group (main and damaged meshes) and its environmental cloth.
    /// </summary>
    public partial class FragmentType : BaseType
    {
        #region Constants
        /// <summary>
        /// Context tag passed to the log when loading throws.
        /// </summary>
        private static readonly String LOG_CTX = "FragmentType";
        #endregion // Constants

        #region Member Data
        private LodGroupComponents m_LodGroup;
        private EnvironmentalCloth m_Cloth;
        #endregion // Member Data

        #region Properties
        public ShadingGroup ShadingGroup { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        public FragmentType(IUniversalLog log)
            : base(log)
        {
            // Builds the parts so that ShadingGroup and the private fields are non-null before any
            // load or save.
            Reset();
        }
        #endregion // Constructor(s)

        #region BaseType Methods
        /// <summary>
        /// Loads filename.extension.
        /// </summary>
        public override bool LoadFromFile(string filename, string extension)
        {
            // For example, ("a", "type") loads the file "a.type".
            return (LoadFromFile(String.Format("{0}.{1}", filename, extension)));
        }

        /// <summary>
        /// Saves to filename.extension.
        /// </summary>
        public override bool SaveToFile(string filename, string extension)
        {
            AsciiTokenizer tokenizer = TokenUtility.CreateTokenizedFile(
                String.Format("{0}.{1}", filename, extension), TokenizerType.ASCII) as AsciiTokenizer;
            // The finally block disposes the tokenizer even when a write throws, and the exception
            // still propagates, so true is returned only after every write and Save succeed.
            try
            {
                SaveAscii(tokenizer);
                this.ShadingGroup.SaveAscii(tokenizer);
                m_LodGroup.SaveAscii(tokenizer);
                // A type with no cloth paths gets no cloth section in the file.
                if (m_Cloth.FoundClothPaths())
                    m_Cloth.SaveAscii(tokenizer);
                tokenizer.Save();
            }
            finally
            {
                tokenizer.Dispose();
            }
            return (true);
        }
        #endregion // BaseType Methods

        #region Controller Methods
        /// <summary>
        /// Loads a type file; what was loaded before is replaced. A file that cannot be read is
        /// logged and gives false.
        /// </summary>
        public bool LoadFromFile(string filename)
        {
            // Must run before the loaders are registered, because the delegates bind to the
            // current part instances; resetting afterwards would leave the parser filling
            // discarded objects.
            Reset();
            TypeFileParser parser = new TypeFileParser();
            parser.RegisterLoader("shadinggroup", "shadinggroup", this.ShadingGroup.LoadShaderGroup, false);
            parser.RegisterLoader("lodgroup", "mesh", m_LodGroup.MainComponent.LoadLodGroup, false);
            // Shares the lodgroup section with the main mesh; "mesh|damaged" entities go to the
            // damaged component instead.
            parser.RegisterLoader("lodgroup", "mesh|damaged", m_LodGroup.DamagedComponent.LoadLodGroup, false);
            parser.RegisterLoader("cloth", "ClothPiece", m_Cloth.LoadEnvCloth, true);
            try
            {
                using (AsciiTokenizer tokenizer = TokenUtility.OpenTokenizedFile(filename) as AsciiTokenizer)
                {
                    // Exceptions thrown while opening or parsing are caught below, logged, and
                    // turned into false.
                    return (parser.ProcessTypeFile(tokenizer, false));
                }
            }
            catch (Exception ex)
            {
                this.Log.ExceptionCtx(LOG_CTX, ex, "Failed to load type file {0}.", filename);
                return (false);
            }
        }
        #endregion // Controller Methods

        #region Private Methods
        private void Reset()
        {
            // Carries the SVA root and SVA flag of the previous shading group across resets; on
            // the first call, from the constructor, there is no shading group, so the root is null
            // and SVA loading is off.
            String svaRoot = (null != this.ShadingGroup) ? this.ShadingGroup.RootDir : null;
            bool loadSva = (null != this.ShadingGroup) && this.ShadingGroup.LoadSvaFiles;
            this.ShadingGroup = new ShadingGroup(this.Log, loadSva, svaRoot);
            m_LodGroup = new LodGroupComponents(0, LodGroupType.Normal);
            m_Cloth = new EnvironmentalCloth();
        }
        #endregion // Private Methods
    } // FragmentType
} // LORVIVIO.Rage.TypeFile
