using System;
using System.Collections.Generic;
using System.Linq;

namespace LORVIVIO.Pipeline.BoundsProcessor.OrphanedData
{
    /// <summary>
    /// Given a set of bounding box coordinates, determines the most desireable line(s) across
    /// the X, Y axis to use as split points.  The idea is to attempt to keep interactions on
    /// divs within a bounding region, if possible.
    /// </summary>
    internal static class BestSplitFinder
    {
        /// <summary>
        /// Searches around an initial split line for a nearby position that cuts fewer sharp folds
        /// between mover triangles, and writes the chosen position back through splitPosition.
        /// </summary>
        internal static void FindBestSplit(IEnumerable<Primitive> primitives, ref float splitPosition, Primitive.CardinalAxis splitAxis, float sectionSize)
        {
            // Build an array of candidates to iterate through and build the testing values for their god like positions
            List<CandidateSplit> candidates = new List<CandidateSplit>();

            // search ABLE space (how far from the split will we look)
            float searchSpace = Config.TheConfig.Options.SplitDivergenceToConsider * 1.66f;
            
            // Position (we allow for going outside the spec often, to avoid scenarios where there are no potential split lines in the accetable area, but there are in the bigger area)
            float minSearchPosition = splitPosition - (sectionSize * searchSpace * 0.5f);
            // The triangle search window is 1.66 times wider than the candidate range, so edges
            // just outside the candidate lines still count.
            float maxSearchPosition = splitPosition + (sectionSize * searchSpace * 0.5f);

            // The range of values to try out and test.
            float minSplitPosition = splitPosition - (sectionSize * Config.TheConfig.Options.SplitDivergenceToConsider * 0.5f);
            // Candidates are evenly spaced across sectionSize * SplitDivergenceToConsider.
            // Example: a section of 100, divergence 0.2 and 4 alternatives give a step of 5 and
            // positions at split-10, -5, 0, +5 and +10.
            float splitMod = (sectionSize * Config.TheConfig.Options.SplitDivergenceToConsider) / Config.TheConfig.Options.SplitAlternativesToConsider;
            // The loop runs alternatives + 1 times so both ends of the range are tried, and the
            // unmoved line is among them whenever the count of alternatives is even.
            for (int splitIndex = 0; splitIndex < Config.TheConfig.Options.SplitAlternativesToConsider + 1; splitIndex++)
            {
                float checkSplit = minSplitPosition + (splitMod * splitIndex);
                // The distance from the ideal line is the base penalty, so with no crossing edges
                // the unmoved split wins.
                candidates.Add(new CandidateSplit(checkSplit, (float)Math.Abs(splitPosition - checkSplit)));
            }
            
            // Find the dividing edges of nearby triangle primitives and build a list of their normals
            Triangle[] nearbyTriangles = primitives
                .AsParallel()
                .OfType<Triangle>()
                .Where(tri =>
                {
                    // Only mover triangles are scored, so the other collision types never
                    // influence where the cut falls.
                    return
                        tri.CollisionType.HasFlag(LORVIVIO.Bounds.BNDFile.CollisionType.Mover) &&  // Process only movers
                        tri.IsWithinAxiallyAlignedArea(splitAxis, minSearchPosition, maxSearchPosition);    
                })
                .ToArray();
            // Only edges shared by two triangles have two normals to compare, so only those can
            // describe a fold.
            TriangleEdge[] dividingEdges = TriangleEdge.GetSharedEdgesFromTriangles(nearbyTriangles).ToArray();
            
            // Finally, use all the edges lie on or cross the split points to work out the score.
            foreach (CandidateSplit candidateSplit in candidates)
            {
                // Each candidate is scored against every dividing edge that lies on or crosses its
                // line.
                foreach (TriangleEdge edge in dividingEdges.AsParallel().Where(edge => edge.IsDividedByRay(splitAxis, candidateSplit.Position)))
                {
                    candidateSplit.AddEdge(edge.Triangle0.Normal, edge.Triangle1.Normal);
                }
            }
            
            // Ties keep the earlier candidate, because OrderByDescending is a stable sort, so
            // among equal scores the one nearest the low end of the range is chosen.
            CandidateSplit bestSplit = candidates.OrderByDescending(candidate => candidate.Score).First();
            splitPosition = bestSplit.Position;
        }

        /// <summary>
        /// Contains enough information to rank the best candidate split.
        /// </summary>
        private class CandidateSplit
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="CandidateSplit"/> class.
            /// </summary>
            internal CandidateSplit(float position, float distanceFromIdealLine)
            {
                this.Position = position;
                this.distanceFromIdealLine_ = distanceFromIdealLine;
                this.combinedPrimitiveBadness_ = 0;
            }

