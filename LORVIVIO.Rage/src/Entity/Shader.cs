using System;
using LORVIVIO.ManagedRage.File;
using LORVIVIO.Rage.Shader;

namespace LORVIVIO.Rage.Entity
{
    /// <summary>
    /// A shader of a shading group: its preset, draw bucket, shader variable (.sva) file and the
    /// variables read from that file (or from a preset block).
    /// </summary>
    public class Shader : EntityBase
    {
        #region Properties
        public String PresetName { get; set; }

        public int DrawBucket { get; set; }

        public String SvaFile { get; set; }

        public ShaderVariables ShaderVars { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        public Shader()
        {
            this.ShaderVars = new ShaderVariables();
        }

        public Shader(String presetName, String svaFile)
            : this()
        {
            this.PresetName = presetName;
            this.SvaFile = svaFile;
        }
        #endregion // Constructor(s)

        #region IEntity Interface
        /// <summary>
        /// Reads variables ("name { type value }") up to a closing brace, which is left for the
        /// caller, or the end of the input. A variable of an unknown type is skipped to its "}".
        /// </summary>
        public override bool LoadAscii(AsciiTokenizer tokenizer)
        {
            String name = String.Empty;
            while (!tokenizer.CheckToken("}", false) &&
                tokenizer.GetToken(ref name, TypeFileParser.MAX_NAMELEN) > 0)
            {
                String typeName = String.Empty;
                tokenizer.MatchToken("{");
                tokenizer.GetToken(ref typeName, TypeFileParser.MAX_NAMELEN);
                IShaderVariable variable = ShaderVariables.CreateVariable(name, typeName);
                if (null == variable)
                {
                    String skipped = String.Empty;
                    while (!tokenizer.CheckToken("}", true) &&
                        tokenizer.GetToken(ref skipped, TypeFileParser.MAX_NAMELEN) > 0)
                    {
                    }
                    continue;
                }
                variable.LoadAscii(tokenizer);
                this.ShaderVars.Variables.Add(variable);
            }
            return (true);
        }

        /// <summary>
        /// Writes every variable in order, as LoadAscii reads them.
        /// </summary>
        public override bool SaveAscii(AsciiTokenizer tokenizer)
        {
            foreach (IShaderVariable variable in this.ShaderVars.Variables)
                variable.SaveAscii(tokenizer);
            return (true);
        }
        #endregion // IEntity Interface
    } // Shader
} // LORVIVIO.Rage.Entity namespace
