/*
 * Models one Bugstar user who belongs to a project and fetches that user's data, image, searches
 * and permissions from the server on demand. Instances are filled either from an XmlNode, where
 * username and friendlyName are required, or from an XDocument or XElement, where every field is
 * optional. Query builds the user's own path under the owning project's Query, and most lookups
 * use it as their base; Image and Permissions build on the project's query directly. Image takes
 * two requests: one returns the attachment id as plain text, kept in m_imageAttachmentId, and a
 * second downloads that attachment and re-encodes it as JPEG. Most lookups log exceptions and
 * return partial or empty results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Net;
using LORVIVIO.Base.Tasks;
using System.Windows.Media.Imaging;
using LORVIVIO.Model.Bugstar.Common;
using LORVIVIO.Model.Bugstar.Search;

namespace LORVIVIO.Model.Bugstar.Organisation
{
    /// <summary>
    /// Represents a Bugstar user.
    /// </summary>
    public class User :
        Actor
    {
        #region Constants

        /// <summary>
        /// Used for logging.
        /// </summary>
        private static readonly string LOG_CTX = "Bugstar:User";

        #endregion Constants
        
        #region Member Data

        /// <summary>
        /// Internal member data for the user image.
        /// </summary>
        private BitmapImage m_image;

        /// <summary>
        /// Internal member data for the attachment of the users image.
        /// </summary>
        private uint m_imageAttachmentId;

        #endregion Member Data

        #region Properties

        /// <summary>
        /// The URI to use when requesting information about this object.
        /// </summary>
        public override IRestQuery Query
        {
            get
            {
                // The path is the users command and this user's Id, appended to the owning
                // project's Query, so Id must be set before this is used.
                BugstarQueryBuilder builder = new BugstarQueryBuilder(this.Connection.Config, this.Project.Query);
                builder.RelativeQuery = String.Format("{0}/{1}", Common.Commands.BUGSTAR_USERS, Id.ToString());
                return builder.ToQuery();
            }
        }

        /// <summary>
        /// The login name for this user.
        /// </summary>
        public string UserName
        {
            // Set from the username element. That element is required by the XmlNode deserialiser
            // and optional in the XElement one.
            get;
            protected set;
        }

        /// <summary>
        /// The email address for this user.
        /// </summary>
        public string Email
        {
            // Stays null when no email element has been seen.
            get;
            protected set;
        }

        /// <summary>
        /// The user's job title.
        /// </summary>
        public string JobTitle
        {
            // Stays null when no jobTitle element has been seen.
            get;
            protected set;
        }

        /// <summary>
        /// An array of report pointers.
        /// </summary>
        public Report[] Reports
        {
            // Each read sends a new request and returns new Report objects.
            get { return GetReportsList().ToArray(); }
        }

        /// <summary>
        /// An array of graph pointers.
        /// </summary>
        public Graph[] Graphs
        {
            // Each read costs one request for the graph ids plus one GetGraphById call for each
            // id.
            get { return GetGraphsList().ToArray(); }
        }

        /// <summary>
        /// The user's image.
        /// </summary>
        public BitmapImage Image
        {
            get
            {
                // The attachment id is looked up only while no image has been built yet.
                if (null == m_image)
                {
                    try
                    {
                        // The image path is the users command, this user's Id and Image, under the
                        // project's Query rather than this user's Query.
                        BugstarQueryBuilder builder = new BugstarQueryBuilder(this.Connection.Config, this.Project.Query);
                        builder.RelativeQuery = String.Format("{0}/{1}/Image", Common.Commands.BUGSTAR_USERS, this.Id.ToString());
                        BugstarQuery query = builder.ToQuery();

                        using (Stream s = Connection.RunQuery(query))
                        {
                            if (null != s)
                            {
                                using (StreamReader reader = new StreamReader(s))
                                {
                                    // The whole reply body is parsed as the attachment id; for
                                    // example, a body of 1234 sets the id to 1234. Non-numeric
                                    // text makes UInt32.Parse throw, and the catch below does not
                                    // handle that, so the exception leaves the getter.
                                    String line = reader.ReadToEnd();
                                    m_imageAttachmentId = UInt32.Parse(line);
                                }
                            }
                        }
                    }
                    catch (RestException ex)
                    {
                        // Only RestException is caught here, and it is logged as a warning. The id
                        // then stays 0, so no image is fetched.
                        BugstarConnection.Log.WarningCtx(LOG_CTX, "User has no image : {0}", ex);
                    }
                }

                try
                {
                    // Zero means no attachment id is known. This step runs on every read, not only
                    // the first, so while the id is nonzero each read downloads and decodes the
                    // image again.
                    if (m_imageAttachmentId != 0)
                    {
                        m_image = GetImage();
                    }
                }
                catch (Exception ex)
                {
                    // Download and decode failures are logged, and m_image keeps its previous
                    // value, which is null after a first failure.
                    BugstarConnection.Log.ErrorCtx(LOG_CTX, " Get user image exception : {0}", ex);
                }

                return m_image;
            }
        }
        
        /// <summary>
        /// The permissions for this user.
        /// </summary>
        public IDictionary<PermissionType, bool> Permissions
        {
            get { return GetPermissionsTable(); }
        }

        #endregion

        #region Constructor(s)

        /// <summary>
        /// Constructor, taking the owning project.
        /// </summary>
        /// <param name="project"></param>
        public User(Project project)
            : base(project)
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="User"/> class.
        /// </summary>
        /// <param name="project">The project that this user is a part of.</param>
        /// <param name="xmlUserDocument">An xml document whose root element is a 'user'.</param>
        public User(Project project, XDocument xmlUserDocument)
            : base(project)
        {
            // Element finds the root only when it is named user.
            XElement xmlUserElem = xmlUserDocument.Element("user");
            // Calls the lenient XElement overload, so missing fields stay unset instead of
            // throwing.
            Deserialise(xmlUserElem);
        }

        #endregion Constructor(s)

        #region LORVIVIO.Base.Net.IRestful Methods

        /// <summary>
        /// Deserialise the user data from Xml.
        /// </summary>
        /// <param name="node"></param>
        public override void Deserialise(XmlNode node)
        {
            // Actor's deserialisation runs first; the fields below are then read from child
            // elements of node.
            base.Deserialise(node);
            // username and friendlyName are required and throw ArgumentException when absent.
            // friendlyName fills the inherited Name.
            XmlNode usernameNode = node.SelectSingleNode("username");
            if (null == usernameNode)
                throw new ArgumentException("Username node missing for user.");
            this.UserName = usernameNode.InnerText;

            XmlNode friendlyNameNode = node.SelectSingleNode("friendlyName");
            if (null == friendlyNameNode)
                throw new ArgumentException("Friendly name node missing for user.");
            this.Name = friendlyNameNode.InnerText;

            XmlNode emailNode = node.SelectSingleNode("email");
            // email and jobTitle are optional; when one is absent, the current value is kept.
            if (emailNode != null)
            {
                this.Email = emailNode.InnerText;
            }

            XmlNode jobTitleNode = node.SelectSingleNode("jobTitle");
            if (jobTitleNode != null)
            {
                this.JobTitle = jobTitleNode.InnerText;
            }
        }

        /// <summary>
        /// Return a User object from a specific User ID.
        /// </summary>
        /// <param name="id"></param>
        /// <returns>User object for the user id in the project; else null if there is an error.</returns>
        public static User GetUserById(Project project, uint id)
        {
            // Stays null for a null stream, a root other than user, or a logged exception.
            User user = null;
            try
            {
                BugstarQueryBuilder builder = new BugstarQueryBuilder(project.Connection.Config, project.Query);
                builder.RelativeQuery = String.Format("{0}/{1}", Common.Commands.BUGSTAR_USERS, id.ToString());
                BugstarQuery query = builder.ToQuery();

                using (Stream s = project.Connection.RunQuery(query))
                {
                    if (null != s)
                    {
                        // Deserialise the Stream into an XmlDocument.
                        XmlDocument userDoc = new XmlDocument();
                        userDoc.Load(s);

                        XmlNode userNode = userDoc.SelectSingleNode("/user");
                        if (null != userNode)
                        {
                            user = new User(project);
                            user.Deserialise(userNode);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs through the Base logging Log class rather than BugstarConnection.Log, and
                // without LOG_CTX.
                LORVIVIO.Base.Logging.Log.Log__Exception(ex,
                    "Unhandled exception while getting information for user id: {0}.", id);
            }
            return (user);
        }
        #endregion LORVIVIO.Base.Net.IRestful Methods

        #region Public Methods

        /// <summary>
        /// Returns the collection of searches or graphs for this user.
        /// </summary>
        /// <param name="type">The search type that needs to be returned.</param>
        /// <returns>The collection of searches for this user.</returns>
        public List<LORVIVIO.Model.Bugstar.Search.Search> PerformSearch(SearchType type)
        {
            List<LORVIVIO.Model.Bugstar.Search.Search> results = new List<LORVIVIO.Model.Bugstar.Search.Search>();
            try
            {
                String relativeQuery = null;
                // Maps the search type to a relative command under this user's Query. Graph and
                // RestReportInstance reuse the commands of GetGraphsList and GetReportsList.
                switch ( type )
	            {
                case SearchType.Graph:
                    relativeQuery = Common.Commands.BUGSTAR_GRAPHS;                    
                    break;
                case SearchType.RestReportInstance:
                    relativeQuery = Common.Commands.BUGSTAR_REPORTS;
                    break;
                case SearchType.PublicSearch:
                    relativeQuery = String.Format("{0}/{1}", Common.Commands.BUGSTAR_BUGS, Common.Commands.BUGSTAR_SEARCHES);
                    break;
                // An unsupported type throws here, but the catch below logs it, so callers get an
                // empty list instead of the exception.
                default: throw new ArgumentException(String.Format("Unsupported search type '{0}' encountered while attempting to perform search.", type.ToString()));
	            }

                BugstarQueryBuilder builder = new BugstarQueryBuilder(this.Connection.Config, this.Query);
                builder.RelativeQuery = relativeQuery;
                BugstarQuery query = builder.ToQuery();

                Stream s = this.Connection.RunQuery(query);
                if (null != s)
                {
                    // Deserialise the Stream into an XmlDocument.
                    XmlDocument searchDoc = new XmlDocument();
                    searchDoc.Load(s);

                    // Every type is read as search elements under a searches root and returned as
                    // plain Search objects, whatever type was requested.
                    XmlNodeList nodes = searchDoc.SelectNodes("/searches/search");
                    foreach (XmlNode node in nodes)
                    {
                        LORVIVIO.Model.Bugstar.Search.Search search = new LORVIVIO.Model.Bugstar.Search.Search(this);
                        search.Deserialise(node);
                        results.Add(search);
                    }
                }
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ExceptionCtx(LOG_CTX, ex,
                    "Unhandled exception while getting the list of reports for user '{0}' (id: {1}).", this.Name, this.Id);
                return (results);
            }
            return (results);
        }
        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Deserialises the user from an xml element that references a user.
        /// </summary>
        protected override void Deserialise(XElement xmlUserElem)
        {
            // Every element is optional here, and only the values present overwrite the current
            // ones, unlike the XmlNode overload.
            base.Deserialise(xmlUserElem);

            XElement usernameElem = xmlUserElem.Element("username");
            if (usernameElem != null)
            {
                this.UserName = usernameElem.Value;
            }
            XElement nameElem = xmlUserElem.Element("friendlyName");
            if (nameElem != null)
            {
                this.Name = nameElem.Value;
            }
            XElement emailElem = xmlUserElem.Element("email");
            if (emailElem != null)
            {
                this.Email = emailElem.Value;
            }
            XElement jobTitleElem = xmlUserElem.Element("jobTitle");
            if (jobTitleElem != null)
            {
                this.JobTitle = jobTitleElem.Value;
            }
        }

        /// <summary>
        /// Returns the user's image.
        /// </summary>
        /// <returns>BitmapImage of the user's image.</returns>
        private BitmapImage GetImage()
        {
            BitmapImage imageResult = new BitmapImage();

            // The attachment is fetched through the owning project's connection, using the id read
            // by the Image getter.
            Attachment attachment = new Attachment(this.Project.Connection, m_imageAttachmentId);

            Stream input_stream = attachment.Download();

            try
            {
                BitmapImage originalResult = new BitmapImage();
                // BeginInit and EndInit decode the downloaded stream, and StreamSource must be set
                // between them.
                originalResult.BeginInit();
                originalResult.StreamSource = input_stream;
                originalResult.EndInit();

                // Convert pixels to byte array
                int stride = 4 * originalResult.PixelWidth;
                // The stride allows four bytes per pixel. For example, a 64 by 48 image gives a
                // stride of 256 and a buffer of 256 * 48 = 12288 bytes.
                byte[] pixelArray = new byte[stride * originalResult.PixelHeight];
                originalResult.CopyPixels(pixelArray, stride, 0);

                // Encode image back to jpeg
                JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                // A new BitmapSource is built from the copied pixels with the original pixel
                // format at 96 DPI, then encoded as a single JPEG frame.
                encoder.Frames.Add(BitmapFrame.Create(BitmapSource.Create(
                    originalResult.PixelWidth, originalResult.PixelHeight, 96, 96, originalResult.Format, null, pixelArray, stride)));

                MemoryStream memStream = new MemoryStream();
                encoder.Save(memStream);

                // Save leaves the position at the end of the stream. Rewinding lets the new
                // BitmapImage read the JPEG from its first byte.
                memStream.Position = 0;

                imageResult.BeginInit();
                imageResult.StreamSource = memStream;
                imageResult.EndInit();
            }
            finally
            {
                // The downloaded stream is closed even if decoding or encoding throws. The
                // exception still reaches the Image getter, which logs it.
                input_stream.Close();
            }

            return imageResult;
        }

        /// <summary>
        /// Returns all of the reports associated with the user.
        /// </summary>
        /// <returns></returns>
        private List<LORVIVIO.Model.Bugstar.Search.Report> GetReportsList()
        {
            List<LORVIVIO.Model.Bugstar.Search.Report> results = new List<LORVIVIO.Model.Bugstar.Search.Report>();
            try
            {
                BugstarQueryBuilder builder = new BugstarQueryBuilder(this.Connection.Config, this.Query);
                builder.RelativeQuery = Common.Commands.BUGSTAR_REPORTS;
                BugstarQuery query = builder.ToQuery();

                Stream s = this.Connection.RunQuery(query);
                if (null != s)
                {
                    // Deserialise the Stream into an XmlDocument.
                    XmlDocument reportsDoc = new XmlDocument();
                    reportsDoc.Load(s);

                    // Reports are read from search elements under a searches root, the same shape
                    // PerformSearch reads.
                    XmlNodeList reportNodes = reportsDoc.SelectNodes("/searches/search");
                    foreach (XmlNode reportNode in reportNodes)
                    {
                        LORVIVIO.Model.Bugstar.Search.Report report = new LORVIVIO.Model.Bugstar.Search.Report(this);
                        report.Deserialise(reportNode);
                        results.Add(report);
                    }
                }
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ExceptionCtx(LOG_CTX, ex,
                    "Unhandled exception while getting the list of reports for user '{0}' (id: {1}).", this.Name, this.Id);
                return (results);
            }
            return (results);
        }

        /// <summary>
        /// Returns all of the graphs associated with the user.
        /// </summary>
        /// <returns></returns>
        private List<LORVIVIO.Model.Bugstar.Search.Graph> GetGraphsList()
        {
            List<LORVIVIO.Model.Bugstar.Search.Graph> results = new List<LORVIVIO.Model.Bugstar.Search.Graph>();
            try
            {
                BugstarQueryBuilder builder = new BugstarQueryBuilder(this.Connection.Config, this.Query);
                builder.RelativeQuery = Common.Commands.BUGSTAR_GRAPHS;
                BugstarQuery query = builder.ToQuery();

                Stream s = this.Connection.RunQuery(query);
                if (null != s)
                {
                    // Deserialise the Stream into an XmlDocument.
                    XmlDocument graphsDoc = new XmlDocument();
                    graphsDoc.Load(s);

                    // Only each search's id child is read, and each id triggers a separate
                    // GetGraphById request. A non-numeric id throws, which ends the loop with the
                    // graphs added so far.
                    XmlNodeList graphNodes = graphsDoc.SelectNodes("/searches/search/id");
                    foreach (XmlNode graphNode in graphNodes)
                    {
                        results.Add(LORVIVIO.Model.Bugstar.Search.Graph.GetGraphById(this, UInt32.Parse(graphNode.InnerText)));
                    }
                }
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ExceptionCtx(LOG_CTX, ex,
                    "Unhandled exception while getting the list of graphs for user '{0}' (id: {1}).", this.Name, this.Id);
            }
            return (results);
        }

        /// <summary>
        /// Returns a collection of permissions and their bool values.
        /// </summary>
        /// <returns></returns>
        private IDictionary<PermissionType, bool> GetPermissionsTable()
        {
            IDictionary<PermissionType, bool> results = new Dictionary<PermissionType, bool>();
            try
            {
                // The permissions come from this user's own document under the project's URI.
                BugstarQueryBuilder builder = new BugstarQueryBuilder(this.Connection.Config, this.Project.Query);
                builder.RelativeQuery = String.Format("{0}/{1}", Common.Commands.BUGSTAR_USERS, this.Id.ToString());
                Stream s = Connection.RunQuery(builder.ToQuery());
                if (null != s)
                {
                    // Deserialise the Stream into an XmlDocument.
                    XmlDocument currentUserDoc = new XmlDocument();
                    currentUserDoc.Load(s);

                    // Every child of the user root is tested as a permission, and names that
                    // convert to Unknown are skipped.
                    XmlNodeList permissionNodes = currentUserDoc.SelectNodes("/user/*");
                    foreach (XmlNode permissionNode in permissionNodes)
                    {
                        PermissionType type = PermissionTypeUtils.ConvertStringToPermissionType(permissionNode.Name);
                        if (type != PermissionType.Unknown)
                        {
                            // Values must be true or false, in any case, for Boolean.Parse, and a
                            // repeated element name makes Dictionary.Add throw. Either failure is
                            // logged and leaves only the entries added before it.
                            results.Add(type, Boolean.Parse(permissionNode.InnerText));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ExceptionCtx(LOG_CTX, ex,
                    "Unhandled exception while getting user permissions.");
            }
            return (results);
        }
        #endregion Private Methods
    } // User
} // LORVIVIO.Model.Bugstar.Organisation
