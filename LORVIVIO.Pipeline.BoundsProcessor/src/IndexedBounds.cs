/*
 * Collects the BVHs that make up one output bound, grouped by patched collision type, and turns
 * them into either a single serialisable bound or spatial sections. AddBVH fills bvhMap_, and
 * Transform moves every BVH it holds. Process and ToPrimitiveCollection both flatten the BVHs into
 * one primitive collection and clean it up. Process then builds a Composite capped by the
 * configured BVH data size, while ToPrimitiveCollection splits the collection into sections.
 * Volume and NumPrimitives read the same map without changing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LORVIVIO.Bounds;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Math;
using LORVIVIO.Pipeline.BoundsProcessor.OrphanedData;

namespace LORVIVIO.Pipeline.BoundsProcessor
{
    internal class IndexedBounds
    {
        #region Member Data

        /// <summary>
        /// Keys are collision types after PatchCollisionType, so raw types that patch to the same
        /// value share one list.
        /// </summary>
        Dictionary<BNDFile.CollisionType, List<BVH>> bvhMap_;

        #endregion

        #region Enumerations

        /// <summary>
        /// Passed through to ToComposite; AsDiscretePrimitives also lets Process return a lone
        /// primitive instead of a composite.
        /// </summary>
        internal enum SerialisationOptions
        {
            AsBVH,
            AsDiscretePrimitives
        }

        #endregion

        #region Constructor

        internal IndexedBounds(SerialisationOptions serialisationOptions)
        {
            bvhMap_ = new Dictionary<BNDFile.CollisionType, List<BVH>>();
            SerialisationOption = serialisationOptions;
        }

        #endregion

        #region Controller Methods

        internal void AddBVH(BNDFile.CollisionType collisionType, BVH bvh)
        {
            // Patching before grouping keeps equivalent types under one key.
            collisionType = CollisionTypePatcher.PatchCollisionType(collisionType);

            if (!bvhMap_.ContainsKey(collisionType))
            {
                bvhMap_.Add(collisionType, new List<BVH>());
            }

            bvhMap_[collisionType].Add(bvh);
        }

        /// <summary>
        /// Rewrites vertices in place; a BVH instance added more than once is transformed once for
        /// each time it was added.
        /// </summary>
        internal void Transform(Matrix34f transformationMatrix)
        {
            foreach (KeyValuePair<BNDFile.CollisionType, List<BVH>> bvhTuple in bvhMap_)
            {
                foreach (BVH bvh in bvhTuple.Value)
                {
                    bvh.TransformVerts(transformationMatrix);
                }
            }
        }

        internal BoundObject Process()
        {
            // Empty bounds cannot become a composite, so at least one BVH must be added first;
            // ToPrimitiveCollection returns an empty array in the same case.
            if (bvhMap_.Count == 0)
            {
                throw new InvalidOperationException("Cannot convert indexed bounds into a composite if it is empty");
            }

            // First we need to insert each primitive from the bvhs being managed by us 
            // into a collection of localised primitives. This effectively decouples the
            // primitve from its parent BVH (ie. the one it was in orginally)
            PrimitiveCollection primitiveCol = new PrimitiveCollection();
            foreach (KeyValuePair<BNDFile.CollisionType, List<BVH>> bvhTuple in bvhMap_)
            {
                foreach (BVH bvh in bvhTuple.Value)
                {
                    foreach (BVHPrimitive prim in bvh.Primitives)
                    {
                        Primitive localisedPrimitive = PrimitiveConverter.FromBVHPrimitive(prim, bvh, bvhTuple.Key);
                        primitiveCol.AddPrimitive(localisedPrimitive);
                    }
                }
            }
            // The clean-up runs on the whole collection before conversion, so ToComposite works on
            // corrected boxes and remapped types.
            primitiveCol.CorrectSkewedBoxes();
            primitiveCol.CheckForSlimBoxes();
            primitiveCol.RemapCollisionTypes();

            Composite composite = primitiveCol.ToComposite(SerialisationOption, Config.TheConfig.Options.MaxBVHDataSize);

            // There are a number of objects that wouldbe better presented as true
            // primitives rather than BVHs in the final bound - specifically the box
            // from boxes
            if (SerialisationOption == SerialisationOptions.AsDiscretePrimitives &&
                composite.Children.Length == 1)
            {
                // Treats the child's transform as unrotated when its three diagonal entries exceed
                // 0.999. The identity, with 1, 1, 1, passes; a 90-degree turn about one axis puts
                // 0 on two of those entries and keeps the composite.
                bool unityMatrix = (composite.Children[0].BoundToParentTransform.A.X > 0.999f &&
                                    composite.Children[0].BoundToParentTransform.B.Y > 0.999f &&
                                    composite.Children[0].BoundToParentTransform.C.Z > 0.999f);

                if (unityMatrix && composite.Children[0].BoundObject is PrimitiveBoundObject)
                {
                    PrimitiveBoundObject primitive = (PrimitiveBoundObject)composite.Children[0].BoundObject;
                    // The child's translation moves into the primitive's centroid, because the
                    // returned primitive has no parent transform to carry it.
                    primitive.Centroid = composite.Children[0].BoundToParentTransform.D;
                    return primitive;
                }
            }

            return composite;
        }

        /// <summary>
        /// Same flattening and clean-up as Process, followed by three splitting steps in order: by
        /// the XY size limit, then recursively by the primitive count limit, then merging small
        /// sections into larger neighbours. The leaf sections are returned.
        /// </summary>
        internal Pipeline.BoundsProcessor.OrphanedData.PrimitiveCollection[] ToPrimitiveCollection(
            float maxSizeXYPerSection,
            int maxCompositeSize)
        {
            if (bvhMap_.Count == 0)
            {
                return new Pipeline.BoundsProcessor.OrphanedData.PrimitiveCollection[0];
            }

            // First we need to insert each primitive from the bvhs being managed by us 
            // into a collection of localised primitives. This effectively decouples the
            // primitve from its parent BVH (ie. the one it was in orginally)
            PrimitiveCollection primitiveCol = new PrimitiveCollection();
            foreach (KeyValuePair<BNDFile.CollisionType, List<BVH>> bvhTuple in bvhMap_)
            {
                foreach (BVH bvh in bvhTuple.Value)
                {
                    foreach (BVHPrimitive prim in bvh.Primitives)
                    {
                        Primitive localisedPrimitive = PrimitiveConverter.FromBVHPrimitive(prim, bvh, bvhTuple.Key);
                        primitiveCol.AddPrimitive(localisedPrimitive);
                    }
                }
            }
            primitiveCol.CorrectSkewedBoxes();
            primitiveCol.CheckForSlimBoxes();
            primitiveCol.RemapCollisionTypes();
            primitiveCol.SplitOnPhysicalXYLimit(maxSizeXYPerSection);
            primitiveCol.SplitOnPrimitiveCountLimitRecursive(maxCompositeSize);
            primitiveCol.MergeSmallSectionsWithLargerNeighbours();

            return primitiveCol.GetAllLeafNodes();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Volume of one box enclosing every primitive, not a sum of primitive volumes. For
        /// example, unit cubes at x 0..1 and x 2..3 give 3 × 1 × 1 = 3.
        /// </summary>
        internal float Volume
        {
            get
            {
                BoundingBox3f boundingBox = new BoundingBox3f();
                foreach (List<BVH> bvhList in bvhMap_.Values)
                {
                    foreach (BVH bvh in bvhList)
                    {
                        foreach (BVHPrimitive prim in bvh.Primitives)
                        {
                            // The vertex positions are copied into a new array for each primitive.
                            boundingBox.Expand(prim.GetBoundingBox(bvh.Verts.Select(v => v.Position).ToArray()));
                        }
                    }
                }
                return boundingBox.Volume();
            }
        }

        /// <summary>
        /// Counts primitives across every BVH of every collision type; for example, BVHs holding 3
        /// and 5 primitives give 8.
        /// </summary>
        internal int NumPrimitives
        {
            get
            {
                int sumPrimitives = 0;
                foreach (var bvhTuple in bvhMap_)
                {
                    foreach (var bvh in bvhTuple.Value)
                    {
                        sumPrimitives += bvh.Primitives.Length;
                    }
                }
                return sumPrimitives;
            }
        }

        internal SerialisationOptions SerialisationOption
        {
            get;
            set;
        }

        #endregion
    }
}
