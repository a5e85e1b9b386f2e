/*
 * Cuts per-container textures out of one global placement texture. The constructor loads the
 * texture metadata, whose bounds give the world rectangle the global texture covers and the size
 * of one pixel in world units. SpliceTextures finds each output's collision in the bounds manifest
 * and turns the collision's world extents into a pixel rectangle. It copies that rectangle through
 * Splice and saves it in the format its extension names. It stops at the first failing output, so
 * files already written for earlier outputs remain.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Base.Math;
using LORVIVIO.Configuration;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Services.InstancePlacement;
using LORVIVIO.Pipeline.Services.Metadata;

namespace LORVIVIO.Pipeline.InstancePlacementProcessor
{
    /// <summary>
    /// Cuts a global placement texture, which covers the texture metadata's bounds, into the
    /// textures of the map containers listed in a bounds manifest.
    /// </summary>
    public class TextureSplicer
    {
        private static readonly string LOG_CTX = "Instance Placement Texture Splicer";
        private static readonly string InstancePlacementXmlFilename = "$(assets)/metadata/terrain/InstancePlacement.xml";
        private IBranch Branch { get; set; }
        private IUniversalLog Log { get; set; }

        /// <summary>
        /// Bounds of the global texture, from the same texture metadata the placement reads.
        /// </summary>
        private TextureMetadata TextureMetadata { get; set; }

        public TextureSplicer(IBranch branch, IContentTree tree, ContentTreeHelper contentHelper, IUniversalLog log)
        {
            this.Branch = branch;
            this.Log = log;
            // DLC projects read the placement XML under their assets metadata; others read the
            // processor's XML from the tools configuration.
            String metadataPath = branch.Project.IsDLC ?
                branch.Environment.Subst(InstancePlacementXmlFilename) :
                Path.Combine(branch.Project.Config.ToolsConfig, "processors", "LORVIVIO.Pipeline.InstancePlacementProcessor.xml");
            this.TextureMetadata = TextureMetadata.Load(metadataPath, branch, log);
        }

        /// <summary>
        /// Writes, for each output, the part of the texture under the extents its collision has
        /// in the bounds manifest; parts outside the texture stay transparent. False (and an
        /// error) if the metadata, texture or manifest can't be read or an output's collision is
        /// not in the manifest.
        /// </summary>
        public bool SpliceTextures(String textureFilename, String boundsManifestFilename,
            IEnumerable<InstancePlacementTextureSerialiserOutput> outputs)
        {
            if (this.TextureMetadata == null)
                return (false);
            if (!System.IO.File.Exists(textureFilename))
            {
                this.Log.ErrorCtx(LOG_CTX, "Texture {0} does not exist.", textureFilename);
                return (false);
            }
            if (!System.IO.File.Exists(boundsManifestFilename))
            {
                this.Log.ErrorCtx(LOG_CTX, "Bounds manifest {0} does not exist.", boundsManifestFilename);
                return (false);
            }

            // The whole manifest is parsed once, up front, and searched for every output.
            List<BoundsEntry> entries = XDocument.Load(boundsManifestFilename).Root.Elements("BoundsEntry")
                .Select(e => BoundsEntry.FromXElement(e)).ToList();
            TextureBounds bounds = this.TextureMetadata.Bounds;

            using (Bitmap source = new Bitmap(textureFilename))
            {
                foreach (InstancePlacementTextureSerialiserOutput output in outputs)
                {
                    // Full paths are compared without case, so a relative or differently cased
                    // collision name still matches; relative names resolve against the current
                    // directory.
                    BoundsEntry entry = entries.FirstOrDefault(e => String.Equals(Path.GetFullPath(e.CollisionFilename),
                        Path.GetFullPath(output.CollisionFilename), StringComparison.OrdinalIgnoreCase));
                    if (entry == null)
                    {
                        this.Log.ErrorCtx(LOG_CTX, "Collision {0} of {1} is not in bounds manifest {2}.",
                            output.CollisionFilename, output.TextureFilename, boundsManifestFilename);
                        return (false);
                    }

                    // Columns run east from the global minimum, rows south from the global maximum.
                    float resolution = bounds.PixelResolution;
                    // Worked example with MinBounds.X -1000, MaxBounds.Y 1000 and resolution 2: an
                    // entry from (-900, 600) to (-699, 800) gives left 50, top 100, width
                    // ceiling(201/2) = 101 and height 100. Floor goes negative for entries west or
                    // north of the texture; Splice clamps those.
                    int left = (int)System.Math.Floor((entry.BoundingBox.Min.X - bounds.MinBounds.X) / resolution);
                    int top = (int)System.Math.Floor((bounds.MaxBounds.Y - entry.BoundingBox.Max.Y) / resolution);
                    int width = (int)System.Math.Ceiling((entry.BoundingBox.Max.X - entry.BoundingBox.Min.X) / resolution);
                    int height = (int)System.Math.Ceiling((entry.BoundingBox.Max.Y - entry.BoundingBox.Min.Y) / resolution);
                    // Zero or inverted extents, for example Max.X equal to Min.X, stop the whole
                    // call here.
                    if (width <= 0 || height <= 0)
                    {
                        this.Log.ErrorCtx(LOG_CTX, "Collision {0} has empty extents in bounds manifest {1}.",
                            output.CollisionFilename, boundsManifestFilename);
                        return (false);
                    }

                    using (Bitmap splice = Splice(source, left, top, width, height))
                    {
                        // The full path comes first, so a bare file name still yields a folder to
                        // create.
                        String directory = Path.GetDirectoryName(Path.GetFullPath(output.TextureFilename));
                        if (!System.IO.Directory.Exists(directory))
                            System.IO.Directory.CreateDirectory(directory);
                        // The format follows the output's extension, so "x.jpg" is saved as JPEG.
                        splice.Save(output.TextureFilename, GetImageFormat(output.TextureFilename));
                    }
                    this.Log.MessageCtx(LOG_CTX, "Wrote {0} ({1}x{2} from {3},{4}).", output.TextureFilename, width, height, left, top);
                }
            }
            return (true);
        }

        /// <summary>
        /// Copies a rectangle of the source's pixels as they are; pixels past the source's
        /// edges stay transparent.
        /// </summary>
        private static Bitmap Splice(Bitmap source, int left, int top, int width, int height)
        {
            // Every pixel starts at zero, which is transparent; only the overlap is written over.
            Bitmap splice = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            // The overlap of the requested rectangle with the source. With left -10, width 100 and
            // a 1000 pixel wide source, x0 is 0 and x1 is 90, and those 90 columns land at column
            // 10 of the splice.
            int x0 = System.Math.Max(0, left);
            int y0 = System.Math.Max(0, top);
            int x1 = System.Math.Min(source.Width, left + width);
            int y1 = System.Math.Min(source.Height, top + height);
            // With no overlap at all, the fully transparent bitmap is returned.
            if (x1 <= x0 || y1 <= y0)
                return (splice);

            Rectangle sourceRect = new Rectangle(x0, y0, x1 - x0, y1 - y0);
            // Only the overlap is locked, so Scan0 points at pixel (x0, y0); asking for 32bpp ARGB
            // converts sources held in other pixel formats.
            BitmapData sourceData = source.LockBits(sourceRect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            BitmapData spliceData = splice.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            try
            {
                // 4 bytes per pixel in 32bpp ARGB.
                byte[] row = new byte[sourceRect.Width * 4];
                for (int y = 0; y < sourceRect.Height; ++y)
                {
                    // Rows are reached by Stride, which can exceed width times 4 by padding, never
                    // by the width alone.
                    Marshal.Copy(IntPtr.Add(sourceData.Scan0, y * sourceData.Stride), row, 0, row.Length);
                    // Destination row y0 - top + y and byte offset (x0 - left) * 4 undo the
                    // clamping, placing the copied pixels where they sit in the requested
                    // rectangle.
                    IntPtr target = IntPtr.Add(spliceData.Scan0, (y0 - top + y) * spliceData.Stride + (x0 - left) * 4);
                    Marshal.Copy(row, 0, target, row.Length);
                }
            }
            finally
            {
                // Both locks are released even if a copy throws.
                source.UnlockBits(sourceData);
                splice.UnlockBits(spliceData);
            }
            return (splice);
        }

        private static ImageFormat GetImageFormat(String filename)
        {
            // The extension is compared without case. Anything else, including no extension, gives
            // PNG, so "a.TGA" is written as PNG under that name.
            switch (Path.GetExtension(filename).ToLowerInvariant())
            {
                case ".bmp": return (ImageFormat.Bmp);
                case ".tif":
                case ".tiff": return (ImageFormat.Tiff);
                case ".jpg":
                case ".jpeg": return (ImageFormat.Jpeg);
                default: return (ImageFormat.Png);
            }
        }
    }
}
