/*
 * Represents an axis-aligned box bound as a size around a centroid, with a list of material names.
 * Parse reads the "size:" token, an optional "centroid:" token, and the material count and names,
 * and Save writes the version and type lines followed by those same tokens.
 */
using System;
using System.IO;
using LORVIVIO.Base.Math;

namespace LORVIVIO.Bounds
{
    /// <summary>
    /// Box bound object
    /// </summary>
    public class Box : PrimitiveBoundObject
    {
        #region Properties

        public Vector3f Size
        {
            get;
            private set;
        }

        public String[] Materials
        {
            get;
            private set;
        }

        #endregion Properties

        #region Write Methods

        /// <summary>
        /// Saves this box to disk
        /// </summary>
        public override void Save(StreamWriter streamWriter)
        {
            streamWriter.WriteLine("version: 1.10");
            streamWriter.WriteLine("type: box");
            streamWriter.WriteLine();

            streamWriter.WriteLine("size: {0}", DataConversion.VectorToString(this.Size));
            // A zero centroid is left out, and Parse then restores it as (0, 0, 0), so the value
            // is the same after saving and parsing.
            if (this.Centroid.Magnitude() != 0)
            {
                streamWriter.WriteLine("centroid: {0}", DataConversion.VectorToString(this.Centroid));
            }
            streamWriter.WriteLine();

            streamWriter.WriteLine("materials: {0}", this.Materials.Length);
            foreach (String material in this.Materials)
            {
                // Each name is written as a bare line, to be read back as a token name.
                streamWriter.WriteLine(material);
            }
            streamWriter.WriteLine();
        }

        #endregion Write Methods

        #region Parse Methods

        internal static Box Parse(String version, TokenCollection tokenCollection)
        {
            if (version == null)
            {
                throw new ArgumentNullException("version");
            }

            if (tokenCollection == null)
            {
                throw new ArgumentNullException("tokenCollection");
            }

            // Only version "1.10" is accepted, which is the same string that Save writes.
            if (version != "1.10")
            {
                throw new InvalidDataVersionException(String.Format(
                    "Encountered unsupported version of '{0}' when parsing Box", version));
            }

            Vector3f size = tokenCollection.ReadVector3fTokenValue("size:");

            Vector3f centroid = null;
            // "centroid:" is optional. If the next token has any other name, the box is centred at
            // the origin.
            if (tokenCollection.PeekTokenName() == "centroid:")
            {
                centroid = tokenCollection.ReadVector3fTokenValue("centroid:");
            }
            else
            {
                centroid = new Vector3f(0.0f, 0.0f, 0.0f);
            }

            uint numMaterials = tokenCollection.ReadUIntTokenValue("materials:");
            string[] materials = new string[numMaterials];
            // One token is read for each material, and its name part becomes the material name.
            for (uint material = 0; material < numMaterials; ++material)
            {
                materials[material] = tokenCollection.ReadTokenName();
            }

            return new Box(size, centroid, materials);
        }

        #endregion Parse Methods

        #region Constructors

        /// <summary>
        /// Creates a new instance of a bounding box for the specified size, with the specified
        /// centroid.
        /// </summary>
        /// <param name="size"> -- the size of the bounding box.</param>
        /// <param name="centroid"> -- the initial centre of the bounding box.</param>
        /// <param name="materials"> -- the material names of the bounding box.</param>
        public Box(Vector3f size, Vector3f centroid, String[] materials) : base(centroid)
        {
            // The centroid is stored by the base class, and these values are kept by reference.
            this.Size = size;
            this.Materials = materials;
        }

        #endregion Constructors
    }

} // namespace LORVIVIO.Bounds
