using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using LORVIVIO.MaxUtils;
using Xunit;

namespace LORVIVIO.Tests.MaxUtils
{
    /// <summary>
    /// Vegetation settings with one category whose 8x8 colour-map tile veg_00_00.png is white but
    /// for the pixel at world (1,1), which carries the colour of definition "bush_01".
    /// </summary>
    public class VegetationDataTests : IDisposable
    {
        private readonly String _folder = Path.Combine(Path.GetTempPath(), "016-vegetation-" + Path.GetRandomFileName());

        public VegetationDataTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            try { Directory.Delete(_folder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        private VegetationData LoadData()
        {
            using (Bitmap tile = new Bitmap(8, 8))
            {
                for (int x = 0; x < 8; ++x)
                    for (int y = 0; y < 8; ++y)
                        tile.SetPixel(x, y, Color.White);
                // Bitmap rows run top down: world (1,1) is row 8 - 1 - 1.
                tile.SetPixel(1, 6, Color.FromArgb(255, 0, 200, 0));
                tile.Save(Path.Combine(_folder, "veg_00_00.png"));
            }
            String settings = Path.Combine(_folder, "vegetation.xml");
            File.WriteAllText(settings,
@"<?xml version=""1.0"" encoding=""utf-8""?>
<VegetationData Version=""1"">
  <TextureFilePrefix>veg_</TextureFilePrefix>
  <SecondLayerDirectory>second</SecondLayerDirectory>
  <TextureExtension>png</TextureExtension>
  <RandomizeScaleAndDensity>false</RandomizeScaleAndDensity>
  <Bounds>
    <MinBounds><X>0</X><Y>0</Y></MinBounds>
    <MaxBounds><X>8</X><Y>8</Y></MaxBounds>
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
            Assert.True(data.LoadTexturesFromBound(0, 0, 4, 4));

            String references = data.DropReferencesOnFace(0, 0, 0, 4, 0, 0, 0, 4, 0);

            // One reference, name,x,y,z, jittered within half a pixel of (1,1) on the face's plane.
            String[] fields = references.Split(',');
            Assert.Equal(4, fields.Length);
            Assert.Equal("bush_01", fields[0]);
            Assert.InRange(float.Parse(fields[1], CultureInfo.CurrentCulture), 0.5f, 1.5f);
            Assert.InRange(float.Parse(fields[2], CultureInfo.CurrentCulture), 0.5f, 1.5f);
            Assert.Equal(0.0f, float.Parse(fields[3], CultureInfo.CurrentCulture));
            Assert.True(data.IsPixelRegistered(1, 1));
            // The face's pixels are registered now, so dropping again places nothing.
            Assert.Null(data.DropReferencesOnFace(0, 0, 0, 4, 0, 0, 0, 4, 0));
        }

        [Fact]
        public void BoundsOutsideTheTilesAreRefused()
        {
            VegetationData data = LoadData();
            Assert.False(data.LoadTexturesFromBound(-20, 0, 4, 4));
            Assert.Equal("Minimum bounds specified is outside of the vegetation boundaries.", data.GetLastError());
        }
    }
}
