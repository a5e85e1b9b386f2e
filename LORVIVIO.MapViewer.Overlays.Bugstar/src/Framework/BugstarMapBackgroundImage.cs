using System.Windows;
using System.Windows.Media;
using LORVIVIO.Interop.Bugstar.Game;

namespace LORVIVIO.MapViewer.Overlays.Bugstar
{
    /// <summary>
    /// A map of the selected bug tracker project as background image, with its grids.
    /// </summary>
    public class BugstarMapBackgroundImage : MapBackgroundImage
    {
        #region Constructor
        public BugstarMapBackgroundImage(Map map)
            : base(map.Name, new Rect(new Point(map.LowerLeft.X, map.LowerLeft.Y), new Point(map.UpperRight.X, map.UpperRight.Y)))
        {
            this.Map = map;
        }
        #endregion // Constructor

        #region Properties
        public override ImageSource Image
        {
            get { return this.Map.Image; }
        }

        public Map Map { get; private set; }
        #endregion // Properties
    } // LORVIVIO.MapViewer.Overlays.Bugstar.BugstarMapBackgroundImage {Class}
} // LORVIVIO.MapViewer.Overlays.Bugstar {Namespace}
