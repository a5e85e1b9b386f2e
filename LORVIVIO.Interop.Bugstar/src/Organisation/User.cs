/*
 * Models a user account read from XML and fetches the user's related data through REST queries. A
 * user is built by parsing an XML element, where username and friendly name are required and the
 * other fields are optional. The properties Graphs, Groups, Reports and Permissions send new
 * requests on every read. Their private helpers log failures and return whatever they collected up
 * to that point. Image is cached under a lock in two stages, first resolving an attachment id and
 * then downloading and re-encoding the picture. ReleaseImage drops only the picture, so the next
 * read skips the id request.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.XPath;
using LORVIVIO.Interop.Bugstar.Search;

namespace LORVIVIO.Interop.Bugstar.Organisation
{

    /// <summary>
    /// 
    /// </summary>
    public class User : Actor
    {
        #region Constants
        /// <summary>
        /// Context tag passed to every log call made by this class.
        /// </summary>
        private const String LogCtx = "Bugstar:User";
        #endregion // Constants

        #region Properties
        /// <summary>
        /// 
        /// </summary>
        public String Email { get; protected set; }

        /// <summary>
        /// 
        /// </summary>
        public String FirstName { get; protected set; }

        /// <summary>
        /// 
        /// </summary>
        public Search.Graph[]  Graphs
        {
            get
            {
                // Each read calls GetGraphsList again, which sends one list request plus one
                // GetGraphById call per id, and copies the result into a new array.
                return ( this.GetGraphsList().ToArray() );
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public Search.Group[] Groups
        {
            get
            {
                // Each read sends a new request; the query path is built from the project and
                // "CurrentUser", not from this user's Id.
                return (this.GetGroupsList().ToArray());
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public BitmapImage Image
        {
            get 
            {
                // Double-checked locking: the outer test avoids taking the lock once an image is
                // cached, and the inner test stops a thread that waited on the lock from
                // downloading the image a second time.
                if (null == _image)
                {
                    lock (_imageLock)
                    {
                        if (null == _image)
                        {
                            // Get the attachment ID via the image web service.
                            if (!_imageAttachmentId.HasValue)
                            {
                                try
                                {
                                    // Stage one resolves the attachment id from the
                                    // "Users/{Id}/Image" resource under the project query; it runs
                                    // only while no id has been cached.
                                    BugstarQueryBuilder qb = new BugstarQueryBuilder(this.Project.Query);
                                    qb.RelativeQuery = String.Format("{0}/{1}/Image", "Users", this.Id);
                                    BugstarQuery query = qb.ToQuery();
                                    using (Stream stream = Connection.RunQuery(query))
                                    {
                                        // A null stream leaves the id unset, so this stage is
                                        // repeated on the next read.
                                        if (null != stream)
                                        {
                                            StreamReader sr = new StreamReader(stream);
                                            String id = sr.ReadToEnd();
                                            // The whole response body must be a number; other text
                                            // makes uint.Parse throw FormatException, which the
                                            // BugstarException handler does not catch, so it
                                            // leaves the getter.
                                            _imageAttachmentId = uint.Parse(id);
                                        }
                                    }
                                }
                                catch (BugstarException)
                                {
                                    // We don't worry we just report. Though this may indicate
                                    // an error with the HTTP connection.
                                    BugstarConnection.Log.WarningCtx(LogCtx, "User {0} has no image.", this.UserName);
                                }
                            }
                            // Without an id, _image stays null, and every later read repeats the
                            // id request.
                            if (_imageAttachmentId.HasValue)
                            {
                                try
                                {
                                    // Any download or decoding failure is logged and leaves _image
                                    // null; the id stays cached, so the next read retries only the
                                    // download.
                                    _image = GetImage();
                                }
                                catch (Exception ex)
                                {
                                    BugstarConnection.Log.ErrorCtx(LogCtx, "Get user image exception : {0}", ex);
                                }
                            }
                        }
                    }
                }
                // May be null when the user has no image or loading failed.
                return (_image);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public bool IsActive { get; private set; }

        /// <summary>
        /// 
        /// </summary>
        public String JobTitle { get; protected set; }

        /// <summary>
        /// 
        /// </summary>
        public String LastName { get; protected set; }

        /// <summary>
        /// 
        /// </summary>
        public IDictionary<PermissionType, bool> Permissions
        {
            get
            {
                // Each read sends a new request to this user's own document.
                return (this.GetPermissionsTable());
            }
        }

        /// <summary>
        /// Rest query to return the individual user
        /// </summary>
        public override LORVIVIO.Base.Net.IRestQuery Query
        {
            get
            {
                // This query is the base for PerformSearch, GetReportsList and GetGraphsList,
                // which each append their own relative path to it.
                BugstarQueryBuilder qb = new BugstarQueryBuilder(this.Project.Query);
                qb.RelativeQuery = String.Format("{0}/{1}", "Users", this.Id);
                return (qb.ToQuery());
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public Search.Report[] Reports
        {
            get
            {
                return ( this.GetReportsList().ToArray() );
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public Studio Studio
        {
            get
            {
                // A studio id of 0 means none was given in the XML, so null is returned without a
                // request; a non-zero id is looked up once and then cached.
                if ((null == _studio) && (0 != _studioId))
                {
                    _studio = Studio.GetStudioById(this.Project.Connection, _studioId);
                }
                return (_studio);
            }
            internal set
            {
                // Lets internal callers supply the studio and skip the lookup; assigning null with
                // a non-zero id makes the next read look it up again.
                this._studio = value;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public String UserName { get; protected set; }
        #endregion // Properties

        #region Internal Properties
        /// <summary>
        /// 
        /// </summary>
        internal uint StudioId
        {
            // Raw id from the "studio" element; 0 when that element was absent.
            get { return (this._studioId); }
        }
        #endregion // Internal Properties

        #region Member Data
        private BitmapImage _image;
        /// <summary>
        /// Null means the id has not been resolved yet; once set it is never cleared, because
        /// ReleaseImage resets only _image.
        /// </summary>
        private uint? _imageAttachmentId;
        private Studio _studio;
        private uint _studioId;
        #endregion // Member Data

        #region Lock Objects
        /// <summary>
        /// Guards the loading and clearing of _image in Image and ReleaseImage.
        /// </summary>
        private readonly Object _imageLock = new Object();
        #endregion // Lock Objects

        /// <summary>
        /// Constructor.
        /// </summary>
        public User(Project project)
            : base(project)
        {
        }

        /// <summary>
        /// Constructor; taking an XML element representing the user.
        /// </summary>
        /// <param name="xmlElement"></param>
        public User(Project project, XElement xmlElement)
            : this(project)
        {
            // Deserialise throws ArgumentException when the username or friendlyName element is
            // missing, so construction fails in that case.
            this.Deserialise(xmlElement);
        }

        /// <summary>
        /// Constructor; taking XML document returned by an individual
        /// User REST query - the root node is a User we require.
        /// </summary>
        /// <param name="xmlUserDocument"></param>
        public User(Project project, XDocument xmlUserDocument)
            : this(project, xmlUserDocument.Element("user"))
        {
        }

        #region Public Methods
        /// <summary>
        /// Return user by id (game-specific).
        /// </summary>
        /// <param name="project"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public static User GetUserById(Project project, uint id)
        {
            // Id 0 returns null without sending a request, so null means either id 0 or a failed
            // lookup.
            if (0 == id)
                return (null);

            User user = null;
            try
            {
                BugstarQueryBuilder qb = new BugstarQueryBuilder(project.Query);
                qb.RelativeQuery = String.Format("{0}/{1}", "Users", id);
                BugstarQuery query = qb.ToQuery();
                XDocument responseXml = project.Connection.RunQueryWithXmlResult(query);
                // Exceptions from the request or from constructing the user, including the
                // ArgumentException for missing username or friendly name, are caught below and
                // logged as a warning.
                user = new User(project, responseXml);
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ToolExceptionAsWarningCtx(LogCtx, ex,
                    "Unhandled exception while getting information for user id: {0}.", id);
            }
            return (user);
        }

        /// <summary>
        /// Perform a search.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public List<Search.Search> PerformSearch(SearchType type)
        {
            // The list is filled inside the try block, so a failure partway through returns the
            // searches parsed before it rather than an empty list.
            List<Search.Search> searchResults = new List<Search.Search>();
            try
            {
                // The search path for the given type is appended to this user's own query, so the
                // results belong to this Id.
                String searchString = Search.Search.GetSearchQueryString(type);
                BugstarQueryBuilder qb = new BugstarQueryBuilder(this.Query);
                qb.RelativeQuery = searchString;
                BugstarQuery query = qb.ToQuery();
                XDocument xmlDocument = Connection.RunQueryWithXmlResult(query);
                // Each searches/search element becomes one Search owned by this user.
                foreach (XElement xmlElement in xmlDocument.XPathSelectElements("searches/search"))
                {
                    Search.Search searchResult = new Search.Search(this, xmlElement);
                    searchResults.Add(searchResult);
                }
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ToolExceptionCtx(LogCtx, ex,
                    "Unhandled exception while getting the list of reports for user '{0}' (id: {1}).",
                    this.Name, this.Id);
            }
            return (searchResults);
        }

        /// <summary>
        /// Performs an asynchronous search
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public async Task<List<LORVIVIO.Interop.Bugstar.Search.Search>> PerformSearchAsync(SearchType type)
        {
            // Works like PerformSearch, including returning a partial list after a logged failure.
            List<LORVIVIO.Interop.Bugstar.Search.Search> searchResults = new List<LORVIVIO.Interop.Bugstar.Search.Search>();
            try
            {
                String searchString = Search.Search.GetSearchQueryString(type);
                BugstarQueryBuilder qb = new BugstarQueryBuilder(this.Query);
                qb.RelativeQuery = searchString;
                BugstarQuery query = qb.ToQuery();
                // ConfigureAwait(false) lets the parsing continue on a thread-pool thread instead
                // of returning to the caller's synchronization context.
                XDocument xmlDocument = await Connection.RunQueryWithXmlResultAsync(query).ConfigureAwait(false);
                foreach (XElement xmlElement in xmlDocument.XPathSelectElements("searches/search"))
                {
                    LORVIVIO.Interop.Bugstar.Search.Search searchResult = new LORVIVIO.Interop.Bugstar.Search.Search(this, xmlElement);
                    searchResults.Add(searchResult);
                }
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ToolExceptionCtx(LogCtx, ex,
                    "Unhandled exception while getting the list of reports for user '{0}' (id: {1}).",
                    this.Name, this.Id);
            }
            return (searchResults);
        }

        /// <summary>
        /// Asynchronously get the current user's groups.
        /// </summary>
        /// <returns></returns>
        public async Task<List<Group>> GetGroupsListAsync()
        {
            // Unlike GetGroupsList, there is no try/catch here, so query and parse errors reach
            // the awaiting caller instead of being logged.
            List<Group> groups = new List<Group>();

            BugstarQueryBuilder qb = new BugstarQueryBuilder(this.Project.Query);
            qb.RelativeQuery = string.Format("{0}/{1}", "CurrentUser", "Groups");
            BugstarQuery query = qb.ToQuery();
            XDocument doc = await Connection.RunQueryWithXmlResultAsync(query).ConfigureAwait(false);
            foreach (XElement element in doc.XPathSelectElements("searches/search"))
            {
                Group defectGroup = new Group(this, element);
                groups.Add(defectGroup);
            }
            return groups;
        }

        /// <summary>
        /// Delete the user image.
        /// </summary>
        public void ReleaseImage()
        {
            // The null test outside the lock only skips taking the lock; the next Image read
            // rebuilds the picture from the cached attachment id.
            if (null != _image)
            {
                lock (_imageLock)
                {
                    _image = null;
                }
            }
        }
        #endregion // Public Methods
        #region Private Methods
        /// <summary>
        /// 
        /// </summary>
        /// <param name="xmlUserElem"></param>
        protected override void Deserialise(XElement xmlUserElem)
        {
            // The base class parses its own fields first; the elements below are then read from
            // the same node.
            base.Deserialise(xmlUserElem);
            XElement xmlUsername = xmlUserElem.Element("username");
            if (null != xmlUsername)
                this.UserName = xmlUsername.Value;
            else
                throw new ArgumentException("Username node missing for user.");

            // The friendly name fills the inherited Name, which the log messages in this class
            // use.
            XElement xmlFriendlyName = xmlUserElem.Element("friendlyName");
            if (null != xmlFriendlyName)
                this.Name = xmlFriendlyName.Value;
            else
                throw new ArgumentException("Friendly name node missing for user.");

            XElement xmlForename = xmlUserElem.Element("forename");
            if (null != xmlForename)
                this.FirstName = xmlForename.Value;

            XElement xmlSurname = xmlUserElem.Element("surname");
            if (null != xmlSurname)
                this.LastName = xmlSurname.Value;

            XElement xmlStudio = xmlUserElem.Element("studio");
            // Unlike isActive, a non-numeric studio value makes uint.Parse throw out of
            // Deserialise; an absent element leaves the id at 0.
            if (null != xmlStudio)
                _studioId = uint.Parse(xmlStudio.Value);

            XElement xmlEmail = xmlUserElem.Element("email");
            if (null != xmlEmail)
                this.Email = xmlEmail.Value;

            XElement xmlTitle = xmlUserElem.Element("jobTitle");
            if (null != xmlTitle)
                this.JobTitle = xmlTitle.Value;

            XElement xmlActive = xmlUserElem.Element("isActive");
            if (null != xmlActive)
            {
                bool active = false;
                // TryParse accepts "true" or "false" in any letter case; any other text leaves
                // IsActive unchanged, which is false on a newly built user.
                if (Boolean.TryParse(xmlActive.Value, out active))
                    this.IsActive = active;
            }
        }

        /// <summary>
        /// Return the user's avatar image.
        /// </summary>
        /// <returns></returns>
        private BitmapImage  GetImage()
        {
            BitmapImage image = new BitmapImage();
            // Needs _imageAttachmentId to have a value, or .Value throws
            // InvalidOperationException; the Image getter calls this only after checking HasValue.
            Attachment attachment = new Attachment(this.Project.Connection, _imageAttachmentId.Value);

            using (Stream imageStream = attachment.Download())
            {
                BitmapImage bi = new BitmapImage();
                {
                    // The downloaded stream is decoded into a first bitmap, whose pixels are then
                    // copied out.
                    bi.BeginInit();
                    bi.StreamSource = imageStream;
                    bi.EndInit();
                }
                
                // Re-encode the image as JPEG.
                int stride = bi.PixelWidth * 4;
                // The buffer is sized for four bytes per pixel, for example a 64×64 image gives a
                // stride of 256 and a buffer of 16384 bytes.
                byte[] pixels = new byte[stride * bi.PixelHeight];
                bi.CopyPixels(pixels, stride, 0);
                // Rebuilds a bitmap at 96 DPI from the raw pixels, keeping the decoded format and
                // palette.
                BitmapSource rotatedImage = BitmapSource.Create(bi.PixelWidth, bi.PixelHeight, 96, 96, bi.Format, bi.Palette, pixels, stride);
                // This stream becomes the returned image's source, so it is not disposed here.
                MemoryStream rotatedSource = new MemoryStream();

                {
                    JpegBitmapEncoder enc = new JpegBitmapEncoder();
                    enc.Frames.Add(BitmapFrame.Create(rotatedImage));
                    enc.Save(rotatedSource);
                    // Rewinds the stream after the encoder has written to it; otherwise the image
                    // would start reading at the end and find no data.
                    rotatedSource.Position = 0;
                }

                image.BeginInit();
                image.StreamSource = rotatedSource;
                image.EndInit();
                // Freezing makes the image read-only, so it can be used from threads other than
                // the one that loaded it; Image can run on any caller's thread.
                image.Freeze();

                imageStream.Close();
            }

            return (image);
        }
        
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        private List<Search.Report> GetReportsList()
        {
            // Requests the "Reports" path under this user's own query and makes one Report per
            // searches/search element; after a failure, the reports parsed before it are still
            // returned.
            List<Search.Report> reports = new List<Search.Report>();
            try
            {
                BugstarQueryBuilder qb = new BugstarQueryBuilder(this.Query);
                qb.RelativeQuery = "Reports";
                BugstarQuery query = qb.ToQuery();
                XDocument xmlDocument = Connection.RunQueryWithXmlResult(query);
                foreach (XElement xmlElement in xmlDocument.XPathSelectElements("searches/search"))
                {
                    Search.Report report = new Search.Report(this, xmlElement);
                    reports.Add(report);
                }
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ToolExceptionCtx(LogCtx, ex,
                    "Unhandled exception while getting the list of reports for user '{0}' (id: {1}).",
                    this.Name, this.Id);
            }
            return (reports);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        private List<Search.Graph> GetGraphsList()
        {
            List<Search.Graph> graphs = new List<Search.Graph>();

            try
            {
                BugstarQueryBuilder qb = new BugstarQueryBuilder(this.Query);
                qb.RelativeQuery = "Graphs";
                BugstarQuery query = qb.ToQuery();
                XDocument xmlDocument = Connection.RunQueryWithXmlResult(query);
                // Only the id child of each search is read, and each graph is then fetched
                // separately by id; a non-numeric id throws and stops the loop, keeping the graphs
                // added before it.
                foreach (XElement xmlElement in xmlDocument.XPathSelectElements("searches/search/id"))
                {
                    uint graphId = uint.Parse(xmlElement.Value);
                    graphs.Add(Search.Graph.GetGraphById(this, graphId));
                }
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ToolExceptionCtx(LogCtx, ex,
                    "Unhandled exception while getting the list of graphs for user '{0}' (id: {1}).",
                    this.Name, this.Id);
            }
            return (graphs);
        }

        /// <summary>
        /// Get the current user's groups.
        /// </summary>
        /// <returns></returns>
        private List<LORVIVIO.Interop.Bugstar.Search.Group> GetGroupsList()
        {
            List<LORVIVIO.Interop.Bugstar.Search.Group> groups = new List<LORVIVIO.Interop.Bugstar.Search.Group>();
            try
            {
                // Same query as GetGroupsListAsync, but here errors are logged and a partial or
                // empty list is returned.
                BugstarQueryBuilder qb = new BugstarQueryBuilder(this.Project.Query);
                qb.RelativeQuery = string.Format("{0}/{1}", "CurrentUser", "Groups");
                BugstarQuery query = qb.ToQuery();
                XDocument xmlDocument = Connection.RunQueryWithXmlResult(query);
                foreach (XElement xmlElement in xmlDocument.XPathSelectElements("searches/search"))
                {
                    LORVIVIO.Interop.Bugstar.Search.Group group = new LORVIVIO.Interop.Bugstar.Search.Group(this, xmlElement);
                    groups.Add(group);
                }
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ToolExceptionCtx(LogCtx, ex,
                    "Unhandled exception while getting the list of groups for user '{0}' (id: {1}).",
                    this.Name, this.Id);
            }
            return (groups);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        private IDictionary<PermissionType, bool> GetPermissionsTable()
        {
            IDictionary<PermissionType, bool> permissions = new Dictionary<PermissionType, bool>();
            try
            {
                BugstarQueryBuilder qb = new BugstarQueryBuilder(this.Project.Query);
                // Requests the same user document as Query and GetUserById, then reads permissions
                // from it instead of the profile fields.
                qb.RelativeQuery = String.Format("{0}/{1}", "Users", this.Id);
                BugstarQuery query = qb.ToQuery();
                XDocument xmlDocument = Connection.RunQueryWithXmlResult(query);
                // Every direct child of the user element is tried; names that
                // ConvertStringToPermissionType maps to None, such as the profile fields
                // presumably, are skipped.
                foreach (XElement xmlElement in xmlDocument.XPathSelectElements("user/*"))
                {
                    PermissionType type = PermissionTypeUtils.ConvertStringToPermissionType(xmlElement.Name.LocalName);
                    if (PermissionType.None != type)
                    {
                        // Boolean.Parse throws on text other than true or false, and Add throws on
                        // a second element that maps to the same type; either one ends the loop,
                        // leaving the entries added so far.
                        permissions.Add(type, Boolean.Parse(xmlElement.Value));
                    }
                }
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ToolExceptionCtx(LogCtx, ex,
                    "Unhandled exception while getting user permissions.");
            }
            return (permissions);
        }
        #endregion // Private Methods
    } // User
} // LORVIVIO.Interop.Bugstar.Organisation namespace