            internal float Position
            {
                get;
                private set;
            }

            internal float DistanceFromIdealLine
            {
                get;
                private set;
            }

            /// <summary>
            /// A higher score is better. Both the distance and the fold penalty subtract from it,
            /// so the maximum possible score is zero.
            /// </summary>
            internal double Score
            {
                get 
                {
                    return -this.distanceFromIdealLine_ - this.combinedPrimitiveBadness_;
                }
            }

            public override string ToString()
            {
                return String.Format("Pos:{0} ; Score:{1}", this.Position.ToString("0.00"), this.Score.ToString("0.00"));
            }

            /// <summary>
            /// Adds a primitive that lies on or crosses the split position ray
            /// </summary>
            internal void AddEdge(LORVIVIO.Base.Math.Vector3f primitiveNormalA, LORVIVIO.Base.Math.Vector3f primitiveNormalB)
            {
                // The penalty is 1 minus the clamped dot product of the two normals. Coplanar
                // faces cost 0, a right-angle fold costs 1, and folds sharper than 90 degrees are
                // capped at 1.
                float dot = LORVIVIO.Base.Math.Vector3f.Dot(primitiveNormalA, primitiveNormalB);
                dot = Math.Max(0, dot);
                float edgeBadness = 1 - dot;
                
                this.combinedPrimitiveBadness_ += edgeBadness;
            }

            private double distanceFromIdealLine_;
            private double combinedPrimitiveBadness_;
        }
    }
    
    /// <summary>
    /// Base class for the primitive types that can be stored in a bound.
    /// </summary>
    internal abstract class Primitive
    {
        /// <summary>
        /// Number for approx. how many bytes the primitive sits as if it was to be written raw.
        /// </summary>
        internal abstract int EstimatedSize
        {
            get;
        }

        /// <summary>
        /// Stores the common properties that all primitive types store.
        /// </summary>
        /// <param name="collisionType">Collision type to use.</param>
        /// <param name="material">Material to use.</param>
        /// <param name="materialColour">Material colour (enhanced surface property data).</param>
        internal Primitive(LORVIVIO.Bounds.BNDFile.CollisionType collisionType, string material, LORVIVIO.Base.Math.Vector4i materialColour, float[] secondSurfaceDisplacements, LORVIVIO.Base.Math.Vector3f[] shrunkVerts, uint numPerVertAttribs)
        {
            this.CollisionType = collisionType;
            this.Material = material;
            this.MaterialColour = materialColour;
            this.SecondSurfaceDisplacements = secondSurfaceDisplacements;
            this.ShrunkVerts = shrunkVerts;
            this.NumPerVertAttribs = numPerVertAttribs;
        }

        internal LORVIVIO.Bounds.BNDFile.CollisionType CollisionType
        {
            get;
            private set;
        }

        internal string Material
        {
            get;
            private set;
        }

        internal LORVIVIO.Base.Math.Vector4i MaterialColour
        {
            get;
            private set;
        }

        /// <summary>
        /// Contains extra information required to render rain and rain collisions (specifically, distances from the physical primitives to the shrunk respective primitives).
        /// It's a.k.a. boundWithPerVertAttributes_ in the BVH code.
        /// </summary>
        internal float[] SecondSurfaceDisplacements
        {
            get;
            private set;
        }

        /// <summary>
        /// Can be null.  This will be the primitive-corresponding shrunk position.
        /// </summary>
        internal LORVIVIO.Base.Math.Vector3f[] ShrunkVerts
        {
            get;
            private set;
        }

        /// <summary>
        /// Explains what the shrunk verts are (or not, if they do not exist).
        /// </summary>
        internal uint NumPerVertAttribs
        {
            get;
            private set;
        }

        internal enum CardinalAxis
        {
            X,
            Y,
            Z
        }
        
        /// <summary>
        /// Replaces only the first '|'-separated segment of Material when it appears in the map,
        /// and leaves every later segment as it is.
        /// </summary>
        internal void RemapCollisionType(Dictionary<string, string> collisionTypeMap)
        {
            string[] materialSegments = this.Material.Split('|');
            if (materialSegments.Length > 0)
            {
                string collisionType = materialSegments[0];
                if (collisionTypeMap.ContainsKey(collisionType))
                {
                    this.Material = collisionTypeMap[collisionType] + this.Material.Substring(collisionType.Length);
                }
            }
        }
        
        public LORVIVIO.Base.Math.Vector2f CentreXY
        {
            get;
            protected set;
        }

        public float MinX
        {
            get;
            protected set;
        }

        public float MaxX
        {
            get;
            protected set;
        }

        public float MinY
        {
            get;
            protected set;
        }

        public float MaxY
        {
            get;
            protected set;
        }
    }
}
