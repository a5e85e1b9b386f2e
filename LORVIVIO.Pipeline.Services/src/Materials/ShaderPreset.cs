using System;
using System.Collections.Generic;
using System.IO;
using LORVIVIO.Configuration;

namespace LORVIVIO.Pipeline.Services.Materials
{
    /// <summary>
    /// A shader preset (.sps file): the shader it uses and its settings, read as
    /// "key value" lines. Presets are keyed by file name (e.g. "default.sps"), the name
    /// materials give as their preset.
    /// </summary>
    public class ShaderPreset
    {
        #region Constants
        /// <summary>
        /// Presets folder, under the branch's common folder.
        /// </summary>
        private static readonly String PRESET_DIRECTORY = Path.Combine("shaders", "db");

        /// <summary>
        /// Setting that marks a preset whose diffuse and alpha textures are merged into one
        /// exported texture.
        /// </summary>
        private static readonly String KEY_DIFFUSE_ALPHA_MERGED = "__diffuse_alpha_merged";

        private static readonly String KEY_SHADER = "shader";
        #endregion // Constants

        #region Properties
        /// <summary>Preset name (file name with extension).</summary>
        public String Name { get; private set; }

        /// <summary>Shader the preset uses.</summary>
        public String Shader { get; private set; }

        /// <summary>Preset settings (lower-case keys).</summary>
        public IDictionary<String, String> Settings { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Read a preset file.
        /// </summary>
        public ShaderPreset(String filename)
        {
            this.Name = Path.GetFileName(filename);
            this.Settings = new Dictionary<String, String>(StringComparer.OrdinalIgnoreCase);
            foreach (String line in File.ReadAllLines(filename))
            {
                String text = line.Trim();
                if (0 == text.Length || text.StartsWith("#") || text.StartsWith("//"))
                    continue;
                String[] parts = text.Split(new char[] { ' ', '\t' }, 2, StringSplitOptions.RemoveEmptyEntries);
                String value = (parts.Length > 1 ? parts[1].Trim() : String.Empty);
                this.Settings[parts[0].TrimEnd(':')] = value;
            }
            String shader;
            this.Shader = this.Settings.TryGetValue(KEY_SHADER, out shader) ? shader : String.Empty;
        }
        #endregion // Constructor(s)

        #region Controller Methods
        /// <summary>
        /// Whether the preset merges its diffuse and alpha textures into one texture.
        /// </summary>
        public bool IsDiffuseAlphaTexturesMerged()
        {
            String value;
            if (!this.Settings.TryGetValue(KEY_DIFFUSE_ALPHA_MERGED, out value))
                return (false);
            return (value == "1" || String.Equals(value, "true", StringComparison.OrdinalIgnoreCase));
        }
        #endregion // Controller Methods

        #region Static Controller Methods
        /// <summary>
        /// Load every preset of the branch, keyed by preset name (case-insensitive); an
        /// empty dictionary when the branch has no presets folder.
        /// </summary>
        public static IDictionary<String, ShaderPreset> Create(IBranch branch)
        {
            IDictionary<String, ShaderPreset> presets =
                new Dictionary<String, ShaderPreset>(StringComparer.OrdinalIgnoreCase);
            String directory = Path.Combine(branch.Common, PRESET_DIRECTORY);
            if (!Directory.Exists(directory))
                return (presets);

            foreach (String filename in Directory.GetFiles(directory, "*.sps"))
            {
                ShaderPreset preset = new ShaderPreset(filename);
                presets[preset.Name] = preset;
            }
            return (presets);
        }
        #endregion // Static Controller Methods
    }
} // LORVIVIO.Pipeline.Services.Materials namespace
