using System;

namespace LORVIVIO.Rage.Shader
{
    /// <summary>
    /// Shader variable types, as written in a shader variable (.sva) file.
    /// </summary>
    public enum VarType
    {
        TEXTUREMAP,
        NUMBER,
        VECTOR2,
        VECTOR3,
        VECTOR4
    }

    /// <summary>
    /// One named shader variable of a shader variable (.sva) file.
    /// </summary>
    public interface IShaderVariable
    {
        String Name { get; set; }

        VarType Type { get; set; }

        /// <summary>
        /// Writes the whole variable: name, block, type and value.
        /// </summary>
        bool SaveAscii(LORVIVIO.ManagedRage.File.AsciiTokenizer tokenizer);

        /// <summary>
        /// Reads the value and the closing brace; the name, opening brace and type have been read
        /// by the shader (they decide which variable class is made).
        /// </summary>
        bool LoadAscii(LORVIVIO.ManagedRage.File.AsciiTokenizer tokenizer);
    }
} // LORVIVIO.Rage.Shader
