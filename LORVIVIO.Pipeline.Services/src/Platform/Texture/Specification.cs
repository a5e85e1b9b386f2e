/*
 * Reads a texture conversion specification from a file or stream and gathers the image files,
 * resource textures and two processing switches it defines. Load checks the root element, then
 * walks the specification and each parent template it names, with the target's environment pushed
 * for path expansion. Nearer files win for the two switches, while image files and resource
 * textures are collected from every file in the chain. The finally block pops the environment even
 * when reading throws, and the filename list doubles as the guard that stops a parent chain
 * looping.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using LORVIVIO.Base;
using LORVIVIO.Configuration;
using LORVIVIO.Platform;

namespace LORVIVIO.Pipeline.Services.Platform.Texture
{
    /// <summary>
    /// Texture conversion specification (rage__CTextureConversionSpecification XML). Its parent
    /// template chain (parent element, .tcp files) is followed while the files exist; values set
    /// in the specification win over its templates'. Paths take the target's environment.
    /// </summary>
    public class Specification : ISpecification
    {
        #region Constants
        /// <summary>
        /// Load rejects any document whose root element has a different name, before the
        /// environment is touched.
        /// </summary>
        private static readonly String ROOT_SPECIFICATION = "rage__CTextureConversionSpecification";
        private static readonly String ELEM_PARENT = "parent";
        private static readonly String ELEM_SKIP_PROCESSING = "skipProcessing";
        private static readonly String ELEM_IMAGE_SPLIT_HD = "imageSplitHD";
        private static readonly String ELEM_SOURCE_TEXTURE = "sourceTexture";
        private static readonly String ELEM_RESOURCE_TEXTURES = "resourceTextures";
        private static readonly String ELEM_SOURCE_TEXTURES = "sourceTextures";
        private static readonly String ELEM_PATHNAME = "pathname";
        #endregion // Constants

        #region Properties
        /// <summary>
        /// Holds the file-constructor's own filename (none for a stream) followed by every expanded
        /// parent path named in the chain, including parents that do not exist on disk.
        /// </summary>
        public IEnumerable<String> Filenames { get { return (m_filenames); } }

        /// <summary>
        /// Distinct paths, compared ignoring case, in the order first met: direct source textures
        /// of each file, then the sources of its resource textures.
        /// </summary>
        public IEnumerable<String> ImageFiles { get { return (m_imageFiles); } }

        /// <summary>
        /// One entry per resourceTextures item across the whole chain, in file order, each keeping
        /// its full source list, duplicates included.
        /// </summary>
        public IEnumerable<ResourceTexture> ResourceTextures { get { return (m_resourceTextures); } }

        /// <summary>
        /// False unless the nearest file in the chain that holds a parseable value sets it true.
        /// </summary>
        public bool SkipProcessing { get; private set; }

        public bool ImageSplitHD { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Load a specification from its file.
        /// </summary>
        public Specification(ITarget target, String filename)
        {
            // Creates the lists first, because the filename is added to them and Load fills them.
            Init();
            // Recorded before loading, so a parent chain that points back to this file stops there
            // instead of reading it again.
            m_filenames.Add(filename);
            using (Stream stream = File.OpenRead(filename))
                Load(target, XDocument.Load(stream).Root);
        }

        /// <summary>
        /// Load a specification from a stream (e.g. an entry of an export zip).
        /// </summary>
        public Specification(ITarget target, Stream stream)
        {
            // No filename is recorded here, so a parent naming the same file is read once more
            // before the seen-list stops the chain.
            Init();
            Load(target, XDocument.Load(stream).Root);
        }
        #endregion // Constructor(s)

        #region Static Controller Methods
        /// <summary>
        /// Whether a filename is a texture specification (.tcs).
        /// </summary>
        public static bool IsSpecification(String filename)
        {
            // Goes through the shared extension-to-file-type map, so any extension mapped to the
            // texture specification type counts, not just one spelling.
            return (FileType.TexturePipelineSpecification ==
                FileTypeUtils.ConvertExtensionToFileType(Path.GetExtension(filename)));
        }
        #endregion // Static Controller Methods

        #region Private Methods
        private void Init()
        {
            m_filenames = new List<String>();
            m_imageFiles = new List<String>();
            m_resourceTextures = new List<ResourceTexture>();
        }

        private void Load(ITarget target, XElement root)
        {
            // Checked only for the root; parent templates loaded later are read without this
            // check.
            if (root.Name != ROOT_SPECIFICATION)
                throw new FormatException(String.Format("Not a texture specification: root element {0}.", root.Name));

            // The same environment object is pushed here and popped in the finally block, so
            // values imported for this load do not stay behind after it.
            IEnvironment env = target.Branch.Environment;
            env.Push();
            try
            {
                // Branch values are imported first and target values second, and every Subst call
                // below expands paths with them.
                target.Branch.Import(env);
                target.Import(env);
                // Null means "not yet set by any file in the chain", which lets a later template
                // supply the value.
                bool? skipProcessing = null;
                bool? imageSplitHD = null;
                XElement current = root;
                while (null != current)
                {
                    // The ?? keeps the first value found, so the specification beats its parent
                    // and the parent beats the grandparent; for example null, true, false along
                    // the chain gives true.
                    skipProcessing = skipProcessing ?? ReadBool(current.Element(ELEM_SKIP_PROCESSING));
                    imageSplitHD = imageSplitHD ?? ReadBool(current.Element(ELEM_IMAGE_SPLIT_HD));
                    foreach (XElement source in current.Elements(ELEM_SOURCE_TEXTURE))
                        AddImageFile(env.Subst(ReadString(source)));
                    // Each resourceTextures/Item has a pathname and a sourceTextures list whose
                    // Items each hold a pathname.
                    foreach (XElement item in current.Elements(ELEM_RESOURCE_TEXTURES).Elements("Item"))
                    {
                        List<String> sources = item.Elements(ELEM_SOURCE_TEXTURES).Elements("Item")
                            .Select(s => env.Subst(ReadString(s.Element(ELEM_PATHNAME)))).ToList();
                        // Resource texture sources also feed ImageFiles, deduplicated there while
                        // the ResourceTexture keeps the list as read.
                        sources.ForEach(AddImageFile);
                        m_resourceTextures.Add(new ResourceTexture(env.Subst(ReadString(item.Element(ELEM_PATHNAME))), sources));
                    }

                    // Follow the template chain while the parent exists (and is not seen yet).
                    String parent = ReadString(current.Element(ELEM_PARENT));
                    // Cleared so the loop ends unless a new parent document is loaded below.
                    current = null;
                    if (!String.IsNullOrEmpty(parent))
                    {
                        // Expanded before the seen-check, so two spellings that expand to the same
                        // path count as one.
                        parent = env.Subst(parent);
                        // A chain A -> B -> A stops at the second A because A is already in the
                        // list.
                        if (!m_filenames.Contains(parent, StringComparer.OrdinalIgnoreCase))
                        {
                            m_filenames.Add(parent);
                            // A missing parent is still recorded in Filenames but ends the chain
                            // silently.
                            if (File.Exists(parent))
                                current = XDocument.Load(parent).Root;
                        }
                    }
                }
                // Falls back to false when no file in the chain held a parseable value.
                this.SkipProcessing = skipProcessing ?? false;
                this.ImageSplitHD = imageSplitHD ?? false;
            }
            finally
            {
                env.Pop();
            }
        }

        private void AddImageFile(String filename)
        {
            // Skips null and empty names, and any name already present when case is ignored.
            if (!String.IsNullOrEmpty(filename) && !m_imageFiles.Contains(filename, StringComparer.OrdinalIgnoreCase))
                m_imageFiles.Add(filename);
        }

        /// <summary>
        /// Element value, or its "value" attribute (parser XML form).
        /// </summary>
        private static String ReadString(XElement elem)
        {
            if (null == elem)
                return (null);
            XAttribute value = elem.Attribute("value");
            // The value attribute wins over the element text when both are present; the result is
            // trimmed, and null comes back only for a missing element.
            return ((null != value ? value.Value : elem.Value).Trim());
        }

        private static bool? ReadBool(XElement elem)
        {
            String value = ReadString(elem);
            bool result;
            // Anything Boolean.TryParse rejects, such as "1", gives null, so the template's value
            // is used instead of failing.
            if (String.IsNullOrEmpty(value) || !Boolean.TryParse(value, out result))
                return (null);
            return (result);
        }
        #endregion // Private Methods

        #region Private Data
        private List<String> m_filenames;
        private List<String> m_imageFiles;
        private List<ResourceTexture> m_resourceTextures;
        #endregion // Private Data
    }

} // LORVIVIO.Pipeline.Services.Platform.Texture namespace
