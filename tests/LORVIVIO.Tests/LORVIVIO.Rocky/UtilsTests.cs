/*
 * Sets the game camera's heading and pitch through Rocky's Utils over the shared RAG proxy, then
 * polls until the value comes back. One test runs in the current culture, and the other issues the
 * set while the thread culture writes decimals with a comma. Both read back through
 * GameGetCameraRotation and compare the rotation's text form.
 */
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using LORVIVIO.Rocky;
using LORVIVIO.Tests.RagClients;
using Xunit;

namespace LORVIVIO.Tests.RockyUtils
{
    /// <summary>
    /// In the RagProxy collection, so these tests never run at the same time as the widget client
    /// tests against the same proxy and its static Address.
    /// </summary>
    [Collection("RagProxy")]
    public class UtilsTests
    {
        [Fact]
        public void CameraRotationSetIsReadBackFromTheGame()
        {
            Utils.GameSetCameraRotation(RagProxyFixture.Address, new Utils.CamRotation() { Heading = 90.5, Pitch = -12.25 });

            // The setter does not wait for the game, so the rotation is read until it arrives.
            Utils.CamRotation rotation = null;
            Stopwatch watch = Stopwatch.StartNew();
            // Polls every 50 ms for up to 5 seconds and stops as soon as the heading matches.
            while ((rotation == null || rotation.Heading != 90.5) && watch.ElapsedMilliseconds < 5000)
            {
                Thread.Sleep(50);
                rotation = Utils.GameGetCameraRotation(RagProxyFixture.Address).Result;
            }

            // ToString prints heading then pitch in parentheses, so this checks both values at
            // once.
            Assert.Equal("(90.5, -12.25)", rotation.ToString());
        }

        [Fact]
        public void CameraRotationIsSentWithADecimalPointWhereTheCultureUsesAComma()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // de-DE formats 10.5 as "10,5", so a request built with culture-dependent formatting
            // would carry a comma.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // The request is built before the setter first waits.
                Utils.GameSetCameraRotation(RagProxyFixture.Address, new Utils.CamRotation() { Heading = 10.5, Pitch = 2.5 });
            }
            finally
            {
                // Restoring in finally keeps later tests on this thread in their own culture even
                // when the call throws.
                Thread.CurrentThread.CurrentCulture = culture;
            }

            Utils.CamRotation rotation = null;
            Stopwatch watch = Stopwatch.StartNew();
            while ((rotation == null || rotation.Heading != 10.5) && watch.ElapsedMilliseconds < 5000)
            {
                Thread.Sleep(50);
                rotation = Utils.GameGetCameraRotation(RagProxyFixture.Address).Result;
            }

            // Reading back exactly 10.5 and 2.5 shows the values were sent with a decimal point.
            Assert.Equal("(10.5, 2.5)", rotation.ToString());
        }
    }
}
