using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using System.Xml.XPath;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Math;
using LORVIVIO.Base.Net;
using LORVIVIO.Interop.Bugstar.Common;
using LORVIVIO.Interop.Bugstar.Organisation;

namespace LORVIVIO.Interop.Bugstar.Game
{

    /// <summary>
    /// Information about an in-game map.
    /// </summary>
    public class Map : BugstarObject
    {
        #region Constants
        /// <summary>
        /// Log context.
        /// </summary>
        private const String LogCtx = "Bugstar:Map";
        #endregion // Constants

        #region Properties
        /// <summary>
        /// Map description.
        /// </summary>
        public String Description { get; protected set; }

        /// <summary>
        /// List of all map grid subdivisions.
        /// </summary>
        public MapGrid[] Grids
        {
            // Each read of this property runs a fresh synchronous server query and builds a new
            // array; cache the result rather than reading it in a loop.
            get { return GetGridList().ToArray(); }
        }

        /// <summary>
        /// Map background image.
        /// </summary>
        public BitmapImage Image
        {
            get
            {
                // An ImageAttachmentId of zero means the map has no image, so this returns null
                // without downloading. A failed download is not cached and is retried on the next
                // read.
                if (null == _image && 0 != ImageAttachmentId)
                {
                    _image = GetBackgroundImage();
                }
                return (_image);
            }
        }
        private BitmapImage _image;

        /// <summary>
        /// Image attachment ID.
        /// </summary>
        public UInt32 ImageAttachmentId { get; protected set; }

        /// <summary>
        /// Lower-left map boundary coordinate.
        /// </summary>
        public Vector2f LowerLeft { get; protected set; }

        /// <summary>
        /// Map display name.
        /// </summary>
        public String Name { get; protected set; }

        /// <summary>
        /// Reference to the Bugstar Project that this mapsection belongs to.
        /// </summary>
        public Project Project { get; protected set; }

        /// <summary>
        /// Bugstar Query to query this object.
        /// </summary>
        public override IRestQuery Query
        {
            get
            {
                BugstarQueryBuilder qb = new BugstarQueryBuilder(Project.Query);
                // The same "Maps/{id}" path is built by GetMapById and GetMapByIdAsync; keep them
                // in step if the route changes.
                qb.RelativeQuery = String.Format("{0}/{1}", "Maps", Id);
                return (qb.ToQuery());
            }
        }

        /// <summary>
        /// Upper-right map boundary coordinate.
        /// </summary>
        public Vector2f UpperRight { get; protected set; }
        #endregion // Properties

        #region Constructor
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="project"></param>
        public Map(Project project)
            : base(project.Connection)
        {
            // The project is kept because Query and the image download both go through Project,
            // not only the base connection.
            Project = project;
        }

        /// <summary>
        /// Constructor, deserialising from an XML element.
        /// </summary>
        /// <param name="project"></param>
        /// <param name="xmlElement"></param>
        public Map(Project project, XElement xmlElement)
            : this(project)
        {
            Deserialise(xmlElement);
        }
        #endregion // Constructor

        #region Static Methods
        /// <summary>
        /// Retreive map information by-ID.
        /// </summary>
        /// <param name="project">Project object (for URI infrastructure).</param>
        /// <param name="id">Map identifier.</param>
        /// <returns>Map, or null if it could not be retrieved.</returns>
        public static Map GetMapById(Project project, UInt32 id)
        {
            Map map = null;
            try
            {
                BugstarQueryBuilder qb = new BugstarQueryBuilder(project.Query);
                qb.RelativeQuery = String.Format("{0}/{1}", "Maps", id);
                BugstarQuery query = qb.ToQuery();
                XDocument doc = project.Connection.RunQueryWithXmlResult(query);
                // Only a root element named "map" is accepted; any other root gives a null result
                // rather than an exception.
                XElement mapNode = doc.Element("map");
                if (null != mapNode)
                {
                    map = new Map(project, mapNode);
                }
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ToolExceptionCtx(LogCtx, ex,
                    "Unhandled exception while getting information for map '{0}'.", id);
            }
            return (map);
        }

