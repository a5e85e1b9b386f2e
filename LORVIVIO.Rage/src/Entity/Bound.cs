using LORVIVIO.ManagedRage.File;
using LORVIVIO.ManagedRage.Math;
using LORVIVIO.Base.Math;

namespace LORVIVIO.Rage.Entity
{
    /// <summary>
    /// Bound primitive class
    /// </summary>
    public class Bound
        : EntityBase
    {
        //////////////////////////////////////////////////////////////////////////
        // Properties
        //////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Bound Name (for attachment lookup, etc)
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Bound Rotation
        /// </summary>
        public Quaternionf Rotation { get; private set; }

        /// <summary>
        /// Bound Position
        /// </summary>
        public Vector3f Position { get; private set; }

        /// <summary>
        /// Returns whether or not there is a valid position
        /// </summary>
        public bool HasPosition { get; private set; }

        /// <summary>
        /// Returns whether or not there is a valid rotation
        /// </summary>
        public bool HasRotation { get; private set; }

        /// <summary>
        /// Level
        /// </summary>
        private int Level { get; set; }
        //////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Number of extra bounds supported 
        /// </summary>
        public readonly int MAX_NUM_EXTRA_BOUNDS = 64;

        /// <summary>
        /// Constructor
        /// </summary>
        public Bound(int level)
        {
            HasPosition = false;
            HasRotation = false;
            // The rotation starts as the identity quaternion (w = 1) and the position as the
            // origin, which is what gets used when the file gives neither.
            Rotation = new Quaternionf(0.0f, 0.0f, 0.0f, 1.0f);
            Position = new Vector3f(0.0f, 0.0f, 0.0f);

            Level = level;
        }

        /// <summary>
        /// Loads the attributes from a file.
        /// </summary>
        public void LoadBound(TypeFileCbData cbData)
        {
            AsciiTokenizer ascii = cbData.Tokenizer;
            LoadAscii(ascii);
        }

        /// <summary>
        /// Load from Ascii Tokenizer
        /// </summary>
        /// <remarks>
        /// Might be better suited in a more general base class for objects 
        /// that can be written out using both Ascii and ITypeFileSerialise.
        /// </remarks>
        public override bool LoadAscii(AsciiTokenizer tokenizer)
        {
            string name = string.Empty;
            tokenizer.GetToken(ref name, TypeFileParser.MAX_NAMELEN);
            Name = name;

            // The tokens after the name are optional and told apart only by order: the first
            // angle-bracket group is the position and the second the rotation. A file with only a
            // rotation would therefore load it as a position.
            if (tokenizer.CheckIToken("<", false))
            {
                HasPosition = true;

                tokenizer.CheckIToken("<");

                // These lines set the components of the Vector3f held by Position in place.
                // Whether that changes the stored value depends on Vector3f being a class.
                Position.X = tokenizer.GetFloat();
                Position.Y = tokenizer.GetFloat();
                Position.Z = tokenizer.GetFloat();

                tokenizer.CheckIToken(">");
            }

            if (tokenizer.CheckIToken("<", false))
            {
                HasRotation = true;

                tokenizer.CheckIToken("<");

                Rotation.X = tokenizer.GetFloat();
                Rotation.Y = tokenizer.GetFloat();
                Rotation.Z = tokenizer.GetFloat();
                Rotation.W = tokenizer.GetFloat();
                // The rotation is normalised on load, so saving it back may write slightly
                // different numbers than were read.
                Rotation.Normalise();

                tokenizer.CheckIToken(">");
            }

            if (tokenizer.CheckIToken("[", false))
            {
                tokenizer.CheckIToken("[");

                bool end = false;

                // Entries inside the square brackets are read and thrown away, and SaveAscii never
                // writes them back. The loop only ends when a closing bracket follows a token.
                do
                {
                    string token = string.Empty;
                    tokenizer.GetToken(ref token, TypeFileParser.MAX_NAMELEN);

                    if (tokenizer.CheckIToken(",", false))
                        tokenizer.CheckIToken(",");

                    if (tokenizer.CheckIToken("]", false))
                    {
                        tokenizer.CheckIToken("]");

                        end = true;
                    }
                } while (end == false);
            }

            return (true);
        }

        /// <summary>
        /// Save to Ascii Tokenizer
        /// </summary>
        public override bool SaveAscii(AsciiTokenizer tokenizer)
        {
            // The indentation is one tab deeper than the bound's Level.
            tokenizer.PutMultipleDelimeter("\t", Level + 1);
            tokenizer.Put("bound ");

            tokenizer.Put(Name);
            tokenizer.Put(" ");

            if (HasPosition)
            {
                tokenizer.Put("< ");

                Vector3 pos = new Vector3(Position.X, Position.Y, Position.Z);
                tokenizer.Put(pos);

                tokenizer.Put("> ");
            }

            if (HasRotation)
            {
                tokenizer.Put("< ");

                Vector4 rot = new Vector4(Rotation.X, Rotation.Y, Rotation.Z, Rotation.W);
                tokenizer.Put(rot);

                tokenizer.Put("> ");
            }

            // Each bound is written on its own single line, ending with a newline.
            tokenizer.PutDelimiter("\n");

            return (true);
        }
    } // End of Class Bound
} // End of Namespace LORVIVIO.Rage.Entity
