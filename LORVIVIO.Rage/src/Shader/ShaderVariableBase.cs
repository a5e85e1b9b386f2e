using System;
using System.Linq;

namespace LORVIVIO.Rage.Shader
{
    public abstract class ShaderVariableBase : IShaderVariable
    {
        #region Properties
        /// <summary>
        /// Variable name; a string.
        /// </summary>
        public String Name
        {
            get;
            set;
        }

        /// <summary>
        /// Variable type; numeric.
        /// </summary>
        public VarType Type
        {
            get;
            set;
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor.
        /// </summary>
        public ShaderVariableBase()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Variable name.</param>
        /// <param name="type">Variable type.</param>
        public ShaderVariableBase(String name, VarType type)
        {
            this.Name = name;
            this.Type = type;
        }
        #endregion // Constructor(s)

        #region Public Functions
        public bool SaveAsciiBase(LORVIVIO.ManagedRage.File.AsciiTokenizer tokenizer)
        {
            tokenizer.Put(this.Name);
            // The delimiter carries its own newline and tab, so the type name starts indented on
            // the next line.
            tokenizer.PutDelimiter(" {\n\t");
            tokenizer.Put(ShaderVariables.GetVarTypeName(this.Type));
            tokenizer.Put(" ");
            return true;
        }

        /// <summary>
        /// Takes its data and saves it to an ascii file.
        /// </summary>
        /// <param name="tokenizer">Tokenizer.</param>
        /// <returns>Bool.</returns>
        public abstract bool SaveAscii(LORVIVIO.ManagedRage.File.AsciiTokenizer tokenizer);

        /// <summary>
        /// Populates itself with data from an ascii file.
        /// </summary>
        /// <param name="tokenizer">Tokenizer.</param>
        /// <returns>Bool.</returns>
        public abstract bool LoadAscii(LORVIVIO.ManagedRage.File.AsciiTokenizer tokenizer);
        #endregion // Public Functions
    } // ShaderVariableBase
} // LORVIVIO.Rage.Shader
