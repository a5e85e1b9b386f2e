/*
 * Builds an XML manifest that records one rounded, world-space enclosing box for each collision
 * file named by a serialiser task's inputs. Each path goes through BoundsProcessing.ProcessBounds,
 * and the first path that fails or yields an empty box aborts the whole run, returning false
 * before anything is written. Only after every input succeeds are the entries saved, as
 * BoundsEntry elements under a BoundsManifestData root, to the first task output's file. The
 * branch, content tree, helper and log live in static members, so each new instance replaces them
 * for all instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using LORVIVIO.Base.Collections;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Base.Math;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Services.Metadata;
using LORVIVIO.Pipeline.Services.InstancePlacement;
using LORVIVIO.SceneXml;
using LORVIVIO.SceneXml.Material;

namespace LORVIVIO.Pipeline.InstancePlacementProcessor
{
    /// <summary>
    /// Manages bounds to be used for the instance placement
    /// </summary>
    public class BoundsManifest
    {
        private static readonly string LOG_CTX = "Instance Placement Processor";
        /// <summary>
        /// These static members are assigned by the instance constructor, so constructing another
        /// BoundsManifest overwrites them for every instance.
        /// </summary>
        private static IBranch Branch { get; set; }
        private static IUniversalLog Log { get; set; }
        private static IContentTree ContentTree;
        private static ContentTreeHelper ContentHelper;

        public BoundsManifest(IBranch branch, IContentTree tree, ContentTreeHelper contentHelper, IUniversalLog log)
        {
            BoundsManifest.Branch = branch;
            BoundsManifest.ContentTree = tree;
            BoundsManifest.ContentHelper = contentHelper;
            BoundsManifest.Log = log;
        }

        /// <summary>
        /// Returns true once the manifest is saved, and false on the first bounds failure, in which
        /// case no file is written.
        /// </summary>
        public bool GenerateBoundsManifest(InstancePlacementSerialiserTask task)
        {
            IEnumerable<string> collisionPaths = from taskInput in task.Inputs select taskInput.CollisionFilename;
            List<BoundsEntry> entries = new List<BoundsEntry>();

            foreach (string path in collisionPaths)
            {
                ICollection<OptimisedBound> blocksOfBounds = new List<OptimisedBound>();
                BoundingBox3f worldEnclosingBlock = new BoundingBox3f();

                // Attempt to process the bounds into our world space - bailing if it fails
                if (!BoundsProcessing.ProcessBounds(path, blocksOfBounds, worldEnclosingBlock, BoundsManifest.Log))
                {
                    // The failure is logged with the collision path, and the remaining inputs are
                    // not processed.
                    BoundsManifest.Log.ErrorCtx(LOG_CTX, String.Format("Failed to process bounds {0}.  Aborting instance placement.", path));
                    return false;
                }

                // An empty enclosing box is treated as a failure, even though ProcessBounds
                // reported success.
                if (worldEnclosingBlock.IsEmpty)
                {
                    Log.ErrorCtx(LOG_CTX, String.Format("Failed to process bounds {0} as it is reporting a bad bounds extents.", path));
                    return false;
                }

                // Every coordinate of both corners is passed through RoundNearest before the box
                // is stored in the entry.
                worldEnclosingBlock.Min.X = BoundsProcessing.RoundNearest(worldEnclosingBlock.Min.X);
                worldEnclosingBlock.Min.Y = BoundsProcessing.RoundNearest(worldEnclosingBlock.Min.Y);
                worldEnclosingBlock.Min.Z = BoundsProcessing.RoundNearest(worldEnclosingBlock.Min.Z);
                worldEnclosingBlock.Max.X = BoundsProcessing.RoundNearest(worldEnclosingBlock.Max.X);
                worldEnclosingBlock.Max.Y = BoundsProcessing.RoundNearest(worldEnclosingBlock.Max.Y);
                worldEnclosingBlock.Max.Z = BoundsProcessing.RoundNearest(worldEnclosingBlock.Max.Z);

                BoundsEntry entry = new BoundsEntry(path, worldEnclosingBlock);
                entries.Add(entry);
            }

            // Determine the path to save the manifest file.
            InstancePlacementSerialiserOutput output = task.Outputs.FirstOrDefault();
            // Only the first output's file is used, so the task is expected to have at least one
            // output.
            string manifestPath = output.OutputFile;

            // Entries keep the order of task.Inputs.
            XDocument document = new XDocument(
                new XElement("BoundsManifestData",
                    from boundsEntry in entries select boundsEntry.ToXElement("BoundsEntry")
                )
            );
            document.Save(manifestPath);
            return true;
        }
    }
}
