using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Base.Math;
using LORVIVIO.Configuration;
using LORVIVIO.Pipeline.Services.InstancePlacement;

namespace LORVIVIO.Pipeline.Services.Metadata
{

    /// <summary>
    /// The placement part of the texture metadata: the world area the placement textures cover,
    /// the placement switches, the categories with their definitions, and the placement textures
    /// of the container being processed.
    /// </summary>
    /// <example>
    /// <code>
    /// &lt;InstancePlacement&gt;
    ///   &lt;Bounds PixelResolution="1"&gt;&lt;MinBounds X="0" Y="0"/&gt;&lt;MaxBounds X="512" Y="512"/&gt;&lt;/Bounds&gt;
    ///   &lt;Resolution&gt;1&lt;/Resolution&gt;
    ///   &lt;EnableTexturePlacement&gt;true&lt;/EnableTexturePlacement&gt;
    ///   &lt;Exclusion Type="Road"&gt;&lt;Material&gt;tarmac&lt;/Material&gt;&lt;/Exclusion&gt;
    ///   &lt;Category Name="Grass" RandomSeed="7"&gt;
    ///     &lt;Dependency&gt;$(export)/grass_props.xml&lt;/Dependency&gt;
    ///     &lt;Definition Name="grass_a" Density="4" Radius="0.5"&gt;&lt;Color Value="#00FF00"/&gt;&lt;/Definition&gt;
    ///   &lt;/Category&gt;
    /// &lt;/InstancePlacement&gt;
    /// </code>
    /// </example>
    public partial class TextureMetadata
    {
        #region Properties
        /// <summary>World area of the global placement textures and the world size of a pixel.</summary>
        public TextureBounds Bounds { get; private set; }

        /// <summary>World distance between placement samples.</summary>
        public float Resolution { get; private set; }

        /// <summary>Half a pixel: samples are moved by up to this much either way.</summary>
        public float MaxPositionOffset { get; private set; }

        /// <summary>Map data info file written with --generateMapDataInfo.</summary>
        public String MapDataInfoFilename { get; private set; }

        public bool EnableTexturePlacement { get; private set; }
        public bool EnableEntityPlacement { get; private set; }
        public bool EnableHighDefEntityGeneration { get; private set; }
        public bool EnableFarthestEntityShuffling { get; private set; }
        public bool EnableAccurateBoundsRounding { get; private set; }

        public List<InstanceCategory> Categories { get; private set; }

        /// <summary>Category of the placement type being processed (SetSelectedCategory).</summary>
        public InstanceCategory SelectedCategory { get; private set; }

        private List<InstanceExclusion> Exclusions { get; set; }

        /// <summary>Placement textures of the container being processed (LoadTextures).</summary>
        private InstanceTexture Texture { get; set; }

        private IUniversalLog Log { get; set; }
        #endregion // Properties

        #region Controller Methods
        /// <summary>
        /// Select the category of a placement type; false if the metadata has none.
        /// </summary>
        public bool SetSelectedCategory(InstancePlacementType placementType)
        {
            InstanceCategory category = this.Categories.FirstOrDefault(c =>
                String.Equals(c.Name, placementType.ToString(), StringComparison.OrdinalIgnoreCase));
            if (category == null)
                return (false);
            this.SelectedCategory = category;
            return (true);
        }

        /// <summary>
        /// Definitions of the selected category.
        /// </summary>
        public InstanceDefinition[] GetDefinitions()
        {
            return (this.SelectedCategory.Definitions.ToArray());
        }

