using System;
using System.Xml.Linq;

namespace LORVIVIO.Pipeline.Services.BoundsProcessor
{
    /// <summary>
    /// Bounds processor options: composite size limits, data size budgets and splitting
    /// settings. Every value has a default; BoundsProcessorConfig overrides those present in
    /// its "Options" element, and ToXElement writes them back under the same element names.
    /// </summary>
    public class BoundsProcessorOptions
    {
        #region Properties
        /// <summary>Maximum XY extent of a standard composite.</summary>
        public float MaxStandardBoundsXY { get; set; }
        /// <summary>Maximum XY extent of a high-detail composite.</summary>
        public float MaxHighDetailBoundsXY { get; set; }
        /// <summary>Maximum XY extent of a BVH.</summary>
        public float MaxBVHBoundsXY { get; set; }
        /// <summary>Maximum BVH data size (bytes).</summary>
        public int MaxBVHDataSize { get; set; }
        public int MaxStandardMapBVHDataSize { get; set; }
        public int MaxHighDetailMapBVHDataSize { get; set; }
        public int MaxStandardMapCompositeDataSize { get; set; }
        public int MaxHighDetailMapCompositeDataSize { get; set; }
        public int MaxMaterialColourPaletteSize { get; set; }
        /// <summary>Minimum number of primitives per composite.</summary>
        public int MinimumPrimitiveCount { get; set; }
        public bool Parallelise { get; set; }
        public bool Profile { get; set; }
        public bool ComplexMapCollisionSplitting { get; set; }
        public int SplitAlternativesToConsider { get; set; }
        public float SplitDivergenceToConsider { get; set; }
        /// <summary>Props at or below this volume are kept as discrete primitives rather than a BVH.</summary>
        public float MaxNonBVHPropVolume { get; set; }
        /// <summary>Props at or below this primitive count are kept as discrete primitives rather than a BVH.</summary>
        public int MaxNonBVHPropPrimitiveCount { get; set; }
        public bool ArchiveOutput { get; set; }
        /// <summary>Distance under which vertices are welded (not serialised).</summary>
        public float VertexWeldTolerance { get; set; }
        /// <summary>Angle (degrees) under which a triangle counts as colinear (not serialised).</summary>
        public float ColinearTriangleTolerance { get; set; }
        /// <summary>Smallest permitted box dimension (not serialised).</summary>
        public float SmallestPermittedBoxDimension { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public BoundsProcessorOptions()
        {
            MaxStandardBoundsXY = 100.0f;
            MaxHighDetailBoundsXY = 100.0f;
            MaxBVHBoundsXY = 200.0f;
            MaxBVHDataSize = 1024 * 1024;
            MaxStandardMapBVHDataSize = 1024 * 1024;
            MaxHighDetailMapBVHDataSize = 1024 * 1024;
            MaxStandardMapCompositeDataSize = 1024 * 1024;
            MaxHighDetailMapCompositeDataSize = 1024 * 1024;
            MaxMaterialColourPaletteSize = 256;
            MinimumPrimitiveCount = 1;
            Parallelise = true;
            Profile = false;
            ComplexMapCollisionSplitting = false;
            SplitAlternativesToConsider = 1;
            SplitDivergenceToConsider = 0.0f;
            MaxNonBVHPropVolume = 0.0f;
            MaxNonBVHPropPrimitiveCount = 0;
            ArchiveOutput = true;
            VertexWeldTolerance = 0.001f;
            ColinearTriangleTolerance = 0.1f;
            SmallestPermittedBoxDimension = 0.001f;
        }
        #endregion // Constructor(s)

        #region Controller Methods
        /// <summary>
        /// The "Options" element, with the element names BoundsProcessorConfig reads.
        /// </summary>
        public XElement ToXElement()
        {
            return (new XElement("Options",
                new XElement("MaxStandardCompositeSizeXY", MaxStandardBoundsXY),
                new XElement("MaxHighDetailCompositeSizeXY", MaxHighDetailBoundsXY),
                new XElement("MaxBVHDataSize", MaxBVHDataSize),
                new XElement("MaxStandardMapBVHDataSize", MaxStandardMapBVHDataSize),
                new XElement("MaxHighDetailMapBVHDataSize", MaxHighDetailMapBVHDataSize),
                new XElement("MaxStandardMapCompositeDataSize", MaxStandardMapCompositeDataSize),
                new XElement("MaxHighDetailMapCompositeDataSize", MaxHighDetailMapCompositeDataSize),
                new XElement("MaxMaterialColourPaletteSize", MaxMaterialColourPaletteSize),
                new XElement("MinPrimitivesPerComposite", MinimumPrimitiveCount),
                new XElement("Parallelise", Parallelise),
                new XElement("Profile", Profile),
                new XElement("ComplexMapCollisionSplitting", ComplexMapCollisionSplitting),
                new XElement("SplitAlternativesToConsider", SplitAlternativesToConsider),
                new XElement("SplitDivergenceToConsider", SplitDivergenceToConsider),
                new XElement("MaxNonBVHPropVolume", MaxNonBVHPropVolume),
                new XElement("MaxNonBVHPropPrimitiveCount", MaxNonBVHPropPrimitiveCount),
                new XElement("ArchiveOutput", ArchiveOutput),
                new XElement("MaxBVHBoundsXY", MaxBVHBoundsXY)));
        }
        #endregion // Controller Methods
    }

} // LORVIVIO.Pipeline.Services.BoundsProcessor namespace
