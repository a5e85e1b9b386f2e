/*
 * Reads or writes mesh data through one shared tokenizer, with the direction fixed at construction
 * by the base serialiser's Writing flag. Each Serialise overload holds both directions: writing
 * emits tokens from the value and reading fills the value from tokens, so the two branches must
 * stay token-for-token symmetric. Collections are stored as a count followed by a braced block,
 * and tagged overloads wrap the untagged ones in BeginValue/EndValue. Mesh components dispatch
 * back into their own Serialise methods, which call this serialiser again. Normals and primitive
 * types get binary-specific encodings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Base.Math;
using LORVIVIO.ManagedRage;
using LORVIVIO.ManagedRage.File;

namespace LORVIVIO.Rage.Mesh
{
    public sealed class MeshSerialiser : BaseSerialiser, ISerialiser
    {
        #region Member Data
        /// <summary>
        /// Maximum amount of data that can be stored in blind data floats.
        /// </summary>
        private readonly int MAX_FLOAT_BLIND_DATA = 4;
        #endregion // Member Data

        #region Constructor
        /// <summary>
        /// The tokenizer and direction go to the base serialiser, and every read and write here
        /// goes through its Tokenizer and Writing members.
        /// </summary>
        public MeshSerialiser(ref BaseTokenizer tokenizer, bool writing)
            : base(tokenizer, writing)
        {
        }
        #endregion // Constructor

        #region BaseTokenizer-Like Methods
        /// <summary>
        /// Message
        /// </summary>
        /// <param name="value"></param>
        /// <param name="tag"></param>
        /// <param name="perLine"></param>
        public void Serialise(ref IEnumerable<Vector3f> value, string tag,
            int perLine = 15)
        {
            // The tag brackets the whole list, so EndValue must run only after the untagged
            // overload has emitted or consumed every element.
            BeginValue(ref tag);
            Serialise(ref value, perLine);
            EndValue();
        }

        /// <summary>
        /// Message
        /// </summary>
        /// <param name="value"></param>
        /// <param name="perLine"></param>
        public void Serialise(ref IEnumerable<Vector3f> value, int perLine = 15)
        {
            // Both branches require value to be a List<Vector3f> at runtime, because elements are
            // replaced by index and the list is cleared and refilled in place.
            if (Writing)
            {
                Tokenizer.Put(value.Count());
                if (value.Count() > 0)
                {
                    Tokenizer.PutDelimiter("{ ");
                    // Long lists are broken into rows. With perLine 15 and 30 items, the block
                    // opens on a new indented line, a break follows items 14 and 29, and the
                    // closing brace gets its own unindented line; lists shorter than perLine stay
                    // on one line.
                    if (value.Count() >= perLine)
                    {
                        Tokenizer.Indent(1);
                        Tokenizer.EndLine();
                        Tokenizer.StartLine();
                    }

                    for (int i = 0; i < value.Count(); ++i)
                    {
                        // Each element goes through the base single-value overload and is stored
                        // back into the list, the same per-item call the read branch uses.
                        Vector3f item = (value as List<Vector3f>)[i];
                        Serialise(ref item);
                        (value as List<Vector3f>)[i] = item;

                        if (value.Count() >= perLine && (i % perLine == perLine - 1))
                        {
                            Tokenizer.EndLine();
                            Tokenizer.StartLine();
                        }
                    }

                    if (value.Count() >= perLine)
                    {
                        Tokenizer.Indent(-1);
                        Tokenizer.EndLine();
                        Tokenizer.StartLine();
                    }

                    Tokenizer.PutDelimiter("}");
                }
            }
            else
            {
                // Load
                int count = Tokenizer.GetInt(true);
                (value as List<Vector3f>).Clear();
                // The braces are read only when count is positive, matching the writer, which
                // emits just the count for an empty list.
                if (count > 0)
                {
                    Tokenizer.GetDelimiter("{");
                    while (count-- > 0)
                    {
                        Vector3f newValue = new Vector3f();
                        Serialise(ref newValue);
                        (value as List<Vector3f>).Add(newValue);
                    }

                    Tokenizer.GetDelimiter("}");
                }
            }
        }

        /// <summary>
        /// Message
        /// </summary>
        /// <param name="value"></param>
        /// <param name="tag"></param>
        /// <param name="perLine"></param>
        public void Serialise(ref IEnumerable<int> value, string tag,
            int perLine = 15)
        {
            BeginValue(ref tag);
            Serialise(ref value, perLine);
            EndValue();
        }

        /// <summary>
        /// Message
        /// </summary>
        /// <param name="value"></param>
        /// <param name="perLine"></param>
        public void Serialise(ref IEnumerable<int> value, int perLine = 15)
        {
            // Same layout, row breaking and List precondition as the Vector3f list overload, for
            // int elements.
            if (Writing)
            {
                Tokenizer.Put(value.Count());
                if (value.Count() > 0)
                {
                    Tokenizer.PutDelimiter("{ ");
                    if (value.Count() >= perLine)
                    {
                        Tokenizer.Indent(1);
                        Tokenizer.EndLine();
                        Tokenizer.StartLine();
                    }

                    for (int i = 0; i < value.Count(); ++i)
                    {
                        int item = (value as List<int>)[i];
                        Serialise(ref item);
                        (value as List<int>)[i] = item;

                        if (value.Count() >= perLine && (i % perLine == perLine - 1))
                        {
                            Tokenizer.EndLine();
                            Tokenizer.StartLine();
                        }
                    }

                    if (value.Count() >= perLine)
                    {
                        Tokenizer.Indent(-1);
                        Tokenizer.EndLine();
                        Tokenizer.StartLine();
                    }

                    Tokenizer.PutDelimiter("}");
                }
            }
            else
            {
                // Load
                int count = Tokenizer.GetInt(true);
                (value as List<int>).Clear();
                if (count > 0)
                {
                    Tokenizer.GetDelimiter("{");
                    while (count-- > 0)
                    {
                        int newValue = 0;
                        Serialise(ref newValue);
                        (value as List<int>).Add(newValue);
                    }

                    Tokenizer.GetDelimiter("}");
                }
            }
        }

        /// <summary>
        /// Message
        /// </summary>
        /// <param name="value"></param>
        /// <param name="tag"></param>
        /// <param name="preLine"></param>
        public void Serialise<T>(ref IEnumerable<T> value, string tag,
            int preLine = 15) where T : IMeshComponent, new()
        {
            // Forwards to the untagged component overload, which puts one component per line and
            // takes no per-line count.
            BeginValue(ref tag);
            Serialise<T>(ref value);
            EndValue();
        }

        /// <summary>
        /// Message
        /// </summary>
        /// <param name="value"></param>
        public void Serialise<T>(ref IEnumerable<T> value) where T : IMeshComponent, new()
        {
            if (Writing)
            {
                Tokenizer.Put(value.Count());
                if (value.Count() > 0)
                {
                    // The opening brace ends the current line, each component sits on its own line
                    // one indent deeper, and the closing brace starts a new line at the outer
                    // indent.
                    Tokenizer.PutDelimiter("{ ");
                    Tokenizer.EndLine();
                    Tokenizer.Indent(1);

                    for (int i = 0; i < value.Count(); ++i)
                    {
                        Tokenizer.StartLine();
                        IMeshComponent item = (value as List<T>)[i];
                        Serialise(ref item);
                        Tokenizer.EndLine();
                    }

                    Tokenizer.Indent(-1);
                    Tokenizer.StartLine();
                    Tokenizer.PutDelimiter("}");
                    Tokenizer.EndLine();
                }
            }
            else
            {
                // Load
                int count = Tokenizer.GetInt(true);

                if (count > 0)
                {
                    Tokenizer.GetDelimiter("{");
                    while (count-- > 0)
                    {
                        // For a reference-type T, default(T) is null, so new T() creates the
                        // instance, and the component reference below is that same object. Read
                        // components are appended to the list's existing contents.
                        T newValue = (default(T) != null) ? default(T) : new T();
                        IMeshComponent component = newValue as IMeshComponent;
                        Serialise(ref component);
                        (value as List<T>).Add(newValue);
                    }

                    Tokenizer.GetDelimiter("}");
                }
            }
        }

        /// <summary>
        /// Message
        /// </summary>
        /// <param name="value"></param>
        public void Serialise(ref IMeshComponent value)
        {
            // Dispatch is by runtime type to the component's own Serialise, which reads or writes
            // its fields through this serialiser; a component of any other type is left unchanged
            // and produces no tokens.
            if (value is Material)
            {
                Material comp_material = value as Material;
                comp_material.Serialise(this);
                value = comp_material;
            }
            else if (value is Primitive)
            {
                Primitive comp_primitive = value as Primitive;
                comp_primitive.Serialise(this);
                value = comp_primitive;
            }
            else if (value is Vertex)
            {
                Vertex comp_vertex = value as Vertex;
                comp_vertex.Serialise(this);
                value = comp_vertex;
            }
            else if (value is Channel)
            {
                Channel comp_channel = value as Channel;
                comp_channel.Serialise(this);
                value = comp_channel;
            }
        }

        /// <summary>
        /// Packs a value into a 10-bit two's complement field with 8 fractional bits. The input is
        /// clamped to [-1, 1], scaled by 256 and rounded, giving -256 to 256. For example 0.5
        /// becomes 128, and -1.0 becomes -256, which masks to 0x300.
        /// </summary>
        private int PackElement(float f)
        {
            if (f < -1.0f) f = -1.0f;
            else if (f > 1.0f) f = 1.0f;
            return (Convert.ToInt32(f * 256.0f)) & 0x3ff;
        }
        
        private float UnpackElement(int i)
        {
            // Shifting left 22 and then arithmetic right 22 discards everything above bit 9 and
            // copies bit 9 upward, so 0x300 becomes -256 and unpacks to -1.0.
            i = i << 22 >> 22; // extend sign
            return (float)i / 256.0f;
        }

        /// <summary>
        /// Handle serialization of normals differently than the BaseTokenizer in binary.
        /// </summary>
        /// <param name="value"></param>
        public void SerialiseNrm(ref Vector3f value)
        {
            // The packed form is used only for binary streams at mesh version 11 or lower; text
            // files and later versions store three floats through the plain Vector3f overload.
            if (Tokenizer.IsBinary() && Mesh.Version <= 11)
            {
                if (Writing)
                {
                    // X fills bits 20 to 29, Y bits 10 to 19 and Z bits 0 to 9 of one int, with a
                    // precision of 1/256 per component.
                    int i = PackElement(value.X) << 20 | 
                            PackElement(value.Y) << 10 | 
                            PackElement(value.Z);
                    Serialise(ref i);
                }
                else
                {
                    int i = 0;
                    Serialise(ref i);
                    // X needs no mask because UnpackElement discards every bit above bit 9.
                    value.X = UnpackElement(i >> 20);
                    value.Y = UnpackElement((i >> 10) & 0x3ff);
                    value.Z = UnpackElement(i & 0x3ff);
                }
            }
            else
            {
                // Normal serialisation
                Serialise(ref value);
            }
        }
        #endregion // Methods

        #region Type Methods

        /// <summary>
        /// Message
        /// </summary>
        /// <param name="value"></param>
        /// <param name="tag"></param>
        public void Serialise(ref PrimType value, string tag)
        {
            BeginValue(ref tag);
            Serialise(ref value);
            EndValue();
        }

        /// <summary>
        /// Message
        /// </summary>
        /// <param name="type"></param>
        public void Serialise(ref PrimType type)
        {
            // The names are indexed by the PrimType numeric value, so their order must match the
            // enum; binary streams store that value as a single byte instead.
            string[] primTypeNames = { "POINTS", "LINES", "TRIANGLES",
                                       "TRISTRIP", "TRISTRIP2", "QUADS", "POLYGON" };

            if (Writing)
            {
                if (Tokenizer.IsBinary())
                {
                    Tokenizer.PutByte((int)type);
                }
                else
                {
                    Tokenizer.PutDelimiter(primTypeNames[(int)type]);
                }
            }
            else
            {
                if (Tokenizer.IsBinary())
                {
                    type = (PrimType)Tokenizer.GetByte(true);
                }
                else
                {
                    string typeStr = string.Empty;
                    Tokenizer.GetToken(ref typeStr, TypeFileParser.MAX_NAMELEN);
                    for (int i = 0; i < primTypeNames.Count(); ++i)
                    {
                        if (typeStr.Equals(primTypeNames[i]))
                        {
                            type = (PrimType)i;
                            return;
                        }
                    }
                    // An unrecognised name is read as mshPOINTS rather than failing, so loading
                    // continues.
                    type = PrimType.mshPOINTS;
                }
            }
        }

        #endregion // Type Methods
    } // MeshSerialiser -- END OF CLASS
} // namespace LORVIVIO.Rage.Mesh
