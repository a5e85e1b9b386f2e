using System;
using System.IO;

namespace LORVIVIO.Bounds
{
    /// <summary>
    /// Represents a bounds data stored within a file
    /// </summary>
    public class BNDFile
    {
        #region  Collision Types

        /// <summary>
        /// Used to determine what sort of object this node represents
        /// </summary>
        [Flags]
        public enum CollisionType
        {
            /// <summary>
            /// Object that only collided with weapon projectiles
            /// </summary>
            Weapons = 1 << 0,

            /// <summary>
            /// Object that only represents ped collisions
            /// </summary>
            Mover = 1 << 1,

            /// <summary>
            /// Object that represents the collision for river hit tests? (Only on level objects)
            /// </summary>
            River = 1 << 2,

            /// <summary>
            /// Polygons that have highest priority for determining material type for particle effects for footprints of cars and peds
            /// </summary>
            DeepMaterialSurface = 1 << 3,

            /// <summary>
            /// Objects that only represent interactions with foliage
            /// </summary>
            Foliage = 1 << 4,

            /// <summary>
            /// Objects that only collided with horses
            /// </summary>
            Horse = 1 << 5,

            /// <summary>
            /// Objects that only collided with npc cover searching
            /// </summary>
            Cover = 1 << 6,

            /// <summary>
            /// Objects that only collide with vehicles
            /// </summary>
            Vehicle = 1 << 7,

            /// <summary>
            /// Objects that only collide with stair slope tests
            /// </summary>
            StairSlope = 1 << 8,

            /// <summary>
            /// Objects that only contain material data that should be used otherwise they dont actually have any collision
            /// </summary>
            MaterialOnly = 1 << 9,

            /// <summary>
            /// An unspecified collision type
            /// </summary>
            Default = Weapons | Mover | Horse | Cover | Vehicle,
        }

        #endregion Collision Types

        #region Constructor(s)

        /// <summary>
        /// Initialises a new instance of the <see cref="BNDFile"/> class to represent a bound defined from the supplied
        /// data. The filename of this bounds data is set to null.
        /// </summary>
        /// <param name="boundObject">
        /// The bounding data that this bounds data wraps.
        /// </param>
        public BNDFile(BoundObject boundObject)
        {
            // No file name is recorded, so a bound built in memory reports FileName as null until
            // it is wrapped again.
            this.FileName = null;
            this.BoundObject = boundObject;
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="BNDFile"/> class to represent a bound defined to from the supplied
        /// data and with the supplied filename.
        /// </summary>
        /// <param name="filename">
        /// The name of the file that this bound was sourced from.
        /// </param>
        /// <param name="boundObject">
        /// The bounding data that this bounds data wraps.
        /// </param>
        public BNDFile(string filename, BoundObject boundObject)
        {
            this.FileName = filename;
            this.BoundObject = boundObject;
        }

        #endregion Constructor(s)

        #region Properties

        /// <summary>
        /// Gets the name of the file that this bound was sourced from.
        /// </summary>
        public string FileName
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the bounding data that this bounds data wraps.
        /// </summary>
        public BoundObject BoundObject
        {
            get;
            private set;
        }

        #endregion Properties

        #region Load Methods

        /// <summary>
        /// Loads the definition of a bounding object from the supplied stream.
        /// </summary>
        /// <param name="stream">
        /// The stream to load the definition of the bounding object from.
        /// </param>
        /// <returns>
        /// BND file that represents the definition the given stream contains.
        /// </returns>
        public static BNDFile Load(Stream stream)
        {
            // The resulting BNDFile has a null FileName because no path is known for a bare
            // stream.
            return BNDFile.Load(null, stream);
        }

        /// <summary>
        /// Loads the bound definition from the supplied file.
        /// </summary>
        /// <param name="pathname">
        /// The path to the file containing the definition of the bounding object.
        /// </param>
        public static BNDFile Load(string pathname)
        {
            // The stream is handed on without a using block; the tokeniser's StreamReader disposes
            // it once reading ends.
            Stream stream = File.OpenRead(pathname);
            return BNDFile.Load(pathname, stream);
        }

        /// <summary>
        /// Loads the definition of a bounding object from the supplied stream and sets the files name to
        /// the supplied value.
        /// </summary>
        /// <param name="filename">
        /// The filename to set for the bound object.
        /// </param>
        /// <param name="stream">
        /// The stream to load the definition of the bounding object from.
        /// </param>
        /// <returns>
        /// BND file that represents the definition the given stream contains.
        /// </returns>
        public static BNDFile Load(string filename, Stream stream)
        {
            // The whole stream is tokenised up front, so every later read works on the in-memory
            // token list and the stream is already closed.
            TokenCollection tokens = ASCIITokeniser.Tokenize(stream);

            // Parse the version and type first
            string version = tokens.ReadStringTokenValue("version:");
            // Version and type must be the first two tokens in that order; each shape parser then
            // checks the version itself.
            string type    = tokens.ReadStringTokenValue("type:");

            BoundObject boundObject = null;
            // The type string is compared case-sensitively, so "Box" or "BVH" falls through to the
            // exception below.
            if (type == "box")
            {
                boundObject = Box.Parse(version, tokens);
            }
            else if (type == "bvh")
            {
                boundObject = BVH.Parse(version, tokens);
            }
            else if (type == "capsule")
            {
                boundObject = Capsule.Parse(version, tokens);
            }
            else if (type == "composite")
            {
                boundObject = Composite.Parse(version, tokens);
            }
            else if (type == "cylinder")
            {
                boundObject = Cylinder.Parse(version, tokens);
            }
            else if (type == "geometry")
            {
                boundObject = Geometry.Parse(version, tokens);
            }
            else if (type == "sphere")
            {
                boundObject = Sphere.Parse(version, tokens);
            }
            else
            {
                // Any type without a parser here is rejected rather than loaded as an empty bound.
                throw new InvalidDataFormatException(String.Format(
                    "Encountered unrecognised definition of type '{0}' while parsing BND file", type));
            }

            // The filename passed in is stored as given, even when it is null.
            return new BNDFile(filename, boundObject);
        }

        #endregion Load Methods
    }
}
