using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Serialization;
using LORVIVIO.Pipeline.Services.InstancePlacement;

namespace LORVIVIO.Pipeline.Services.Metadata
{

    /// <summary>
    /// One kind of instance a placement texture places: the pixel colour that selects it, the
    /// archetypes it places and how they are spread, scaled, tinted and streamed.
    /// </summary>
    public class InstanceDefinition
    {
        #region Properties
        /// <summary>Archetype placed (the LOD archetype for props).</summary>
        [XmlAttribute]
        public String Name { get; set; }

        /// <summary>High detail archetype of a prop.</summary>
        [XmlAttribute]
        public String HighDetailName { get; set; }

        /// <summary>LOD distance of the batches (0: the archetype's own).</summary>
        [XmlAttribute]
        public float LODDistance { get; set; }

        /// <summary>LOD distance of the high detail entities (0: the archetype's own).</summary>
        [XmlAttribute]
        public float HighDetailLODDistance { get; set; }

        [XmlAttribute]
        public float LODFadeStartDistance { get; set; }

        [XmlAttribute]
        public float LODInstFadeRange { get; set; }

        /// <summary>How far instances lean to the ground (0: upright, 1: on the ground's normal).</summary>
        [XmlAttribute]
        public float OrientToTerrain { get; set; }

        /// <summary>Scale at a data value of 0.</summary>
        [XmlAttribute]
        public float MinScale { get; set; }

        /// <summary>Scale at a data value of 255.</summary>
        [XmlAttribute]
        public float MaxScale { get; set; }

        [XmlAttribute]
        public float RandomScale { get; set; }

        [XmlAttribute]
        public float Brightness { get; set; }

        /// <summary>Steepest ground, in degrees from level, an instance stands on.</summary>
        [XmlAttribute]
        public float MaxSlope { get; set; }

        /// <summary>How far instances are sunk into the ground.</summary>
        [XmlAttribute]
        public float HeightCompensation { get; set; }

        /// <summary>Grass instances at a full (255) data density value, sprayed on a ring.</summary>
        [XmlAttribute]
        public float Density { get; set; }

        /// <summary>Radius of the ring grass instances are sprayed on.</summary>
        [XmlAttribute]
        public float Radius { get; set; }

        /// <summary>Largest random change of the tint's intensity (0.2: up to 20% either way).</summary>
        [XmlAttribute]
        public float TintIntensityVariation { get; set; }

        /// <summary>Read the data of the placement texture that selected the instance, not the global one.</summary>
        [XmlAttribute]
        public bool UseLocalDataTexture { get; set; }

        /// <summary>Read the tint of the placement texture that selected the instance, not the global one.</summary>
        [XmlAttribute]
        public bool UseLocalTint { get; set; }

        /// <summary>Exclusion group whose collision materials the instance is kept off (empty: none).</summary>
        [XmlAttribute]
        public String ExclusionType { get; set; }

        /// <summary>Colour of the placement texture pixels that place this definition.</summary>
        [XmlElement("Color")]
        public XmlColor XmlColor { get; set; }

        [XmlIgnore]
        public Color Color
        {
            get { return (this.XmlColor == null ? Color.Black : this.XmlColor.ToColor()); }
            set { this.XmlColor = value; }
        }
        #endregion // Properties

        #region Constructor(s)
        public InstanceDefinition()
            : this(String.Empty, String.Empty)
        {
        }

        public InstanceDefinition(String name, String highDetailName)
        {
            this.Name = name;
            this.HighDetailName = highDetailName;
            this.MinScale = 1.0f;
            this.MaxScale = 1.0f;
            this.Brightness = 1.0f;
            this.MaxSlope = 90.0f;
            this.ExclusionType = String.Empty;
            this.XmlColor = new XmlColor(Color.Black);
        }
        #endregion // Constructor(s)

        #region Controller Methods
        /// <summary>
        /// Grass instances to spray for a data density value (0..255).
        /// </summary>
        public float CalculateDensity(byte value)
        {
            return (this.Density * value / 255.0f);
        }

        /// <summary>
        /// The tint with its intensity changed by a random amount of up to TintIntensityVariation
        /// either way; channels stay within 0..255.
        /// </summary>
        public Color CalculateTintIntensityVariation(Random random, Color tint)
        {
            if (this.TintIntensityVariation <= 0.0f)
                return (tint);

            float factor = 1.0f + (float)(random.NextDouble() * 2.0 - 1.0) * this.TintIntensityVariation;
            return (Color.FromArgb(tint.A, Scale(tint.R, factor), Scale(tint.G, factor), Scale(tint.B, factor)));
        }
        #endregion // Controller Methods

        #region Private Methods
        private static int Scale(byte channel, float factor)
        {
            return ((int)System.Math.Max(0.0f, System.Math.Min(255.0f, (float)System.Math.Round(channel * factor))));
        }
        #endregion // Private Methods
    }

    /// <summary>
    /// Instance placement category (one per placement type): its random seed, the scenes that
    /// hold its archetypes, the shaders that mark scene props as its instances, and its
    /// definitions.
    /// </summary>
    public class InstanceCategory
    {
        #region Properties
        /// <summary>Placement type name (Grass, Generic...).</summary>
        [XmlAttribute]
        public String Name { get; set; }

        [XmlAttribute]
        public int RandomSeed { get; set; }

        /// <summary>Longest side of the map data an instanced prop container covers (0: one container).</summary>
        [XmlAttribute]
        public int MaximumBoundLength { get; set; }

        /// <summary>Distance the streaming bounds reach past the entities' LOD distance.</summary>
        [XmlAttribute]
        public float StreamingBoundSizeBuffer { get; set; }

        /// <summary>Scene files that hold the archetypes.</summary>
        [XmlElement("Dependency")]
        public List<String> Dependencies { get; set; }

        /// <summary>Shader presets of scene props that are turned into instances.</summary>
        [XmlElement("Shader")]
        public List<String> Shaders { get; set; }

        [XmlElement("Definition")]
        public List<InstanceDefinition> Definitions { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public InstanceCategory()
        {
            this.Name = String.Empty;
            this.Dependencies = new List<String>();
            this.Shaders = new List<String>();
            this.Definitions = new List<InstanceDefinition>();
        }
        #endregion // Constructor(s)
    }

    /// <summary>
    /// Collision materials an exclusion group keeps instances off.
    /// </summary>
    public class InstanceExclusion
    {
        [XmlAttribute]
        public String Type { get; set; }

        [XmlElement("Material")]
        public List<String> Materials { get; set; }

        public InstanceExclusion()
        {
            this.Type = String.Empty;
            this.Materials = new List<String>();
        }
    }

} // LORVIVIO.Pipeline.Services.Metadata namespace