        /// <summary>
        /// Asynchronously retreive map information by-ID.
        /// </summary>
        /// <param name="project">Project object (for URI infrastructure).</param>
        /// <param name="id">Map identifier.</param>
        /// <returns>Map, or null if it could not be retrieved.</returns>
        public static async Task<Map> GetMapByIdAsync(Project project, UInt32 id)
        {
            Map map = null;
            try
            {
                BugstarQueryBuilder qb = new BugstarQueryBuilder(project.Query);
                qb.RelativeQuery = String.Format("{0}/{1}", "Maps", id);
                BugstarQuery query = qb.ToQuery();
                // ConfigureAwait(false) lets the continuation run off the caller's context; Map
                // construction here does not touch UI objects.
                XDocument doc = await project.Connection.RunQueryWithXmlResultAsync(query).
                    ConfigureAwait(false);
                XElement mapNode = doc.Element("map");
                if (null != mapNode)
                {
                    map = new Map(project, mapNode);
                }
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ToolExceptionCtx(LogCtx, ex,
                    "Unhandled exception while getting information for map '{0}'.", id);
            }
            return (map);
        }
        #endregion // Static Methods

        #region Methods
        /// <summary>
        /// Get a list of all grids within this map (asynchronous).
        /// </summary>
        /// <returns></returns>
        public async Task<List<MapGrid>> GetGridListAsync()
        {
            List<MapGrid> grids = new List<MapGrid>();
            BugstarQueryBuilder qb = new BugstarQueryBuilder(Query);
            qb.RelativeQuery = "Grids";
            BugstarQuery query = qb.ToQuery();
            XDocument doc = await Connection.RunQueryWithXmlResultAsync(query).
                ConfigureAwait(false);
            foreach (XElement element in doc.XPathSelectElements("grids/grid"))
            {
                MapGrid grid = new MapGrid(this, element);
                // Only grids reported as active are kept, so the count can be lower than the
                // number of <grid> elements.
                if (grid.Active)
                    grids.Add(grid);
            }

            return (grids);
        }
        #endregion // Methods

        #region BugstarObject Overrides
        /// <summary>
        /// Deserialise the XML node recieved from Bugstar.
        /// </summary>
        /// <param name="node"></param>
        protected override void Deserialise(XElement node)
        {
            // Base deserialisation runs first so that Id is set before the error messages below
            // use it.
            base.Deserialise(node);

            XElement nameNode = node.Element("name");
            if (null == nameNode)
                throw new ArgumentException(String.Format("Name node missing for map (id: {0}).", Id));
            // Name is read before the other fields because every later error message includes it.
            this.Name = nameNode.Value;

            XElement descNode = node.Element("description");
            if (null == descNode)
                throw new ArgumentException(String.Format("Description node missing for map '{0}' (id: {1}).", Name, Id));
            this.Description = descNode.Value;

            XElement lowerLeftX = node.XPathSelectElement("lowerLeft/x");
            if (null == lowerLeftX)
                throw new ArgumentException(String.Format("Lower-left bound x coordinate node missing for map '{0}' (id: {1}).", Name, Id));
            XElement lowerLeftY = node.XPathSelectElement("lowerLeft/y");
            if (null == lowerLeftY)
                throw new ArgumentException(String.Format("Lower-left bound y coordinate node missing for map '{0}' (id: {1}).", Name, Id));
            // float.Parse uses the invariant culture, so the service data is read with a dot
            // decimal separator whatever the client locale.
            this.LowerLeft = new Vector2f(float.Parse(lowerLeftX.Value, CultureInfo.InvariantCulture),
                float.Parse(lowerLeftY.Value, CultureInfo.InvariantCulture));

            XElement upperRightX = node.XPathSelectElement("upperRight/x");
            if (null == upperRightX)
                throw new ArgumentException(String.Format("Upper-right bound x coordinate node missing for map '{0}' (id: {1}).", Name, Id));
            XElement upperRightY = node.XPathSelectElement("upperRight/y");
            if (null == upperRightY)
                throw new ArgumentException(String.Format("Upper-right bound y coordinate node missing for map '{0}' (id: {1}).", Name, Id));
            this.UpperRight = new Vector2f(float.Parse(upperRightX.Value, CultureInfo.InvariantCulture),
                float.Parse(upperRightY.Value, CultureInfo.InvariantCulture));

            XElement imageIdNode = node.Element("imageId");
            if (null == imageIdNode)
                throw new ArgumentException(String.Format("Image ID node missing for map '{0}' (id: {1}).", Name, Id));
            // UInt32.Parse throws on an empty or negative value, which GetMapById turns into a
            // null map.
            this.ImageAttachmentId = UInt32.Parse(imageIdNode.Value);
        }
        #endregion // BugstarObject Overrides

