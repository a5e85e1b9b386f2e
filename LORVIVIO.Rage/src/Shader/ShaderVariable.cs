/*
 * Shader variables of one value type each: a texture name, a float, or a 2-, 3- or 4-component
 * float vector, each written to and read from the ASCII shader format. SaveAscii writes the common
 * part through SaveAsciiBase, then the value, then a delimiter that closes the block. LoadAscii
 * reads only the value and the closing brace, so the reader must already be past whatever
 * SaveAsciiBase wrote. Both methods always return true.
 */
using System;
using LORVIVIO.Base.Math;
using LORVIVIO.ManagedRage.File;

namespace LORVIVIO.Rage.Shader
{
    /// <summary>
    /// Texture variable; the value is the texture name.
    /// </summary>
    public class TextureVariable : ShaderVariableBase
    {
        /// <summary>
        /// Holds the texture's name, not texture data.
        /// </summary>
        public String Value { get; set; }

        public TextureVariable(String name, VarType type, String value)
            : base(name, type)
        {
            this.Value = value;
        }

        public override bool SaveAscii(AsciiTokenizer tokenizer)
        {
            SaveAsciiBase(tokenizer);
            // Written as a single token, so LoadAscii reads it back with one GetToken.
            tokenizer.Put(this.Value);
            // The closing brace sits on its own line, matching the "}" token that LoadAscii
            // expects.
            tokenizer.PutDelimiter("\n}\n");
            return true;
        }

        public override bool LoadAscii(AsciiTokenizer tokenizer)
        {
            String value = String.Empty;
            // The read is capped at TypeFileParser.MAX_NAMELEN characters.
            tokenizer.GetToken(ref value, TypeFileParser.MAX_NAMELEN);
            this.Value = value;
            // The closing brace is consumed here, so the tokenizer ends up past this variable's
            // block.
            tokenizer.MatchToken("}");
            return true;
        }
    } // TextureVariable

    /// <summary>
    /// Number variable.
    /// </summary>
    public class FloatVariable : ShaderVariableBase
    {
        public float Value { get; set; }

        public FloatVariable(String name, VarType type, float value)
            : base(name, type)
        {
            this.Value = value;
        }

        public override bool SaveAscii(AsciiTokenizer tokenizer)
        {
            SaveAsciiBase(tokenizer);
            // One float token, which GetFloat reads back.
            tokenizer.Put(this.Value);
            tokenizer.PutDelimiter("\n}\n");
            return true;
        }

        public override bool LoadAscii(AsciiTokenizer tokenizer)
        {
            this.Value = tokenizer.GetFloat();
            tokenizer.MatchToken("}");
            return true;
        }
    } // FloatVariable

    /// <summary>
    /// Two-component vector variable.
    /// </summary>
    public class Vector2Variable : ShaderVariableBase
    {
        public Vector2f Value { get; set; }

        public Vector2Variable(String name, VarType type, Vector2f value)
            : base(name, type)
        {
            this.Value = value;
        }

        public override bool SaveAscii(AsciiTokenizer tokenizer)
        {
            SaveAsciiBase(tokenizer);
            // Written as two separate floats, X then Y, which GetVector2 reads back as one vector.
            tokenizer.Put(this.Value.X);
            tokenizer.Put(this.Value.Y);
            tokenizer.PutDelimiter("\n}\n");
            return true;
        }

        public override bool LoadAscii(AsciiTokenizer tokenizer)
        {
            // Converted through the ManagedRage vector type into the Vector2f that the property
            // holds.
            LORVIVIO.ManagedRage.Math.Vector2 v = tokenizer.GetVector2();
            this.Value = new Vector2f(v.x, v.y);
            tokenizer.MatchToken("}");
            return true;
        }
    } // Vector2Variable

    /// <summary>
    /// Three-component vector variable.
    /// </summary>
    public class Vector3Variable : ShaderVariableBase
    {
        public Vector3f Value { get; set; }

        public Vector3Variable(String name, VarType type, Vector3f value)
            : base(name, type)
        {
            this.Value = value;
        }

        public override bool SaveAscii(AsciiTokenizer tokenizer)
        {
            SaveAsciiBase(tokenizer);
            // Copied into the ManagedRage Vector3 so that the tokenizer's own vector writer lays
            // out the components.
            tokenizer.Put(new LORVIVIO.ManagedRage.Math.Vector3(this.Value.X, this.Value.Y, this.Value.Z));
            tokenizer.PutDelimiter("\n}\n");
            return true;
        }

        public override bool LoadAscii(AsciiTokenizer tokenizer)
        {
            // Read with GetVector3, the counterpart of the vector Put above.
            LORVIVIO.ManagedRage.Math.Vector3 v = tokenizer.GetVector3();
            this.Value = new Vector3f(v.x, v.y, v.z);
            tokenizer.MatchToken("}");
            return true;
        }
    } // Vector3Variable

    /// <summary>
    /// Four-component vector variable.
    /// </summary>
    public class Vector4Variable : ShaderVariableBase
    {
        public Vector4f Value { get; set; }

        public Vector4Variable(String name, VarType type, Vector4f value)
            : base(name, type)
        {
            this.Value = value;
        }

        public override bool SaveAscii(AsciiTokenizer tokenizer)
        {
            SaveAsciiBase(tokenizer);
            // Same pattern as Vector3Variable, with W as the fourth component.
            tokenizer.Put(new LORVIVIO.ManagedRage.Math.Vector4(this.Value.X, this.Value.Y, this.Value.Z, this.Value.W));
            tokenizer.PutDelimiter("\n}\n");
            return true;
        }

        public override bool LoadAscii(AsciiTokenizer tokenizer)
        {
            // The components are copied into Vector4f in x, y, z, w order.
            LORVIVIO.ManagedRage.Math.Vector4 v = tokenizer.GetVector4();
            this.Value = new Vector4f(v.x, v.y, v.z, v.w);
            tokenizer.MatchToken("}");
            return true;
        }
    } // Vector4Variable
} // LORVIVIO.Rage.Shader