        /// <summary>
        /// Definition of the selected category placing an archetype (null: none).
        /// </summary>
        public InstanceDefinition GetDefinition(String name)
        {
            return (this.SelectedCategory.Definitions.FirstOrDefault(d =>
                String.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// Definition of the selected category placing an archetype with a high detail archetype
        /// (null: none).
        /// </summary>
        public InstanceDefinition GetDefinition(String name, String highDetailName)
        {
            return (this.SelectedCategory.Definitions.FirstOrDefault(d =>
                String.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase) &&
                String.Equals(d.HighDetailName, highDetailName, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// Definitions of the selected category a placement texture colour places; the alpha is
        /// ignored.
        /// </summary>
        public InstanceDefinition[] GetObjectsFromPixel(Color pixel)
        {
            return (this.SelectedCategory.Definitions.Where(d => d.Color.R == pixel.R &&
                d.Color.G == pixel.G && d.Color.B == pixel.B).ToArray());
        }

        /// <summary>
        /// True when an exclusion group keeps instances off a collision material.
        /// </summary>
        public bool CheckForExclusion(String exclusionType, String materialName)
        {
            if (String.IsNullOrEmpty(exclusionType) || materialName == null)
                return (false);
            return (this.Exclusions.Any(e => String.Equals(e.Type, exclusionType, StringComparison.OrdinalIgnoreCase) &&
                e.Materials.Any(m => String.Equals(m, materialName, StringComparison.OrdinalIgnoreCase))));
        }

        /// <summary>
        /// Load the placement textures of a task, which cover the container's extents: the
        /// global data and tint textures, and the others with their _data and _tint companions.
        /// </summary>
        public bool LoadTextures(IEnumerable<InstancePlacementSerialiserInputTexture> textures, BoundingBox3f containerExtents)
        {
            String globalData = textures.Where(t => t.TextureType == InstancePlacementTextureType.GLOBAL_DATA)
                .Select(t => t.TextureFilename).FirstOrDefault();
            String globalTint = textures.Where(t => t.TextureType == InstancePlacementTextureType.GLOBAL_TINT)
                .Select(t => t.TextureFilename).FirstOrDefault();
            String[] placementTextures = textures.Where(t => t.TextureType != InstancePlacementTextureType.GLOBAL_DATA &&
                t.TextureType != InstancePlacementTextureType.GLOBAL_TINT).Select(t => t.TextureFilename).ToArray();

            InstanceTexture texture = new InstanceTexture(this.Bounds, containerExtents);
            if (!texture.LoadTextures(this.Log, placementTextures, globalTint, globalData))
                return (false);
            this.Texture = texture;
            return (true);
        }

        /// <summary>
        /// Colours of every placement texture at a world position (null: outside the textures).
        /// </summary>
        public ColorReference[] GetColorFromImage(float x, float y)
        {
            int column, row;
            ToPixel(x, y, out column, out row);
            return (this.Texture.GetVegetationPixel(column, row));
        }

        /// <summary>
        /// Data colour at a world position: of the placement texture index given, or the global
        /// one for -1 (Blue where there is none).
        /// </summary>
        public Color GetPixelData(float x, float y, int textureIndex)
        {
            int column, row;
            ToPixel(x, y, out column, out row);
            return (this.Texture.GetPixelData(column, row, textureIndex));
        }

        /// <summary>
        /// Tint colour at a world position: of the placement texture index given, or the global
        /// one for -1 (White where there is none).
        /// </summary>
        public Color GetPixelTint(float x, float y, int textureIndex)
        {
            int column, row;
            ToPixel(x, y, out column, out row);
            return (this.Texture.GetPixelTint(column, row, textureIndex));
        }

        /// <summary>
        /// An instance of a definition on the ground. The data colour gives the scale (red: 0 is
        /// MinScale, 255 MaxScale) and the ambient occlusion (blue); a prop keeps its scale, a
        /// grass instance the red value, which its batch's scale range turns into a scale.
        /// </summary>
        public InstanceObject CreateInstance(InstanceDefinition definition, Vector3f position, Plane plane,
            Vector4i color, Color data, Color tint, bool isProp)
        {
            float scale = isProp ? definition.MinScale + (definition.MaxScale - definition.MinScale) * (data.R / 255.0f) : data.R;

            return (new InstanceObject(definition, new Vector3f(position), Orient(plane, definition.OrientToTerrain), scale,
                plane, new Vector3f(color.X, color.Y, color.Z), new Vector3f(tint.R, tint.G, tint.B), data.B));
        }
        #endregion // Controller Methods

        #region Private Methods
        /// <summary>
        /// Read the placement data of the metadata file.
        /// </summary>
        private void LoadPlacementData(XElement root, IBranch branch, ILog log)
        {
            this.Log = (log as IUniversalLog) ?? LogFactory.ApplicationLog;

            XElement bounds = root.Element("Bounds");
            this.Bounds = new TextureBounds();
            if (bounds != null)
            {
                this.Bounds.PixelResolution = ReadFloat(bounds.Attribute("PixelResolution"), 1.0f);
                this.Bounds.TextureSize = ReadFloat(bounds.Attribute("TextureSize"), 0.0f);
                this.Bounds.MinBounds = new Vector2f(ReadFloat(bounds.Element("MinBounds")?.Attribute("X"), 0.0f),
                    ReadFloat(bounds.Element("MinBounds")?.Attribute("Y"), 0.0f));
                this.Bounds.MaxBounds = new Vector2f(ReadFloat(bounds.Element("MaxBounds")?.Attribute("X"), 0.0f),
                    ReadFloat(bounds.Element("MaxBounds")?.Attribute("Y"), 0.0f));
            }
            this.MaxPositionOffset = this.Bounds.PixelResolution / 2.0f;
            this.Resolution = ReadFloat(root.Element("Resolution"), this.Bounds.PixelResolution);
            this.MapDataInfoFilename = branch.Environment.Subst((String)root.Element("MapDataInfoFilename") ?? String.Empty);

            this.EnableTexturePlacement = ReadBool(root.Element("EnableTexturePlacement"), true);
            this.EnableEntityPlacement = ReadBool(root.Element("EnableEntityPlacement"), false);
            this.EnableHighDefEntityGeneration = ReadBool(root.Element("EnableHighDefEntityGeneration"), false);
            this.EnableFarthestEntityShuffling = ReadBool(root.Element("EnableFarthestEntityShuffling"), false);
            this.EnableAccurateBoundsRounding = ReadBool(root.Element("EnableAccurateBoundsRounding"), false);

            XmlSerializer categorySerialiser = new XmlSerializer(typeof(InstanceCategory), new XmlRootAttribute("Category"));
            this.Categories = root.Elements("Category").Select(e =>
                (InstanceCategory)categorySerialiser.Deserialize(e.CreateReader())).ToList();
            XmlSerializer exclusionSerialiser = new XmlSerializer(typeof(InstanceExclusion), new XmlRootAttribute("Exclusion"));
            this.Exclusions = root.Elements("Exclusion").Select(e =>
                (InstanceExclusion)exclusionSerialiser.Deserialize(e.CreateReader())).ToList();
        }

        /// <summary>
        /// Pixel of the container's placement textures at a world position: columns run east from
        /// the container's minimum, rows south from its maximum.
        /// </summary>
        private void ToPixel(float x, float y, out int column, out int row)
        {
            float resolution = this.Bounds.PixelResolution;
            column = (int)System.Math.Floor((x - this.Texture.ContainerBounds.Min.X) / resolution);
            row = this.Texture.Height - 1 - (int)System.Math.Floor((y - this.Texture.ContainerBounds.Min.Y) / resolution);
        }

        /// <summary>
        /// Rotation leaning the up axis towards the ground's normal by a fraction (0: upright).
        /// </summary>
        private static Quaternionf Orient(Plane plane, float orientToTerrain)
        {
            Vector3f normal = plane.GetNormal();
            if (orientToTerrain <= 0.0f || normal.Magnitude() == 0.0f)
                return (new Quaternionf());
            if (normal.Z < 0.0f)
                normal = -normal;
            normal.Normalise();

            Matrix34f orient = new Matrix34f();
            orient.C = normal;
            orient.B = Vector3f.Cross(normal, new Vector3f(1.0f, 0.0f, 0.0f));
            orient.B.Normalise();
            orient.A = Vector3f.Cross(orient.B, orient.C);

            Quaternionf rotation = new Quaternionf();
            Quaternionf ground = Quaternionf.FromMatrix34(orient);
            rotation.PrepareSlerp(ground);
            rotation.Slerp(System.Math.Min(1.0f, orientToTerrain), rotation, ground);
            rotation.Normalise();
            return (rotation);
        }

        private static float ReadFloat(XObject value, float defaultValue)
        {
            String text = (value as XAttribute)?.Value ?? (value as XElement)?.Value;
            return (String.IsNullOrWhiteSpace(text) ? defaultValue : Single.Parse(text, CultureInfo.InvariantCulture));
        }

        private static bool ReadBool(XElement value, bool defaultValue)
        {
            return (value == null ? defaultValue : Boolean.Parse(value.Value.Trim()));
        }
        #endregion // Private Methods
    }

    /// <summary>
    /// An instance placed from a placement texture, before it goes into a batch.
    /// </summary>
    public class InstanceObject
    {
        #region Properties
        public InstanceDefinition Definition { get; private set; }
        public Vector3f Position { get; private set; }
        public Quaternionf Rotation { get; private set; }
        public float Scale { get; private set; }
        /// <summary>Ground plane under the instance.</summary>
        public Plane Plane { get; private set; }
        /// <summary>Collision material colour under the instance (0..255 each).</summary>
        public Vector3f Color { get; private set; }
        /// <summary>Tint (0..255 each).</summary>
        public Vector3f Tint { get; private set; }
        /// <summary>Ambient occlusion (0..255).</summary>
        public float AO { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        public InstanceObject(InstanceDefinition definition, Vector3f position, Quaternionf rotation, float scale,
            Plane plane, Vector3f color, Vector3f tint, float ao)
        {
            this.Definition = definition;
            this.Position = position;
            this.Rotation = rotation;
            this.Scale = scale;
            this.Plane = plane;
            this.Color = color;
            this.Tint = tint;
            this.AO = ao;
        }
        #endregion // Constructor(s)
    }

} // LORVIVIO.Pipeline.Services.Metadata namespace
