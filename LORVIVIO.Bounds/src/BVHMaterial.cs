using System;

namespace LORVIVIO.Bounds
{
    /// <summary>
    /// Representation of a material found in a BVH object
    /// </summary>
    public class BVHMaterial
    {
        #region Constructor
        /// <summary>
        /// Construct this material from a material definition string.  If the string is malformed
        /// we construst the default material instead.
        /// </summary>
        /// <param name="materialDefinition">The material definition inside a BVH node</param>
        public BVHMaterial(string materialDefinition)
        {
            // The fields are separated by '|'; the local is named colon but splits on the pipe.
            string[] colon = materialDefinition.Split('|');
            // Any count other than 5 or 6 quietly falls back to the default material with ID 1
            // instead of throwing.
            if (colon.Length < 5 || colon.Length > 6)
            {
                this.Name = "default";
                this.ProceduralModifier = "0";
                this.RoomID = 0;
                this.PedPopulation = 0;
                this.Flags = 0;
                this.PaletteIndex = 0;
                this.ID = 1;
            }
            else
            {
                this.Name = colon[0];
                this.ProceduralModifier = colon[1];
                // Numeric fields use int.Parse, so a well-counted but non-numeric field throws
                // rather than falling back to default.
                this.RoomID = int.Parse(colon[2]);
                this.PedPopulation = int.Parse(colon[3]);

                // Work around a slight difference between XML formats for the old way,
                // and streamed binary file format. The new binary format has a palette index before the material indices, whereas
                // we don't here. It loses a bit of fidelity, but I don't think we'll need it.
                if (colon.Length == 5)
                {
                    // Old XML.
                    string[] underscore = colon[4].Split('_');
                    // The five-field form has no palette index; the last field is "flags_id", e.g.
                    // "4_7" gives Flags 4 and ID 7.
                    this.Flags = Int32.Parse(underscore[0]);
                    this.PaletteIndex = 0;
                    // A last field without '_' leaves one element, and the index 1 access throws.
                    this.ID = Int32.Parse(underscore[1]);
                }
                else if (colon.Length == 6)
                {
                    // The six-field form carries flags alone and then "palette_id", e.g. "4|2_7"
                    // gives Flags 4, PaletteIndex 2, ID 7.
                    this.Flags = Int32.Parse(colon[4]);
                    string[] underscore = colon[5].Split('_');
                    this.PaletteIndex = Int32.Parse(underscore[0]);
                    this.ID = Int32.Parse(underscore[1]);
                }
            }
        }
        #endregion // Constructor

        #region Properties
        /// <summary>
        /// The name of the material
        /// </summary>
        public String Name { get; private set; }

        /// <summary>
        /// The material's procedural modifier - generally "0"
        /// </summary>
        public String ProceduralModifier { get; private set; }

        /// <summary>
        /// The room ID of this material
        /// </summary>
        public Int32 RoomID { get; private set; }

        /// <summary>
        /// The PedPopulationn ID of this material
        /// </summary>
        public Int32 PedPopulation { get; private set; }

        /// <summary>
        /// The flags associated with this material
        /// </summary>
        public Int32 Flags { get; private set; }

        /// <summary>
        /// Texture palette index.
        /// </summary>
        public Int32 PaletteIndex { get; set; }

        /// <summary>
        /// ID of the material in the imported list
        /// </summary>
        public Int32 ID { get; private set; }
        #endregion // Properties

        #region Overrides
        public override string ToString()
        {
            // A zero palette index writes the five-field form, so a six-field material with
            // palette 0 re-reads as five-field with the same values.
            if (0 == this.PaletteIndex)
            {
                return (String.Format("{0}|{1}|{2}|{3}|{4}_{5}",
                    this.Name, this.ProceduralModifier, this.RoomID, this.PedPopulation, this.Flags, this.ID));
            }
            else
            {
                return (String.Format("{0}|{1}|{2}|{3}|{4}|{5}_{6}",
                    this.Name, this.ProceduralModifier, this.RoomID, this.PedPopulation, this.Flags, this.PaletteIndex, this.ID));
            }
        }
        #endregion // Overrides
    }
}