        #region Private Methods
        /// <summary>
        /// Get a list of all grids within this map (synchronous).
        /// </summary>
        /// <returns></returns>
        private List<MapGrid> GetGridList()
        {
            List<MapGrid> grids = new List<MapGrid>();
            try
            {
                BugstarQueryBuilder qb = new BugstarQueryBuilder(Query);
                qb.RelativeQuery = "Grids";
                BugstarQuery query = qb.ToQuery();
                XDocument doc = Connection.RunQueryWithXmlResult(query);
                foreach (XElement element in doc.XPathSelectElements("grids/grid"))
                {
                    MapGrid grid = new MapGrid(this, element);
                    if (grid.Active)
                        grids.Add(grid);
                }
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ToolExceptionCtx(LogCtx, ex,
                    "Unhandled exception while getting the list of grids for map '{0}' (id: {1}).",
                    this.Name, this.Id);
            }
            
            return (grids);
        }

        /// <summary>
        /// Get background image.
        /// </summary>
        /// <returns></returns>
        private BitmapImage GetBackgroundImage()
        {
            BitmapImage image = null;

            Attachment attachment = new Attachment(Project.Connection, ImageAttachmentId);
            Stream stream = attachment.Download();
            try
            {
                if (null != stream)
                {
                    //Load the downloaded BMP to a JPG stream
                    BitmapImage img = new BitmapImage();
                    img.BeginInit();
                    img.StreamSource = stream;
                    img.EndInit();

                    // The stride follows the bits per pixel of the decoded format; for a
                    // 1024-pixel-wide image at 32 bits per pixel that is 4096 bytes per row.
                    int stride = (img.PixelWidth * img.Format.BitsPerPixel + 7) / 8;
                    byte[] pixels = new byte[stride * img.PixelHeight];
                    img.CopyPixels(pixels, stride, 0);
                    // The pixels are copied into a new source fixed at 96 DPI so the displayed
                    // size depends only on pixel dimensions, not on the source file's DPI.
                    BitmapSource bmpSource = BitmapSource.Create(
                        img.PixelWidth, img.PixelHeight, 96, 96,
                        img.Format, img.Palette, pixels, stride);
                    MemoryStream ms = new MemoryStream();
                    JpegBitmapEncoder jpgEncoder = new JpegBitmapEncoder();
                    jpgEncoder.Frames.Add(BitmapFrame.Create(bmpSource));
                    jpgEncoder.Save(ms);
                    // The memory stream is rewound so the decoder below reads the JPEG from its
                    // start rather than from the end left by Save.
                    ms.Position = 0;

                    //Load the JPG stream to WPF image
                    image = new BitmapImage();
                    image.BeginInit();
                    image.StreamSource = ms;
                    image.EndInit();
                    // Freezing makes the image read-only so it can be used from threads other than
                    // the one that created it, such as a UI thread.
                    image.Freeze();
                }
            }
            finally
            {
                // The download stream is closed whether decoding succeeds or throws; the memory
                // stream stays open because the BitmapImage keeps it as its source.
                if (null != stream)
                    stream.Close();
            }
            return (image);
        }
        #endregion // Private Methods
    }

} // LORVIVIO.Interop.Bugstar.Game namespace
