/*
 * Holds a capsule bound (length, radius, centroid and material names) and moves it to and from the
 * text bound format. Save writes the "version:" and "type:" header itself, but Parse starts after
 * that header, so a caller such as Composite.Parse must read those two tokens and pass the version
 * in. Parse reads fields in the order Save writes them, so the two methods must change together.
 */
using System;
using LORVIVIO.Base.Math;

namespace LORVIVIO.Bounds
{
    /// <summary>
    /// Representation of a capsule composite
    /// </summary>
    public class Capsule : PrimitiveBoundObject
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="length">Length</param>
        /// <param name="radius">Radius</param>
        /// <param name="centroid">Centroid</param>
        /// <param name="materials">Materials names</param>
        public Capsule(float length, float radius, Vector3f centroid, String[] materials)
            : base(centroid)
        {
            // Stored as given, with no range check, so a zero or negative length or radius passes
            // through unchanged.
            this.Length = length;
            this.Radius = radius;
            this.Materials = materials;
        }

        /// <summary>
        /// Saving method.
        /// </summary>
        /// <param name="streamWriter"></param>
        public override void Save(System.IO.StreamWriter streamWriter)
        {
            streamWriter.WriteLine("version: 1.10");
            streamWriter.WriteLine("type: capsule");

            streamWriter.WriteLine();
            streamWriter.WriteLine(
                "length: {0}", this.Length.ToString("R")); // NOTE: "R" is roundtrip format; see http://msdn.microsoft.com/en-us/library/dwhawy9k.aspx#RFormatString
            streamWriter.WriteLine();
            streamWriter.WriteLine(
                "radius: {0}", this.Radius.ToString("R"));
            // A zero centroid is left out; Parse treats a missing centroid line as (0, 0, 0), so
            // the value survives the round trip.
            if (this.Centroid.Magnitude() != 0)
                streamWriter.WriteLine("centroid: {0}", DataConversion.VectorToString(Centroid));
            streamWriter.WriteLine();
            streamWriter.WriteLine(
                "materials: {0}", this.Materials.Length);
            foreach (String material in this.Materials)
            {
                streamWriter.WriteLine(material);
            }
            streamWriter.WriteLine();
        }

        #region Properties
        /// <summary>
        /// Length
        /// </summary>
        public float Length
        {
            get;
            private set;
        }

        /// <summary>
        /// Radius
        /// </summary>
        public float Radius
        {
            get;
            private set;
        }

        /// <summary>
        /// Materials
        /// </summary>
        public String[] Materials
        {
            get;
            private set;
        }
        #endregion Properties

        /// <summary>
        /// Parse.
        /// </summary>
        /// <param name="version"></param>
        /// <param name="tokenCollection"></param>
        /// <returns></returns>
        internal static Capsule Parse(string version, TokenCollection tokenCollection)
        {
            if (version == null)
                throw new ArgumentNullException("version");

            if (tokenCollection == null)
                throw new ArgumentNullException("tokenCollection");

            // Only the exact string "1.10" is accepted, which is the version Save writes.
            if (version != "1.10")
            {
                throw new InvalidDataVersionException(
                    String.Format("Encountered unsupported version of '{0}' when parsing Capsule", version));
            }

            float length = tokenCollection.ReadFloatTokenValue("length:");
            float radius = tokenCollection.ReadFloatTokenValue("radius:");
            Vector3f centroid = null;

            // The centroid is optional, so the next token name is peeked rather than read; any
            // other name leaves the collection where it was for the materials count.
            if (tokenCollection.PeekTokenName() == "centroid:")
                centroid = tokenCollection.ReadVector3fTokenValue("centroid:");
            else
                centroid = new Vector3f(0.0f, 0.0f, 0.0f);

            uint materialCount = tokenCollection.ReadUIntTokenValue("materials:");

            // A count of zero gives an empty array; each name is taken as a bare token rather than
            // a name/value pair, matching the one-name-per-line layout Save writes.
            String[] materials = new String[materialCount];
            for (uint i = 0; i < materialCount; ++i)
            {
                materials[i] = tokenCollection.ReadTokenName();
            }

            return new Capsule(length, radius, centroid, materials);
        }
    } // Capsule
}
