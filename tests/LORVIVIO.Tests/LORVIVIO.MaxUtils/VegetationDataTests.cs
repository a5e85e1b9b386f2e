/*
 * Exercises vegetation placement from colour-map tiles. LoadData writes an 8 x 8 PNG tile and a
 * settings XML into a per-test temp folder and loads them. Most tests then load the tiles covering
 * a bound before dropping references on triangles or listing pixels. Dropping registers the pixels
 * it used, so later drops and pixel lists depend on earlier calls. Failures come back as false,
 * with a message from GetLastError.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using LORVIVIO.Base.Math;
using LORVIVIO.MaxUtils;
using Xunit;

namespace LORVIVIO.Tests.MaxUtils
{
    /// <summary>
    /// Vegetation settings with one category whose 8x8 colour-map tile (veg_00_00.png unless
    /// named) is white but for its pixel (1,1), which carries the colour of definition "bush_01".
    /// </summary>
    public class VegetationDataTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets a new random folder, which Dispose removes while ignoring delete
        /// failures.
        /// </summary>
        private readonly String _folder = Path.Combine(Path.GetTempPath(), "016-vegetation-" + Path.GetRandomFileName());

        public VegetationDataTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            try { Directory.Delete(_folder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        /// <summary>
        /// With TextureSize 8 and PixelResolution 1, a tile covers 8 world units, so maxX 8 means
        /// one tile along X and 24 means three.
        /// </summary>
        private VegetationData LoadData(String tileName = "veg_00_00.png", int maxX = 8)
        {
            using (Bitmap tile = new Bitmap(8, 8))
            {
                // Only the one pixel set below carries a definition's colour; the white pixels
                // carry none.
                for (int x = 0; x < 8; ++x)
                    for (int y = 0; y < 8; ++y)
                        tile.SetPixel(x, y, Color.White);
                // Bitmap rows run top down: world (1,1) is row 8 - 1 - 1.
                tile.SetPixel(1, 6, Color.FromArgb(255, 0, 200, 0));
                tile.Save(Path.Combine(_folder, tileName));
            }
            String settings = Path.Combine(_folder, "vegetation.xml");
            // The category is named grass but the definition asks for GRASS, so the tests pass
            // only if categories match regardless of case. TexturePath points at the folder
            // holding the tile.
            File.WriteAllText(settings,
@"<?xml version=""1.0"" encoding=""utf-8""?>
<VegetationData Version=""1"">
  <TextureFilePrefix>veg_</TextureFilePrefix>
  <SecondLayerDirectory>second</SecondLayerDirectory>
  <TextureExtension>png</TextureExtension>
  <RandomizeScaleAndDensity>false</RandomizeScaleAndDensity>
  <Bounds>
    <MinBounds><X>0</X><Y>0</Y></MinBounds>
    <MaxBounds><X>" + maxX + @"</X><Y>8</Y></MaxBounds>
    <TextureSize>8</TextureSize>
    <PixelResolution>1</PixelResolution>
  </Bounds>
  <Categories><Category Name=""grass""><DropType>reference</DropType><TexturePath>" + _folder + @"</TexturePath></Category></Categories>
  <Definitions><Definition Name=""bush_01""><Category>GRASS</Category><Color Red=""0"" Green=""200"" Blue=""0"" /></Definition></Definitions>
</VegetationData>");
            return VegetationData.Load(settings);
        }

        [Fact]
        public void ReferencesAreDroppedOnceOnTheDefinitionsPixelsOfAFace()
        {
            VegetationData data = LoadData();
            Assert.Equal(new[] { "grass" }, data.GetCategories());
            // Loads the tile covering world 0 to 4 in X and Y, which the drop below reads.
            Assert.True(data.LoadTexturesFromBound(0, 0, 4, 4));

            // The nine values are three vertices, (0,0,0), (4,0,0) and (0,4,0). Together they form
            // a triangle in the z = 0 plane that covers pixel (1,1), since 1 + 1 < 4.
            String references = data.DropReferencesOnFace(0, 0, 0, 4, 0, 0, 0, 4, 0);

            // One reference, name,x,y,z, jittered within half a pixel of (1,1) on the face's plane.
            String[] fields = references.Split(',');
            // Four comma-separated fields mean exactly one reference was written.
            Assert.Equal(4, fields.Length);
            Assert.Equal("bush_01", fields[0]);
            Assert.InRange(float.Parse(fields[1], CultureInfo.CurrentCulture), 0.5f, 1.5f);
            Assert.InRange(float.Parse(fields[2], CultureInfo.CurrentCulture), 0.5f, 1.5f);
            // Z is exactly 0 because all three vertices lie at z = 0.
            Assert.Equal(0.0f, float.Parse(fields[3], CultureInfo.CurrentCulture));
            Assert.True(data.IsPixelRegistered(1, 1));
            // The face's pixels are registered now, so dropping again places nothing.
            Assert.Null(data.DropReferencesOnFace(0, 0, 0, 4, 0, 0, 0, 4, 0));
        }

        [Fact]
        public void ReferencesAreDroppedOnAPixelInLineWithAVertexOfTheFace()
        {
            VegetationData data = LoadData();
            Assert.True(data.LoadTexturesFromBound(0, 0, 4, 4));

            // The face's vertex (0,1) lies on the row of the definition's pixel (1,1), to its left.
            String references = data.DropReferencesOnFace(0, 1, 0, 3, 0, 0, 3, 3, 0);

            // At x = 1 the triangle (0,1), (3,0), (3,3) spans y ≈ 0.67 to 1.67, so pixel (1,1)
            // lies inside it.
            Assert.NotNull(references);
            Assert.Equal("bush_01", references.Split(',')[0]);
        }

        [Fact]
        public void PixelInfoLoadsItsTileWhenNoneIsLoaded()
        {
            VegetationData data = LoadData();

            // No LoadTexturesFromBound call comes first, so GetPixelInfo loads the tile for (1,1)
            // itself.
            Assert.Contains("Definition: bush_01", data.GetPixelInfo(1, 1));
        }

        [Fact]
        public void UnregisteredPixelsAreFoundInATileAwayFromTheOriginOfWideBounds()
        {
            // Bounds three tiles wide and one high; the definition's pixel is at world (17,1) in
            // the third tile.
            VegetationData data = LoadData("veg_00_02.png", 24);
            // X from 16 to 24 is the third tile, veg_00_02, so the second number in the name
            // counts tiles along X.
            Assert.True(data.LoadTexturesFromBound(16, 0, 20, 4));

            // White pixels carry no definition and nothing has been dropped yet, so (17,1) is the
            // only pixel listed.
            Vector2f pixel = Assert.Single(data.GetUnregisteredPixels(16, 0, 20, 4));
            Assert.Equal(17.0f, pixel.X);
            Assert.Equal(1.0f, pixel.Y);
        }

        [Fact]
        public void BoundsOutsideTheTilesAreRefused()
        {
            VegetationData data = LoadData();
            // A minimum X of -20 lies below the bounds' minimum of 0.
            Assert.False(data.LoadTexturesFromBound(-20, 0, 4, 4));
            Assert.Equal("Minimum bounds specified is outside of the vegetation boundaries.", data.GetLastError());
        }
    }
}
