using System;
using System.IO;
using LORVIVIO.MapViewer.Overlays;
using LORVIVIO.MapViewer.Overlays.Bugstar.Descriptions;
using Xunit;

namespace LORVIVIO.Tests.MapViewerOverlays
{
    /// <summary>
    /// Overlay templates name the kind of overlay by its description's id; the map viewer opens them through
    /// the descriptions its plug-ins export.
    /// </summary>
    public class OverlayTemplateTests
    {
        [Fact]
        public void OpenTemplate_UnknownDescription_IsAFormatError()
        {
            string path = Path.Combine(Path.GetTempPath(), "overlay_" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(path, "<OverlayTemplate Description=\"" + Guid.NewGuid() + "\"><Project>1</Project></OverlayTemplate>");
            try
            {
                IOverlayDescription[] descriptions = { new BugsInSearchDescription(), new BugstarContainersDescription() };
                OverlayTemplateFormatException ex = Assert.Throws<OverlayTemplateFormatException>(
                    () => Overlay.OpenTemplate(path, descriptions, null, null, null));
                Assert.Equal("Description", ex.ElementName);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
