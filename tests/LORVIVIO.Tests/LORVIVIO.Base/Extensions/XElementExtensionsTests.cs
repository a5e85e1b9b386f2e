/*
 * Reads values out of a parsed configuration element and converts them to the requested type. A
 * missing element or attribute falls back to the given default, but text that cannot be converted
 * throws. Also covers the case-insensitive Replace and Contains string overloads.
 */
using System;
using System.Xml.Linq;
using LORVIVIO.Base.Extensions;
using Xunit;

namespace LORVIVIO.Tests.Base.Extensions
{
    /// <summary>
    /// Typed reads of configuration XML, and the string helpers the configuration uses.
    /// </summary>
    public class XElementExtensionsTests
    {
        [Fact]
        public void ReadsTypedValuesWithDefaults()
        {
            XElement app = XElement.Parse("<Application><Name> Tool </Name><DaysToShowNewNews> 7 </DaysToShowNewNews><Ratio>0.5</Ratio><CreateShortcut value=\"True\" /></Application>");

            // String reads return the element text untouched, keeping its surrounding spaces.
            Assert.Equal(" Tool ", app.GetSubElementValue<String>("Name"));
            // Numeric conversion tolerates the padding around " 7 ", and the default of 14 is not
            // used.
            Assert.Equal(7, app.GetSubElementValue<int>("DaysToShowNewNews", 14));
            Assert.Equal(0.5, app.GetSubElementValue<double>("Ratio", 0.0));
            Assert.Equal(14, app.GetSubElementValue<int>("Missing", 14));
            Assert.True(app.Element("CreateShortcut").GetAttributeValue<bool>("value", false));
            // Element("Missing") returns null, so the extension method is called on null and must
            // return the default.
            Assert.False(app.Element("Missing").GetAttributeValue<bool>("value", false));
            // An element that is present but holds non-numeric text throws instead of falling back
            // to the default.
            Assert.Throws<FormatException>(() => app.GetSubElementValue<int>("Name", 0));
        }

        [Fact]
        public void ReplacesAndFindsIgnoringCase()
        {
            Assert.Equal("x:/tools/bin", "$(TOOLSROOT)/bin".Replace("$(toolsroot)", "x:/tools", StringComparison.OrdinalIgnoreCase));
            // Every match is replaced, whatever its case: both "X" and "x" become "-".
            Assert.Equal("a-b-", "aXbx".Replace("x", "-", StringComparison.OrdinalIgnoreCase));
            Assert.True(@"C:\Tools\Bin\app.exe".Contains(@"tools\bin", StringComparison.OrdinalIgnoreCase));
        }
    }
}
