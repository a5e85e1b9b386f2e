using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using LORVIVIO.Base.Math;

namespace LORVIVIO.SceneXml.MapExport
{
    /// <summary>
    /// One instance of an instanced (batched) archetype: placement and scale.
    /// </summary>
    public abstract class InstancedEntity
    {
        #region Properties
        /// <summary>Instanced archetype name.</summary>
        public String ArchetypeName { get; private set; }

        /// <summary>High detail archetype name (empty when there is none).</summary>
        public String HighDetailArchetypeName { get; private set; }

        /// <summary>Ground plane under the instance.</summary>
        public Plane GroundPlane { get; private set; }

        /// <summary>World position.</summary>
        public Vector3f Position { get; set; }

        /// <summary>Rotation.</summary>
        public Quaternionf Rotation { get; set; }

        /// <summary>Scale in X and Y.</summary>
        public float ScaleXY { get; set; }

        /// <summary>Scale in Z.</summary>
        public float ScaleZ { get; set; }

        /// <summary>Index into the batch's archetype list; -1 when not written.</summary>
        public int Index { get; set; }

        /// <summary>Position in the batch box, 0..65535 on each axis (set by the batch's Process).</summary>
        public UInt32 CompressedX { get; private set; }
        public UInt32 CompressedY { get; private set; }
        public UInt32 CompressedZ { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        protected InstancedEntity(String archetypeName, String highDetailName, Plane groundPlane,
            Vector3f position, Quaternionf rotation, float scaleXY, float scaleZ)
        {
            this.ArchetypeName = archetypeName;
            this.HighDetailArchetypeName = highDetailName ?? String.Empty;
            this.GroundPlane = groundPlane ?? new Plane();
            this.Position = position;
            this.Rotation = rotation ?? new Quaternionf();
            this.ScaleXY = scaleXY;
            this.ScaleZ = scaleZ;
            this.Index = -1;
        }
        #endregion // Constructor(s)

        #region Controller Methods
        /// <summary>
        /// Compresses the position into the box: 0 at the minimum, 65535 at the maximum.
        /// </summary>
        internal void Compress(BoundingBox3f box)
        {
            this.CompressedX = CompressAxis(this.Position.X, box.Min.X, box.Max.X);
            this.CompressedY = CompressAxis(this.Position.Y, box.Min.Y, box.Max.Y);
            this.CompressedZ = CompressAxis(this.Position.Z, box.Min.Z, box.Max.Z);
        }

        /// <summary>
        /// Names the instance after another archetype (a DLC archetype's prefixed name).
        /// </summary>
        internal void Rename(String archetypeName)
        {
            this.ArchetypeName = archetypeName;
        }

        private static UInt32 CompressAxis(float value, float min, float max)
        {
            float range = max - min;
            if (range <= 0.0f)
                return (0);
            float t = System.Math.Max(0.0f, System.Math.Min(1.0f, (value - min) / range));
            return ((UInt32)System.Math.Round(t * 65535.0f));
        }
        #endregion // Controller Methods
    }

    /// <summary>
    /// Instanced prop (tree) entity.
    /// </summary>
    public class InstancedPropEntity : InstancedEntity
    {
        public InstancedPropEntity(String archetypeName, String highDetailName, Plane groundPlane,
            Vector3f position, Quaternionf rotation, float scaleXY, float scaleZ)
            : base(archetypeName, highDetailName, groundPlane, position, rotation, scaleXY, scaleZ)
        {
        }
    }

    /// <summary>
    /// Instanced grass entity: also a tint, ambient occlusion and a position compressed into its
    /// batch's bounding box.
    /// </summary>
    public class InstancedGrassEntity : InstancedEntity
    {
        #region Properties
        /// <summary>Tint colour, each channel 0..255.</summary>
        public Vector3f TintColor { get; private set; }

        /// <summary>Colour of the instance, each channel 0..255.</summary>
        public Vector3f Color { get; private set; }

        /// <summary>Ambient occlusion 0..255.</summary>
        public float AO { get; private set; }

        /// <summary>Ground normal (the ground plane's normal).</summary>
        public Vector3f GroundNormal
        {
            get { return (this.GroundPlane.GetNormal()); }
        }
        #endregion // Properties

        #region Constructor(s)
        public InstancedGrassEntity(String archetypeName, String highDetailName, Vector3f position,
            Quaternionf rotation, float scaleXY, float scaleZ, Plane groundPlane, Vector3f color,
            Vector3f tint, float ao)
            : base(archetypeName, highDetailName, groundPlane, position, rotation, scaleXY, scaleZ)
        {
            this.Color = color ?? new Vector3f();
            this.TintColor = tint ?? new Vector3f();
            this.AO = ao;
        }
        #endregion // Constructor(s)
    }

    /// <summary>
    /// Batch settings a batch of instances is processed with.
    /// </summary>
    public interface IInstancedEntityList
    {
        void Process(BoundingBox3f archetypeBox, float lodDistance, float lodFadeStartDistance,
            float lodInstFadeRange, float orientToTerrain, Vector3f scaleRange, float brightness);
    }

