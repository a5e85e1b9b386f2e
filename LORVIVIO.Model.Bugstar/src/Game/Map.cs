/*
 * Models one map of a Bugstar project and loads it from the service's XML. GetMapById builds a
 * maps/{id} query under the project's query, parses the /map root through Deserialise, and returns
 * null after logging if anything fails. A loaded map then acts as the parent for further requests.
 * Grids fetches the map's grid list under this map's own Query on every access and keeps only
 * active grids. Image downloads the background attachment on first use, re-encodes it in memory
 * and caches it. Both of these paths rely on Deserialise having already set Name and
 * ImageAttachmentId.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Media.Imaging;
using System.Xml;
using LORVIVIO.Base.Math;
using LORVIVIO.Base.Net;
using LORVIVIO.Model.Bugstar.Common;
using LORVIVIO.Model.Bugstar.Organisation;

namespace LORVIVIO.Model.Bugstar.Game
{
    /// <summary>
    /// Map class.
    /// </summary>
    public class Map : BugstarObject
    {
        private static readonly string LOG_CTX = "Bugstar:Map";
        /// <summary>
        /// Cache for Image. It is null until the first successful load. It stays null when there is
        /// no attachment or the download yields no stream, so a later access tries again.
        /// </summary>
        private BitmapImage m_image;
        #region Properties
        /// <summary>
        /// REST query for this object.
        /// This is no stored because it forms a string each time and no GC is 
        /// normally wanted for that.
        /// </summary>
        public override IRestQuery Query
        {
            get
            {
                // Built anew on each call by appending maps/{Id} to the project's query, so the
                // map's URL nests under its project's URL.
                BugstarQueryBuilder qb = 
                    new BugstarQueryBuilder(Connection.Config, Project.Query);
                qb.RelativeQuery = String.Format("{0}/{1}", Commands.BUGSTAR_MAPS, Id);
                return qb.ToQuery();
            }
        }

        public Project Project
        {
            get;
            protected set;
        }

        public String Name
        {
            get;
            protected set;
        }

        public Vector2f LowerLeft
        {
            get;
            protected set;
        }

        public Vector2f UpperRight
        {
            get;
            protected set;
        }

        public String Description
        {
            get;
            protected set;
        }

        public MapGrid[] Grids
        {
            get
            {
                // There is no caching: every read of Grids issues a fresh request and copies the
                // list into a new array, so a caller that iterates more than once should keep the
                // result.
                return (GetGridList().ToArray());
            }
        }

        public BitmapImage Image 
        { 
            get
            {
                // An ImageAttachmentId of 0 is taken as no image, so the getter returns null
                // without making a request. Download and decode errors are not caught here and
                // reach the caller.
                if (m_image == null && ImageAttachmentId != 0)
                    m_image = GetBackgroundImage();

                return (m_image);
            }
        }

        public UInt32 ImageAttachmentId 
        { 
            get; 
            protected set; 
        }
        #endregion

        #region Constructor(s)
        /// <summary>
        /// Constructor
        /// </summary>
        public Map(Project project)
            : base(project.Connection)
        {
            this.Project = project;
        }
        #endregion

        #region Controller Methods
        /// <summary>
        /// Deserialise map data from XmlNode.
        /// </summary>
        public override void Deserialise(XmlNode node)
        {
            base.Deserialise(node);

            // Name is read before the other fields so each later error message can include it.
            // Name, description, both bound corners and imageId are all required, and a missing
            // one throws ArgumentException. Text that is not a number makes the Parse calls throw
            // FormatException.
            XmlNode nameNode = node.SelectSingleNode("name");
            if (nameNode == null)
                throw new ArgumentException(String.Format("Name node missing for map (id: {0}).", Id));
            this.Name = nameNode.InnerText;

            XmlNode descNode = node.SelectSingleNode("description");
            if (descNode == null)
                throw new ArgumentException(String.Format("Description node missing for map '{0}' (id: {1}).", 
                    Name, Id));
            this.Description = descNode.InnerText;

            XmlNode lowerLeftXNode = node.SelectSingleNode("lowerLeft/x");
            if (lowerLeftXNode == null)
                throw new ArgumentException(String.Format("Lower-left bound x coordinate node missing for map '{0}' (id: {1}).",
                    Name, Id));
            XmlNode lowerLeftYNode = node.SelectSingleNode("lowerLeft/y");
            if (lowerLeftYNode == null)
                throw new ArgumentException(String.Format("Lower-left bound y coordinate node missing for map '{0}' (id: {1}).",
                    Name, Id));
            // float.Parse uses the invariant culture, so the service data is read with a dot
            // decimal separator whatever the client locale.
            this.LowerLeft = new Vector2f(float.Parse(lowerLeftXNode.InnerText, CultureInfo.InvariantCulture), float.Parse(lowerLeftYNode.InnerText, CultureInfo.InvariantCulture));

            XmlNode upperRightXNode = node.SelectSingleNode("upperRight/x");
            if (upperRightXNode == null)
                throw new ArgumentException(String.Format("Upper-right bound x coordinate node missing for map '{0}' (id: {1}).",
                    Name, Id));
            XmlNode upperRightYNode = node.SelectSingleNode("upperRight/y");
            if (upperRightYNode == null)
                throw new ArgumentException(String.Format("Upper-right bound y coordinate node missing for map '{0}' (id: {1}).",
                    Name, Id));
            this.UpperRight = new Vector2f(float.Parse(upperRightXNode.InnerText, CultureInfo.InvariantCulture), float.Parse(upperRightYNode.InnerText, CultureInfo.InvariantCulture));

            XmlNode imageIdNode = node.SelectSingleNode("imageId");
            if (imageIdNode == null)
                throw new ArgumentException(String.Format("Image ID node missing for map '{0}' (id: {1}).",
                    Name, Id));
            // A value of 0 here leaves Image null, because the Image getter only downloads for a
            // non-zero attachment id.
            this.ImageAttachmentId = UInt32.Parse(imageIdNode.InnerText);
        }

        /// <summary>
        /// Static method to retrieve a single map by its id
        /// </summary>
        public static Map GetMapById(Project project, UInt32 id)
        {
            // Returns null when the connection yields no stream, when the document has no /map
            // root, or when any step throws. Exceptions, including the ArgumentException from a
            // missing required element, are logged under LOG_CTX rather than raised.
            Map map = null;
            try
            {
                // The query is built from the project because no Map instance exists yet. It
                // produces the same maps/{id} path as the Query property.
                BugstarQueryBuilder qb =
                    new BugstarQueryBuilder(project.Connection.Config, project.Query);
                qb.RelativeQuery = String.Format("{0}/{1}", Commands.BUGSTAR_MAPS, id);
                BugstarQuery query = qb.ToQuery();
                using (Stream httpStream = project.Connection.RunQuery(query))
                {
                    if (null != httpStream)
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.Load(httpStream);
                        
                        XmlNode node = doc.SelectSingleNode("/map");
                       
                        if (node != null)
                        {
                            map = new Map(project);
                            map.Deserialise(node);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ExceptionCtx(LOG_CTX, ex,
                    "Unhandled exception while getting information for map '{0}'.", id);
            }
            return map;
        }

        #endregion // Controller Methods
   
        #region Private Methods
        /// <summary>
        /// Retrieve list of grids assigned to this map from Bugstar.
        /// </summary>
        private List<MapGrid> GetGridList()
        {
            // Grids are added one at a time inside the try. If a later grid fails to parse or the
            // stream breaks, the grids already added are still returned after the error is logged.
            List<MapGrid> grids = new List<MapGrid>();
            try
            {
                BugstarQueryBuilder qb =
                    new BugstarQueryBuilder(Connection.Config, Query);
                // Appending the grids command to this map's Query gives a path of project, then
                // map id, then grids.
                qb.RelativeQuery = Commands.BUGSTAR_GRIDS;
                BugstarQuery query = qb.ToQuery();
                using (Stream httpStream = Connection.RunQuery(query))
                {
                    if (null != httpStream)
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.Load(httpStream);

                        XmlNodeList gridNodes = doc.SelectNodes("/grids/grid");
                        foreach (XmlNode gridNode in gridNodes)
                        {
                            MapGrid grid = new MapGrid(this);
                            grid.Deserialise(gridNode);
                            // Grids whose active element is false or absent are dropped, since
                            // MapGrid.Deserialise leaves Active false when the element is missing.
                            if (grid.Active)
                                grids.Add(grid);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ExceptionCtx(LOG_CTX, ex, 
                    "Unhandled exception while getting the list of grids for map '{0}' (id: {1}).", Name, Id);
            }
            return grids;
        }

        private BitmapImage GetBackgroundImage()
        {
            BitmapImage image = null;
            // Download is called outside the try. If it throws, there is no stream to close, and
            // the exception goes to the caller of the Image getter.
            Attachment attachment = new Attachment(Project.Connection, ImageAttachmentId);
            Stream httpStream = attachment.Download();

            try
            {
                if (null != httpStream)
                {
                    // The frame is decoded from the HTTP stream, and CopyPixels reads its pixels
                    // while that stream is still open. The finally block closes the stream
                    // afterwards, so the returned image does not read from it.
                    BitmapImage frame = new BitmapImage();
                    frame.BeginInit();
                    frame.StreamSource = httpStream;
                    frame.EndInit();

                    // The stride follows the bits per pixel of the decoded format. For example,
                    // a 1024x512 image at 32 bits per pixel needs a 2 MB buffer.
                    int stride = (frame.PixelWidth * frame.Format.BitsPerPixel + 7) / 8;
                    byte[] buffer = new byte[stride * frame.PixelHeight];
                    frame.CopyPixels(buffer, stride, 0);
                    // The copied pixels are rebuilt at 96 DPI, where WPF device-independent units
                    // match pixels. This makes the image's layout size equal its pixel size,
                    // whatever DPI is stored in the file.
                    BitmapSource source = BitmapSource.Create(frame.PixelWidth, frame.PixelHeight, 96, 96, frame.Format, frame.Palette, buffer, stride);

                    // Encoding to JPEG in a MemoryStream gives the final BitmapImage a stream that
                    // outlives the HTTP one. JPEG is lossy and has no alpha channel, so any
                    // transparency in the attachment is not kept.
                    MemoryStream stream = new MemoryStream();
                    JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(source));
                    encoder.Save(stream);
                    // The position must return to 0 after Save; otherwise the BitmapImage below
                    // would read from the end of the stream and find no data.
                    stream.Position = 0;

                    image = new BitmapImage();
                    image.BeginInit();
                    image.StreamSource = stream;
                    image.EndInit();
                }
            }
            finally
            {
                if (null != httpStream)
                    httpStream.Close();
            }

            return image;
        }
        #endregion // Private Methods
    }

} // LORVIVIO.Model.Bugstar.Game namespace
