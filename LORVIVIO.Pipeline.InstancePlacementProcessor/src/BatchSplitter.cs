/*
 * Recursively cuts a batch of instanced entities in two until each piece meets the size and count
 * limits in the serialiser options, collecting the accepted pieces in a caller-supplied list. Each
 * call first drops a batch that has too few entities, then accepts one that is already within
 * limits, and otherwise cuts its bounding box across its longer horizontal side (X or Y). The cut
 * is at the midpoint, or at the entities' mean position when average-position splitting is on.
 * Each half is checked the same way, and a half that is still too large is split again by
 * recursion.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;
using LORVIVIO.SceneXml;
using LORVIVIO.SceneXml.Material;
using LORVIVIO.SceneXml.MapExport;
using LORVIVIO.Configuration;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Services;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Services.InstancePlacement;
using LORVIVIO.Pipeline.Services.Metadata;
using LORVIVIO.Base.Math;
using LORVIVIO.Base.Logging.Universal;

namespace LORVIVIO.Pipeline.InstancePlacementProcessor
{
    /// <summary>
    /// Produces grouping for instances 
    /// </summary>
    public class BatchSplitter
    {
        /// <summary>
        /// Shared, never reassigned values that every new half receives through its Process call.
        /// </summary>
        private static Vector3f ZeroVector = new Vector3f(0f, 0f, 0f);
        private static BoundingBox3f ZeroBoundingBox = new BoundingBox3f(ZeroVector, ZeroVector);
        /// <summary>
        /// Supplies the thresholds that both checks read: minimum and maximum instances per batch,
        /// maximum bound length, and the average-splitting switch.
        /// </summary>
        private InstancePlacementSerialiserOptions Options;
        private IUniversalLog Log;

        public BatchSplitter(InstancePlacementSerialiserOptions options, IUniversalLog log)
        {
            this.Options = options;
            this.Log = log;
        }

        /// <summary>
        /// Accepted batches are appended to validEntityLists, which the caller owns and must pass
        /// in non-null. Recursion continues until each piece passes CheckForStopCriteria or is
        /// dropped by CheckForDegenerateBatch. A dropped batch is logged, and its entities appear
        /// in no output list.
        /// </summary>
        public void Split(InstancedEntityList entityList, ref List<InstancedEntityList> validEntityLists)
        {
            // Rejects the batch outright when its count is below MinInstancesPerBatch. This also
            // covers halves reached by recursion.
            if (this.CheckForDegenerateBatch(entityList))
            {
                this.Log.Warning("Removed degenerate batch with ({0}) entities", entityList.Count);
                return;
            }

            // A batch already inside every limit is kept whole, with no cut.
            if (this.CheckForStopCriteria(entityList))
            {
                validEntityLists.Add(entityList);
                return;
            }

            // Only X and Y extents pick the cut axis; Z is never split.
            float width = entityList.BoundingBox.Max.X - entityList.BoundingBox.Min.X;
            float height = entityList.BoundingBox.Max.Y - entityList.BoundingBox.Min.Y;

            // Ties go to the Y branch. For example, a box spanning X 0..100 and Y 0..40 has width
            // 100 > height 40, so it is cut along X.
            if (width > height)
            {
                float xOffset = 0;
                // Averaging pulls the cut toward dense clusters. For example, entities at X 10, 20
                // and 90 in a box with Min.X 0 average 40, so xOffset is 40 and the cut lies at X
                // = 40 instead of 50.
                if (this.Options.UseAveragePositionSplitting) {
                    float xTotal = 0;
                    int xCount = 0;
                    foreach (var entity in entityList) {
                        xTotal += entity.Position.X;
                        xCount++;
                    }
                    // The count is nonzero here only if the batch holds at least one entity. An
                    // empty list would divide 0 by 0.
                    float xAverage = xTotal / xCount;
                    xOffset = xAverage - entityList.BoundingBox.Min.X;
                } else {
                    xOffset = width / 2;
                }

                // The two corners share the cut X, so bbox1 spans Min.X to the cut and bbox2 spans
                // the cut to Max.X, each with the full Y and Z range.
                Vector3f minZMax = new Vector3f(entityList.BoundingBox.Min.X + xOffset, entityList.BoundingBox.Max.Y, entityList.BoundingBox.Max.Z);
                Vector3f maxZMin = new Vector3f(entityList.BoundingBox.Min.X + xOffset, entityList.BoundingBox.Min.Y, entityList.BoundingBox.Min.Z);

                BoundingBox3f bbox1 = new BoundingBox3f(entityList.BoundingBox.Min, minZMax);
                BoundingBox3f bbox2 = new BoundingBox3f(maxZMin, entityList.BoundingBox.Max);

                InstancedEntityList list1 = new InstancedEntityList();
                InstancedEntityList list2 = new InstancedEntityList();
                // An entity that bbox1 accepts is not tested against bbox2, so it lands in at most
                // one half. An entity that neither box accepts is added to neither list.
                foreach (InstancedEntity entity in entityList)
                {
                    if (bbox1.Contains(entity.Position, true))
                    {
                        list1.Add(entity);
                    }
                    else if (bbox2.Contains(entity.Position, true))
                    {
                        list2.Add(entity);
                    }
                }

                // Both halves go through Process before any check or recursive Split reads their
                // BoundingBox.
                list1.Process(BatchSplitter.ZeroBoundingBox, -1.0f, 0f, 0f, 0f, BatchSplitter.ZeroVector, 0);
                list2.Process(BatchSplitter.ZeroBoundingBox, -1.0f, 0f, 0f, 0f, BatchSplitter.ZeroVector, 0);

                // The halves inherit the parent's colour.
                list1.ListColour = entityList.ListColour;
                list2.ListColour = entityList.ListColour;
                // In the X branch the upper-X half (list2) is handled before list1, so its batches
                // are appended to the output first.
                if (list2.Count > 0 && !this.CheckForDegenerateBatch(list2))
                {
                    if (this.CheckForStopCriteria(list2))
                    {
                        validEntityLists.Add(list2);
                    }
                    else
                    {
                        this.Split(list2, ref validEntityLists);
                    }
                }
                else
                {
                    this.Log.Warning("Removed degenerate batch with ({0}) entities", list2.Count);
                }

                if (list1.Count > 0 && !this.CheckForDegenerateBatch(list1))
                {
                    if (this.CheckForStopCriteria(list1))
                    {
                        validEntityLists.Add(list1);
                    }
                    else
                    {
                        this.Split(list1, ref validEntityLists);
                    }
                }
                else
                {
                    this.Log.Warning("Removed degenerate batch with ({0}) entities", list1.Count);
                }
            }
            else
            {
                // Zero width and height means every entity shares one position and no cut can
                // separate them, so the batch is kept as it is.
                if (height <= 0)
                {
                    validEntityLists.Add(entityList);
                    return;
                }

                // Mirrors the X branch on the Y axis. For example, Y extents 0..40 with midpoint
                // splitting give yOffset 20.
                float yOffset = 0;
                if (this.Options.UseAveragePositionSplitting) {
                    float yTotal = 0;
                    int yCount = 0;
                    foreach (var entity in entityList) {
                        yTotal += entity.Position.Y;
                        yCount++;
                    }
                    float yAverage = yTotal / yCount;
                    yOffset = yAverage - entityList.BoundingBox.Min.Y;
                } else {
                    yOffset = height / 2;
                }

                // The two corners share the cut Y, so bbox1 runs from the cut to Max.Y and bbox2
                // from Min.Y to the cut.
                Vector3f minWMax = new Vector3f(entityList.BoundingBox.Min.X, entityList.BoundingBox.Min.Y + yOffset, entityList.BoundingBox.Min.Z);
                Vector3f maxWMin = new Vector3f(entityList.BoundingBox.Max.X, entityList.BoundingBox.Min.Y + yOffset, entityList.BoundingBox.Max.Z);

                BoundingBox3f bbox1 = new BoundingBox3f(minWMax, entityList.BoundingBox.Max);
                BoundingBox3f bbox2 = new BoundingBox3f(entityList.BoundingBox.Min, maxWMin);

                InstancedEntityList list1 = new InstancedEntityList();
                InstancedEntityList list2 = new InstancedEntityList();
                foreach (InstancedEntity entity in entityList)
                {
                    if (bbox1.Contains(entity.Position, true))
                    {
                        list1.Add(entity);
                    }
                    else if (bbox2.Contains(entity.Position, true))
                    {
                        list2.Add(entity);
                    }
                }

                list1.Process(BatchSplitter.ZeroBoundingBox, -1.0f, 0f, 0f, 0f, BatchSplitter.ZeroVector, 0);
                list2.Process(BatchSplitter.ZeroBoundingBox, -1.0f, 0f, 0f, 0f, BatchSplitter.ZeroVector, 0);

                list1.ListColour = entityList.ListColour;
                list2.ListColour = entityList.ListColour;

                // Here list1 is the upper-Y half and is handled first, so in both branches the
                // higher-coordinate half reaches the output first.
                if (list1.Count > 0 && !this.CheckForDegenerateBatch(list1))
                {
                    if (this.CheckForStopCriteria(list1))
                    {
                        validEntityLists.Add(list1);
                    }
                    else
                    {
                        this.Split(list1, ref validEntityLists);
                    }
                }
                else
                {
                    this.Log.Warning("Removed degenerate batch with ({0}) entities", list1.Count);
                }

                if (list2.Count > 0 && !this.CheckForDegenerateBatch(list2))
                {
                    if (this.CheckForStopCriteria(list2))
                    {
                        validEntityLists.Add(list2);
                    }
                    else
                    {
                        this.Split(list2, ref validEntityLists);
                    }
                }
                else
                {
                    this.Log.Warning("Removed degenerate batch with ({0}) entities", list2.Count);
                }
            }
        }

        /// <summary>
        /// Returns true only when the batch is below both limits. With MaxInstancesPerBatch 500 and
        /// MaxBoundLength 200, a batch of 499 entities spanning 150 by 180 is accepted, while 500
        /// entities, or a 200-wide span, force another cut.
        /// </summary>
        private bool CheckForStopCriteria(InstancedEntityList entityList)
        {
            Vector3f size = entityList.BoundingBox.Max - entityList.BoundingBox.Min;
            float volume = size.X * size.Y * size.Z;
            float density = entityList.Count / volume;
            float width = entityList.BoundingBox.Max.X - entityList.BoundingBox.Min.X;
            float height = entityList.BoundingBox.Max.Y - entityList.BoundingBox.Min.Y;

            // A MaxInstancesPerBatch of -1 turns off the count limit, leaving only the length
            // test.
            if (this.Options.MaxInstancesPerBatch != -1 && entityList.Count() >= this.Options.MaxInstancesPerBatch)
            {
                return false;
            }
            else if(width >= this.Options.MaxBoundLength || height >= this.Options.MaxBoundLength)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// A batch with fewer entities than MinInstancesPerBatch counts as degenerate. With a
        /// minimum of 0, nothing is ever rejected here.
        /// </summary>
        private bool CheckForDegenerateBatch(InstancedEntityList entityList)
        {
            if (entityList.Count() < this.Options.MinInstancesPerBatch)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
