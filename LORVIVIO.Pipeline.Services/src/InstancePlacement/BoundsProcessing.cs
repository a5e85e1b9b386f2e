using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ionic.Zip;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Base.Math;

namespace LORVIVIO.Pipeline.Services.InstancePlacement
{
    /// <summary>
    /// Bounds helpers for instance placement.
    /// </summary>
    public static class BoundsProcessing
    {
        /// <summary>
        /// Round a coordinate to the nearest whole unit (halves away from zero), so that
        /// bounds and primitives line up on the placement grid.
        /// </summary>
        public static float RoundNearest(float value)
        {
            return ((float)System.Math.Round(value, MidpointRounding.AwayFromZero));
        }

        /// <summary>
        /// Load the collision of a container (a zip of .bnd files, zips inside it included):
        /// every bound becomes an optimised bound, and the extents grow to hold them all. False
        /// (and an error) if the zip can't be read.
        /// </summary>
        public static bool ProcessBounds(String collisionFilename, ICollection<OptimisedBound> bounds,
            BoundingBox3f extents, IUniversalLog log)
        {
            try
            {
                using (ZipFile zip = ZipFile.Read(collisionFilename))
                {
                    ProcessBounds(zip, bounds, extents);
                }
                return (true);
            }
            catch (Exception ex) when (ex is IOException || ex is ZipException || ex is UnauthorizedAccessException ||
                ex is LORVIVIO.Bounds.InvalidDataFormatException || ex is LORVIVIO.Bounds.InvalidDataVersionException)
            {
                log.ToolException(ex, "Unable to process collision {0}.", collisionFilename);
                return (false);
            }
        }

        private static void ProcessBounds(ZipFile zip, ICollection<OptimisedBound> bounds, BoundingBox3f extents)
        {
            foreach (ZipEntry entry in zip.Entries.Where(e => !e.IsDirectory))
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    entry.Extract(stream);
                    stream.Seek(0, SeekOrigin.Begin);
                    if (entry.FileName.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
                    {
                        using (ZipFile inner = ZipFile.Read(stream))
                            ProcessBounds(inner, bounds, extents);
                    }
                    else if (entry.FileName.EndsWith(".bnd", StringComparison.OrdinalIgnoreCase))
                    {
                        LORVIVIO.Bounds.BoundObject bound = LORVIVIO.Bounds.BNDFile.Load(entry.FileName, stream).BoundObject;
                        IEnumerable<LORVIVIO.Bounds.BVH> bvhs = (bound is LORVIVIO.Bounds.Composite) ?
                            LORVIVIO.Bounds.BoundObjectConverter.CompositeToBVHMap((LORVIVIO.Bounds.Composite)bound).Values.SelectMany(l => l) :
                            new[] { LORVIVIO.Bounds.BoundObjectConverter.ToBVH(bound) };
                        foreach (LORVIVIO.Bounds.BVH bvh in bvhs.Where(b => b != null))
                        {
                            OptimisedBound optimised = new OptimisedBound(entry.FileName, bvh);
                            bounds.Add(optimised);
                            foreach (OptimisedPrimitive primitive in optimised.Primitives)
                                extents.Expand(primitive.BoundingBox);
                        }
                    }
                }
            }
        }
    }
} // LORVIVIO.Pipeline.Services.InstancePlacement namespace
