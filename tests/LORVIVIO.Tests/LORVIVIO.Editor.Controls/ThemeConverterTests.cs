using System;
using System.Reflection;
using LORVIVIO.Editor.UI.Media;
using Xunit;

namespace LORVIVIO.Tests.EditorControls
{
    /// <summary>
    /// Icon pixels converted for a dark background.
    /// </summary>
    public class ThemeConverterTests
    {
        [Fact]
        public void OrangeKeepsMoreLightnessThanBlueOnADarkBackground()
        {
            // Two pixels of equal saturation and lightness, in blue, green, red, alpha order: an
            // orange at a hue of 37 degrees and a blue. On a dark background saturated colours near
            // that orange hue are mapped lighter than the others.
            byte[] orange = { 20, 121, 184, 255 };
            byte[] blue = { 184, 75, 20, 255 };
            IconThemeBackground background = IconThemeBackground.FromRGB(0x25, 0x25, 0x26);

            ConvertPixels(orange, background);
            ConvertPixels(blue, background);

            Assert.True(
                Lightness(orange) > Lightness(blue) + 0.05,
                "orange " + Lightness(orange) + ", blue " + Lightness(blue));
        }

        private static void ConvertPixels(byte[] pixels, IconThemeBackground background)
        {
            // The brush overload names a WPF type that the test run cannot load, so the pixel
            // overload is called by reflection.
            foreach (MethodInfo method in typeof(ThemeConverter).GetMethods(BindingFlags.Public | BindingFlags.Static))
            {
                ParameterInfo[] parameters;
                try
                {
                    parameters = method.GetParameters();
                }
                catch (Exception)
                {
                    continue;
                }

                if (method.Name == "Convert" && parameters[0].ParameterType == typeof(byte[]))
                {
                    method.Invoke(null, new object[] { pixels, background });
                    return;
                }
            }

            throw new MissingMethodException("ThemeConverter", "Convert");
        }

        private static double Lightness(byte[] bgra)
        {
            int max = System.Math.Max(System.Math.Max(bgra[0], bgra[1]), bgra[2]);
            int min = System.Math.Min(System.Math.Min(bgra[0], bgra[1]), bgra[2]);
            return (max + min) / 510.0;
        }
    }
}
