/*
 * Checks the content-to-view arithmetic of ZoomTransform with WPF's Point, Vector, Rect and Size
 * values. The asserted numbers fit view = content × scale − offset.
 */
using System.Windows;
using Xunit;

namespace LORVIVIO.Tests.ZoomCanvas
{
    using LORVIVIO.Editor.Controls.ZoomCanvas;

    /// <summary>
    /// The zoom canvas's content-to-view transform: zooming about a point and fitting content
    /// (the control itself is WPF and is not loaded here).
    /// </summary>
    public class ZoomTransformTests
    {
        [Fact]
        public void ZoomAboutAPointKeepsTheContentUnderItInPlace()
        {
            Point offset = new Point(10.0, 20.0);
            Point mouse = new Point(100.0, 50.0);
            // At scale 1 with offset (10, 20), the view point (100, 50) lies over content (110,
            // 70).
            Point content = ZoomTransform.ToContent(mouse, new Vector(1.0, 1.0), offset);

            // Zooming to scale 2 about that view point gives offset (220 − 100, 140 − 50) = (120,
            // 90), which maps content (110, 70) back to (100, 50).
            Point zoomed = ZoomTransform.ZoomAbout(offset, new Vector(1.0, 1.0), new Vector(2.0, 2.0), mouse);

            Assert.Equal(new Point(110.0, 70.0), content);
            Assert.Equal(new Point(120.0, 90.0), zoomed);
            Assert.Equal(mouse, ZoomTransform.ToView(content, new Vector(2.0, 2.0), zoomed));
        }

        [Theory]
        [InlineData(ZoomExtentsMode.HorizontalAndVertical, ScaleMode.Uniform, 2.4, 2.4)]
        [InlineData(ZoomExtentsMode.HorizontalAndVertical, ScaleMode.NonUniform, 2.4, 4.8)]
        [InlineData(ZoomExtentsMode.Vertical, ScaleMode.Uniform, 4.8, 4.8)]
        [InlineData(ZoomExtentsMode.Outer, ScaleMode.Uniform, 4.8, 4.8)]
        [InlineData(ZoomExtentsMode.Inner, ScaleMode.NonUniform, 2.4, 2.4)]
        public void FitExtentsScalesByTheChosenDimensionsAndCentresTheContent(
            ZoomExtentsMode mode, ScaleMode scaleMode, double scaleX, double scaleY)
        {
            // Fitting the 200 by 100 extent into 480 by 480 needs scale 2.4 horizontally and 4.8
            // vertically. HorizontalAndVertical keeps both with NonUniform and the smaller with
            // Uniform. Inner takes the smaller for both axes even with NonUniform, while Vertical
            // and Outer take 4.8.
            Rect extent = new Rect(0.0, 0.0, 200.0, 100.0);
            Size view = new Size(480.0, 480.0);

            Vector scale;
            Point offset;
            Assert.True(ZoomTransform.FitExtents(extent, view, mode, scaleMode, out scale, out offset));

            // The comparison uses nine decimal places because 480 / 200 is not exact in binary
            // floating point.
            Assert.Equal(scaleX, scale.X, 9);
            Assert.Equal(scaleY, scale.Y, 9);
            // The extent's centre (100, 50) must land in the middle of the view. At scale 2.4 that
            // needs offset (0, −120).
            Point centre = ZoomTransform.ToView(new Point(100.0, 50.0), scale, offset);
            Assert.Equal(240.0, centre.X, 9);
            Assert.Equal(240.0, centre.Y, 9);
        }

        [Fact]
        public void FitExtentsOfNoContentLeavesTheIdentity()
        {
            Vector scale;
            Point offset;
            // An empty extent gives nothing to fit, so the call returns false and leaves the scale
            // at one.
            Assert.False(ZoomTransform.FitExtents(Rect.Empty, new Size(480.0, 480.0),
                ZoomExtentsMode.Inner, ScaleMode.Uniform, out scale, out offset));
            Assert.Equal(new Vector(1.0, 1.0), scale);
        }
    }
}
