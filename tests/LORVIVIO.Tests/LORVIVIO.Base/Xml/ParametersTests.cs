/*
 * Tests Parameters.Load and Parameters.Save on parameter XML written to a fresh temporary folder:
 * scalars and Array elements are loaded into a dictionary, saved and loaded again. Each test
 * deletes its folder in finally, and the float test also restores the current culture there.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using LORVIVIO.Base.Xml;
using Xunit;

namespace LORVIVIO.Tests.Base.Xml
{
    /// <summary>
    /// Parameter files with scalar parameters and arrays.
    /// </summary>
    public class ParametersTests
    {
        /// <summary>
        /// With the third Load argument true, keys come back lowercased, so "Error Regex" becomes
        /// "error regex", arrays included; a save and a plain reload keep those lowercased keys.
        /// </summary>
        [Fact]
        public void ArraysFollowKeysToLowerAndSurviveASave()
        {
            String root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            try
            {
                String filename = Path.Combine(root, "processor.xml");
                File.WriteAllText(filename,
                    "<Parameters>\n" +
                    "  <Parameter name=\"Error Regex\" type=\"string\" value=\": error\" />\n" +
                    "  <Array name=\"BuildEnvironment\" type=\"string\">\n" +
                    "    <Parameter value=\"BRANCH=dev\" />\n" +
                    "  </Array>\n" +
                    "</Parameters>\n");

                IDictionary<String, Object> parameters = new Dictionary<String, Object>();
                Assert.True(Parameters.Load(filename, ref parameters, true));
                Assert.Equal(": error", parameters["error regex"]);
                // An array comes back as an IList<Object> of its elements' values.
                Assert.Equal(new Object[] { "BRANCH=dev" }, (IList<Object>)parameters["buildenvironment"]);

                String saved = Path.Combine(root, "saved.xml");
                Parameters.Save(saved, parameters);
                IDictionary<String, Object> reloaded = new Dictionary<String, Object>();
                Assert.True(Parameters.Load(saved, ref reloaded));
                Assert.Equal(": error", reloaded["error regex"]);
                Assert.Equal(new Object[] { "BRANCH=dev" }, (IList<Object>)reloaded["buildenvironment"]);
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        /// <summary>
        /// Under de-DE, whose decimal separator is a comma, "0.25" must still load as 0.25f, and
        /// Save must write a value that the invariant culture reads back as 0.25f.
        /// </summary>
        [Fact]
        public void FloatsWithDotDecimalsAreReadAndSavedAlikeInACommaDecimalCulture()
        {
            String root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            // Kept so that finally can restore the thread's culture for later tests.
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                String filename = Path.Combine(root, "processor.xml");
                File.WriteAllText(filename, "<Parameters><Parameter name=\"Scale\" type=\"float\" value=\"0.25\" /></Parameters>");

                IDictionary<String, Object> parameters = new Dictionary<String, Object>();
                Assert.True(Parameters.Load(filename, ref parameters));
                // Without the lowercase flag, the key keeps its written case, "Scale".
                Assert.Equal(0.25f, parameters["Scale"]);

                String saved = Path.Combine(root, "saved.xml");
                Parameters.Save(saved, parameters);
                // Switching culture before the reload checks that the saved text itself does not
                // depend on culture.
                CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
                IDictionary<String, Object> reloaded = new Dictionary<String, Object>();
                Assert.True(Parameters.Load(saved, ref reloaded));
                Assert.Equal(0.25f, reloaded["Scale"]);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
                Directory.Delete(root, true);
            }
        }
    }
}
