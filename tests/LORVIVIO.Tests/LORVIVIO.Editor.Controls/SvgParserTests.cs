using System;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using LORVIVIO.Editor.UI.Media.Imaging;
using Xunit;

namespace LORVIVIO.Tests.EditorControls
{
    /// <summary>
    /// The style attribute of an SVG element, as the SVG icon parser reads it.
    /// </summary>
    public class SvgParserTests
    {
        [Fact]
        public void StyleValueAfterASpaceIsReadWithoutTheSpace()
        {
            // "fill: #ff0000" is how most editors write a style. The parser's shapes and brushes
            // are WPF types that the test run cannot load, so the style reader they share is made
            // by reflection.
            Type styleType = typeof(SvgParser).GetNestedType("Style", BindingFlags.NonPublic);
            object style = Activator.CreateInstance(
                styleType,
                new object[] { new XElement("path", new XAttribute("style", "fill: #ff0000; opacity: 0.5")) });
            object[] arguments = { "fill", null };

            Assert.True((bool)styleType.GetMethod("GetStyleValue").Invoke(style, arguments));
            Assert.Equal("#ff0000", (string)arguments[1]);
        }

        [Fact]
        public void OpacityIsReadWithADotUnderACultureWithDecimalCommas()
        {
            // SVG writes its numbers with a dot, whatever the culture of the machine showing it.
            Type styleType = typeof(SvgParser).GetNestedType("Style", BindingFlags.NonPublic);
            object style = Activator.CreateInstance(
                styleType,
                new object[] { new XElement("path", new XAttribute("style", "fill:#ff0000;opacity:0.5")) });
            MethodInfo getOpacity = typeof(SvgParser).GetMethod("GetOpacity", BindingFlags.NonPublic | BindingFlags.Static);
            CultureInfo previous = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(0.5, (double)getOpacity.Invoke(null, new object[] { style }));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = previous;
            }
        }
    }
}