    /// <summary>
    /// Batch of instances of one archetype, with the batch's drawing settings.
    /// </summary>
    public class InstancedEntityList : List<InstancedEntity>, IInstancedEntityList
    {
        #region Properties
        /// <summary>Batch bounds: every instance's position widened by the archetype bounds (set by Process).</summary>
        public BoundingBox3f BoundingBox { get; set; }
        public BoundingBox3f ArchetypeBoundingBox { get; set; }
        public float LODDistance { get; set; }
        public float LODFadeStartDistance { get; set; }
        public float LODInstFadeRange { get; set; }
        public float OrientToTerrain { get; set; }
        public float MinScale { get; set; }
        public float MaxScale { get; set; }
        public float RandomScale { get; set; }
        public float Brightness { get; set; }
        /// <summary>Bounds of the instances' positions alone (set by Process).</summary>
        public BoundingBox3f PositionBoundingBox { get; private set; }
        /// <summary>Colour the batch is drawn in on statistics images.</summary>
        public Color ListColour { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public InstancedEntityList()
        {
            this.BoundingBox = new BoundingBox3f();
            this.ArchetypeBoundingBox = new BoundingBox3f();
            this.PositionBoundingBox = new BoundingBox3f();
            this.ListColour = Color.White;
        }
        #endregion // Constructor(s)

        #region Controller Methods
        /// <summary>
        /// Stores the batch settings, works out the batch bounds and compresses each grass
        /// instance's position into them. The scale range is (min, max, random).
        /// </summary>
        public void Process(BoundingBox3f archetypeBox, float lodDistance, float lodFadeStartDistance,
            float lodInstFadeRange, float orientToTerrain, Vector3f scaleRange, float brightness)
        {
            this.ArchetypeBoundingBox = archetypeBox ?? new BoundingBox3f();
            this.LODDistance = lodDistance;
            this.LODFadeStartDistance = lodFadeStartDistance;
            this.LODInstFadeRange = lodInstFadeRange;
            this.OrientToTerrain = orientToTerrain;
            this.MinScale = scaleRange.X;
            this.MaxScale = scaleRange.Y;
            this.RandomScale = scaleRange.Z;
            this.Brightness = brightness;

            BoundingBox3f box = this.GetBoundingBox(this.ArchetypeBoundingBox);
            this.BoundingBox = box;
            this.PositionBoundingBox = this.GetBoundingBox(new BoundingBox3f());
            foreach (InstancedEntity entity in this)
                entity.Compress(box);
        }

        /// <summary>
        /// Bounds of every instance's position widened by the archetype bounds at its scale
        /// (an empty archetype box widens nothing). A grass instance's scale is a 0..255 step in
        /// the batch's scale range, so grass is widened at the range's largest scale.
        /// </summary>
        public BoundingBox3f GetBoundingBox(BoundingBox3f archetypeBox)
        {
            BoundingBox3f box = new BoundingBox3f();
            foreach (InstancedEntity entity in this)
            {
                box.Expand(entity.Position);
                if (archetypeBox != null && !archetypeBox.IsEmpty)
                {
                    float scale = (entity is InstancedGrassEntity) ? this.MaxScale : entity.ScaleXY;
                    box.Expand(entity.Position + archetypeBox.Min * scale);
                    box.Expand(entity.Position + archetypeBox.Max * scale);
                }
            }
            return (box);
        }

        /// <summary>
        /// Puts the instances in a random order.
        /// </summary>
        public void Shuffle()
        {
            Random random = new Random();
            for (int i = this.Count - 1; i > 0; --i)
            {
                int j = random.Next(i + 1);
                InstancedEntity entity = this[i];
                this[i] = this[j];
                this[j] = entity;
            }
        }

        /// <summary>
        /// Names every instance after another archetype.
        /// </summary>
        public void UpdateArchetypeNames(String archetypeName)
        {
            foreach (InstancedEntity entity in this)
                entity.Rename(archetypeName);
        }
        #endregion // Controller Methods
    }

    /// <summary>
    /// Instanced entity data of a map data container: tree and grass batches per platform.
    /// </summary>
    public class InstancedEntityData
    {
        #region Properties
        /// <summary>Map data (IMAP) that holds the instanced data, when written apart.</summary>
        public String IMAPLink { get; set; }

        /// <summary>Tree batches by platform.</summary>
        public Dictionary<String, List<InstancedEntityList>> TreeEntitiesList { get; private set; }

        /// <summary>Grass batches by platform.</summary>
        public Dictionary<String, List<InstancedEntityList>> GrassEntitiesList { get; private set; }

        /// <summary>Batch count grass lists are reordered by for next-gen platforms.</summary>
        public int NextGenSplitSize { get; set; }

        /// <summary>Platforms whose grass lists are reordered.</summary>
        public List<String> NextGenPlatformSplits { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        public InstancedEntityData()
        {
            this.IMAPLink = String.Empty;
            this.TreeEntitiesList = new Dictionary<String, List<InstancedEntityList>>();
            this.GrassEntitiesList = new Dictionary<String, List<InstancedEntityList>>();
            this.NextGenSplitSize = 1;
            this.NextGenPlatformSplits = new List<String>();
        }
        #endregion // Constructor(s)
    }

} // LORVIVIO.SceneXml.MapExport namespace
