/*
 * Holds a cylinder bound (margin, length, radius, centroid and material names) and moves it to and
 * from the text bound format. Save writes the "version:" and "type:" header followed by the
 * fields, while Parse begins after the header and expects the caller to have read it and passed
 * the version. Fields are written and read in the same fixed order, margin first, so a change to
 * one method needs the same change in the other.
 */
using System;
using LORVIVIO.Base.Math;

namespace LORVIVIO.Bounds
{
    public class Cylinder : PrimitiveBoundObject
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="margin">Margin</param>
        /// <param name="length">Length</param>
        /// <param name="radius">Radius</param>
        /// <param name="centroid">Centroid</param>
        /// <param name="materials">Materials names</param>
        public Cylinder(float margin, float length, float radius, Vector3f centroid, String[] materials)
            : base(centroid)
        {
            // The values are kept as given, with no check on sign or range.
            this.Margin = margin;
            this.Length = length;
            this.Radius = radius;
            this.Materials = materials;
        }


        public override void Save(System.IO.StreamWriter streamWriter)
        {
            streamWriter.WriteLine("version: 1.10");
            streamWriter.WriteLine("type: cylinder");

            streamWriter.WriteLine();
            streamWriter.WriteLine(
                "margin: {0}", this.Margin.ToString("R")); // NOTE: "R" is roundtrip format; see http://msdn.microsoft.com/en-us/library/dwhawy9k.aspx#RFormatString
            streamWriter.WriteLine();
            streamWriter.WriteLine(
                "length: {0}", this.Length.ToString("R"));
            streamWriter.WriteLine();
            streamWriter.WriteLine(
                "radius: {0}", this.Radius.ToString("R"));
            // A centroid of magnitude zero is not written; Parse fills in (0, 0, 0) when the line
            // is absent, so the saved value reads back the same.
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
        /// Margin
        /// </summary>
        public float Margin
        {
            get;
            private set;
        }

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
        internal static Cylinder Parse(string version, TokenCollection tokenCollection)
        {
            if (version == null)
                throw new ArgumentNullException("version");

            if (tokenCollection == null)
                throw new ArgumentNullException("tokenCollection");

            // Any version other than exactly "1.10", the one Save writes, is rejected.
            if (version != "1.10")
            {
                throw new InvalidDataVersionException(
                    String.Format("Encountered unsupported version of '{0}' when parsing Cylinder", version));
            }

            // These reads follow the order Save writes: margin, then length, then radius.
            float margin = tokenCollection.ReadFloatTokenValue("margin:");
            float length = tokenCollection.ReadFloatTokenValue("length:");
            float radius = tokenCollection.ReadFloatTokenValue("radius:");
            Vector3f centroid = null;

            // The centroid line is optional, so its name is peeked without consuming it; if the
            // next token is anything else, it is left for the materials read.
            if (tokenCollection.PeekTokenName() == "centroid:")
                centroid = tokenCollection.ReadVector3fTokenValue("centroid:");
            else
                centroid = new Vector3f(0.0f, 0.0f, 0.0f);

            uint materialCount = tokenCollection.ReadUIntTokenValue("materials:");

            // One bare token is read per material name, as Save writes one name per line; a count
            // of zero leaves the array empty.
            String[] materials = new String[materialCount];
            for (uint i = 0; i < materialCount; ++i)
            {
                materials[i] = tokenCollection.ReadTokenName();
            }

            return new Cylinder(margin, length, radius, centroid, materials);
        }
    } // Cylinder
}
