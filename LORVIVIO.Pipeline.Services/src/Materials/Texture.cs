using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LORVIVIO.SceneXml.Material;

namespace LORVIVIO.Pipeline.Services.Materials
{
    /// <summary>
    /// Simple texture data class that holds the source and exported
    /// filenames for a texture.
    /// </summary>
    /// Used in multiple areas of the Map Pipeline to track the full
    /// texture collection.
    /// 
    public class Texture
    {
        #region Properties
        /// <summary>
        /// Source texture(s) from which to build export texture.
        /// </summary>
        public IEnumerable<String> SourceTextures { get; private set; }

        /// <summary>
        /// Source texture file from which textures will be exported.
        /// </summary>
        public String ExportSourceData { get; private set; }

        /// <summary>
        /// Resulting exported texture filename.
        /// </summary>
        public String ExportTexture { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor; from source and export textures.
        /// </summary>
        /// <param name="sources"></param>
        /// <param name="export"></param>
        /// <param name="exportSourceData"></param>
        public Texture(IEnumerable<String> sources, String export, String exportSourceData)
        {
            // Stores the arguments as given; nothing here checks them for null or normalises the
            // paths.
            this.SourceTextures = sources;
            this.ExportTexture = export;
            this.ExportSourceData = exportSourceData;
        }
        #endregion // Constructor(s)

        #region Static Controller Methods
        /// <summary>
        /// Create a collection of textures (both source and export) from a
        /// material and an output directory.
        /// </summary>
        /// <param name="presets"></param>
        /// <param name="material"></param>
        /// <param name="outputDirectory"></param>
        /// <param name="exportFormatExt"></param>
        /// <returns></returns>
        public static IEnumerable<Texture> Create(
            IDictionary<String, ShaderPreset> presets,
            MaterialDef material, 
            String outputDirectory,
            String exportFormatExt)
        {
            // A null material yields an empty list rather than null, so callers can always
            // enumerate the result.
            List<Texture> textures = new List<Texture>();
            if (null == material)
                return (textures);

            // A multi-material recurses into each sub-material, which may itself have
            // sub-materials, and appends results in sub-material order. The parent's own preset
            // and textures are not read in this branch.
            if (material.HasSubMaterials)
            {
                foreach (MaterialDef submat in material.SubMaterials)
                {
                    textures.AddRange(
                        Create(presets, submat, outputDirectory, exportFormatExt));
                }
            }
            else
            {
                // A material without a preset contributes no textures, even if it lists some.
                if (String.IsNullOrWhiteSpace(material.Preset))
                    return (textures); // Could be a no collision special material.
                if (0 == material.TextureCount)
                    return (textures); // No need for any textures.

                // The indexer throws KeyNotFoundException when the material names a preset that is
                // missing from the dictionary. Every preset name in use must therefore be loaded
                // beforehand.
                ShaderPreset preset = presets[material.Preset];
                if (preset.IsDiffuseAlphaTexturesMerged())
                {
                    // Perform a merged texture export in reverse order.
                    IDictionary<TextureTypes, TextureDef> sourceTextures =
                        new Dictionary<TextureTypes, TextureDef>();
                    // Only the first texture of each type is kept, so later diffuse or alpha
                    // entries are ignored for the merge.
                    Array.ForEach(material.Textures, t =>
                        { if (!sourceTextures.ContainsKey(t.Type)) sourceTextures.Add(t.Type, t); });

                    if (sourceTextures.ContainsKey(TextureTypes.Diffuse) && sourceTextures.ContainsKey(TextureTypes.Alpha))
                    {
                        TextureDef diffuseTexture = sourceTextures[TextureTypes.Diffuse];
                        TextureDef alphaTexture = sourceTextures[TextureTypes.Alpha];
                        // The export name joins both base names with no separator. For example,
                        // "rock.tga" and "rock_a.tga" with ".dds" and "out" give
                        // "out\rockrock_a.dds".
                        String exportBasename = String.Format("{0}{1}",
                            Path.GetFileNameWithoutExtension(diffuseTexture.FilePath),
                            Path.GetFileNameWithoutExtension(alphaTexture.FilePath));
                        String exportTexture = Path.Combine(
                            outputDirectory, exportBasename + exportFormatExt);
                        IEnumerable<String> sourceFiles = new String[] { diffuseTexture.FilePath, alphaTexture.FilePath };
                        // The export source is both full paths joined by '+', for example
                        // "rock.tga+rock_a.tga". Whatever reads ExportSourceData must split on
                        // that character.
                        String exportSourceData = String.Format("{0}+{1}", diffuseTexture.FilePath, alphaTexture.FilePath);
                        Texture texture = new Texture(sourceFiles, exportTexture, exportSourceData);

                        textures.Add(texture);
                    }
                    else if (sourceTextures.ContainsKey(TextureTypes.Diffuse))
                    {
                        TextureDef diffuseTexture = sourceTextures[TextureTypes.Diffuse];
                        Texture texture = Texture.Create(diffuseTexture, outputDirectory, exportFormatExt);
                        textures.Add(texture);
                    }
                    else if (sourceTextures.ContainsKey(TextureTypes.Alpha))
                    {
                        TextureDef alphaTexture = sourceTextures[TextureTypes.Alpha];
                        Texture texture = Texture.Create(alphaTexture, outputDirectory, exportFormatExt);
                        textures.Add(texture);
                    }

                    // Non-diffuse and non-alpha textures are exported one per entry. Duplicate
                    // entries of one type each produce a Texture, so the result may repeat an
                    // export path.
                    foreach (TextureDef sourceTexture in material.Textures)
                    {
                        // Export anything that isnt a diffuse or alpha texture.
                        if (!(TextureTypes.Diffuse == sourceTexture.Type ||
                            TextureTypes.Alpha == sourceTexture.Type))
                        { 
                            Texture texture = Texture.Create(sourceTexture, outputDirectory, exportFormatExt);
                            textures.Add(texture);
                        }
                    }
                }
                else
                {
                    // Perform a normal texture export.
                    foreach (TextureDef sourceTexture in material.Textures)
                    {
                        Texture texture = Texture.Create(sourceTexture, outputDirectory, exportFormatExt);
                        if (null != texture)
                            textures.Add(texture);
                    }
                }
            }
            return (textures);
        }

        /// <summary>
        /// Create a single texture (source and export) from a texture
        /// definition and an output directory.
        /// </summary>
        /// <param name="texture"></param>
        /// <param name="outputDirectory"></param>
        /// <param name="exportFormatExt"></param>
        /// <returns></returns>
        public static Texture Create(TextureDef texture, String outputDirectory, String exportFormatExt)
        {
            // Only the file name is kept, so the source's directory is dropped. Sources
            // "a\wall.tga" and "b\wall.tga" both map to "<out>\wall.dds".
            String filenameNoExt = Path.GetFileNameWithoutExtension(
                texture.FilePath);
            IEnumerable<String> sources = new String[] { texture.FilePath };
            String filename = Path.Combine(outputDirectory, filenameNoExt + exportFormatExt);            
            return (new Texture(sources, filename, texture.FilePath));
        }
        #endregion // Static Controller Methods

        #region Overrides
        public bool Equals(Object o)
        {
            if (!(o is Texture))
                return (false);
            // Equality is by export path alone, ignoring case. It throws if the other texture's
            // ExportTexture is null.
            return (((Texture)o).ExportTexture.Equals(this.ExportTexture, 
                StringComparison.OrdinalIgnoreCase));
        }
        #endregion // Overrides
    }

    /// <summary>
    /// Equality comparer for textures that share the same export texture.
    /// </summary>
    public class SameExportTexture : EqualityComparer<Texture>
    {
        #region Overrides
        /// <summary>
        /// Two textures match when their export paths are equal ignoring case. Source files and
        /// export source data are not compared.
        /// </summary>
        public override bool Equals(Texture t1, Texture t2)
        {
            return (0 == String.Compare(t1.ExportTexture, t2.ExportTexture, true));
        }

        public override int GetHashCode(Texture t)
        {
            // A null export path hashes to 0, so textures with no export path fall into one
            // bucket.
            if (null == t.ExportTexture)
                return (0);
            return (StringComparer.CurrentCultureIgnoreCase.GetHashCode(t.ExportTexture));
        }
        #endregion // Override
    }

} // LORVIVIO.Pipeline.Services.Materials namespace
