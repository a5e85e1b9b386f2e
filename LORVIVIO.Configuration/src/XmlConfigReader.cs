/*
 * Builds configuration objects from XML streams: service settings, ignored connection sources, and
 * level and map definitions. Each public Read method checks the stream for null, loads the whole
 * document with XElement.Load and maps its elements onto implementation objects. Levels, map
 * collections and maps share the ParseLevel, ParseMapCollection and ParseMap helpers, so a level's
 * background maps go through the same code as a standalone map. Those helpers take their
 * IEnvironment from the ConfigReaderSettings passed to the constructor, which ParseMap uses to
 * substitute image paths. Missing optional elements mostly fall back to empty strings, empty
 * GUIDs, null or zero values, while required ones throw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Net;
using LORVIVIO.Configuration.Bugstar;
using LORVIVIO.Configuration.Hub;
using LORVIVIO.Configuration.IgnoredConnectionSources;
using LORVIVIO.Configuration.Implementation;
using LORVIVIO.Base;
using LORVIVIO.Base.Extensions;

namespace LORVIVIO.Configuration
{
    public class XmlConfigReader : IConfigReader
    {
        /// <summary>
        /// Kept for the level and map parsers, which read the IEnvironment from it.
        /// </summary>
        private readonly ConfigReaderSettings _settings;
        public XmlConfigReader(ConfigReaderSettings settings)
        {
            _settings = settings;
        }
        /// <summary>
        /// Reads the bug tracker settings: scalar values, three service URIs, a service account,
        /// log directories and optional level ids, in that order.
        /// </summary>
        public IBugstarConfig ReadBugstarConfig(Stream stream)
        {
            if (stream == null) throw new ArgumentNullException("stream");

            // Loads the entire stream into memory; malformed XML throws from here before any field
            // is set.
            XElement root = XElement.Load(stream);
            BugstarConfig config = new BugstarConfig();
            config.ProjectId = (uint)root.ElementChecked("ProjectId");
            config.ProjectName = (string)root.ElementChecked("ProjectName");
            config.UserDomain = (string)root.ElementChecked("UserDomain");
            config.ExternalDomain = (string)root.ElementChecked("ExternalUserDomain");
            // 1800000 is passed as the fallback value for CookieTimeout.
            config.CookieTimeout = root.GetSubElementValue<int>("CookieTimeout", 1800000);

            XElement servicesElem = root.ElementChecked("Services");
            // Each service element's text is turned into a Uri; text that is not a valid URI makes
            // the Uri constructor throw UriFormatException.
            config.RESTService = new Uri((string)servicesElem.ElementChecked("RestService"));
            config.AttachmentService = new Uri((string)servicesElem.ElementChecked("AttachmentService"));
            config.AuthenticationService = new Uri((string)servicesElem.ElementChecked("AuthenticationService"));

            XElement serviceAccountElem = root.ElementChecked("ServiceAccount");
            config.ReadOnlyUsername = (string)serviceAccountElem.ElementChecked("Username");
            config.ReadOnlyPassword = (string)serviceAccountElem.ElementChecked("Password");

            XElement logDirsElem = root.ElementChecked("LogDirectories");

            // Collects the text of each LogDirectory child in document order; an empty
            // LogDirectories element yields an empty list.
            List<String> logDirectories = new List<String>();
            IEnumerable<XElement> logDirsElems = logDirsElem.Elements("LogDirectory");
            foreach (XElement logDirElem in logDirsElems)
                logDirectories.Add((string)logDirElem);
            config.LogDirectories = logDirectories;
            // Optional map ids of the levels: <Levels><Level name="..." id="..."/></Levels>.
            foreach (XElement levelElem in root.Elements("Levels").Elements("Level"))
                config.LevelIds[(string)levelElem.Attribute("name")] = (uint)levelElem.Attribute("id");

            // The (uint) casts above throw when a Level has no id attribute or its text is not a
            // number.
            return (config);
        }

        /// <summary>
        /// Reads hub settings from child elements of the root, then the optional REST service link
        /// options.
        /// </summary>
        public IHubConfig ReadHubConfig(Stream stream)
        {
            if (stream == null) throw new ArgumentNullException("stream");

            XElement root = XElement.Load(stream);

            // A missing element casts to a null string here, and the Uri constructors below throw
            // ArgumentNullException for it; only ProjectSpaceKey and ReadOnlyPassword fall back to
            // empty strings.
            string messageCodeRoot = (string)root.Element("MessageCodeRoot");
            string toolsRoot = (string)root.Element("ToolsRoot");
            string projectRoot = (string)root.Element("ProjectRoot");
            string projectSpaceKey = (string)root.Element("ProjectSpaceKey") ?? String.Empty;
            string restService = (string)root.Element("RestService");
            string readOnlyPassword = (string)root.Element("ReadOnlyPassword") ?? String.Empty;

            HubConfig config = new HubConfig();
            config.MessageCodeRoot = new Uri(messageCodeRoot);
            config.ProjectRoot = new Uri(projectRoot);
            config.ProjectSpaceKey = projectSpaceKey;
            config.ToolsRoot = new Uri(toolsRoot);
            config.RestService = new Uri(restService);
            config.ReadOnlyPassword = readOnlyPassword;

            // The XPath is relative to the root, so it matches a RestServiceOptions child that
            // contains Links; if there are several, the first one in document order is used.
            XElement serviceOptionsLinksNode = root.XPathSelectElement("RestServiceOptions/Links");

            if (serviceOptionsLinksNode != null)
            {
                string responseUri = (string)serviceOptionsLinksNode.Element("ResponseUri") ?? String.Empty;
                string replacementUri = (string)serviceOptionsLinksNode.Element("ReplacementUri") ?? String.Empty;

                // ResponseUri and ReplacementUri each default to an empty string when their
                // element is absent.
                config.RestServiceOptions = new HubRestServiceOptions(responseUri, replacementUri);
            }
            else
            {
                // Without a Links section, the shared default options object is used.
                config.RestServiceOptions = HubRestServiceOptions.Default;
            }

            return (config);
        }

        /// <summary>
        /// Builds a name-to-address map of connection sources from Item children of the root.
        /// </summary>
        public IIgnoredConnectionSourcesConfig ReadIgnoredConnectionsSourcesConfig(Stream stream)
        {
            if (stream == null) throw new ArgumentNullException("stream");

            IDictionary<String, IPAddress> addresses = new Dictionary<String, IPAddress>();

            XElement root = XElement.Load(stream);

            // The self:: axis only matches when the root element itself is named
            // IgnoredConnectionSources; any other root name yields no items and an empty config.
            IEnumerable<XElement> items = root.XPathSelectElements("self::IgnoredConnectionSources/Item");
            foreach (XElement item in items)
            {
                XElement nameElem = item.Element("Name");
                XElement addressElem = item.Element("IPAddress");
                IPAddress ip;

                // Items missing a Name or IPAddress element, or whose address text does not parse,
                // are skipped silently.
                if ((nameElem != null) && (addressElem != null) && (IPAddress.TryParse(addressElem.Value, out ip)))
                {
                    // Dictionary.Add throws ArgumentException when two items share the same name.
                    addresses.Add(nameElem.Value, ip);
                }
            }

            return new IgnoredConnectionSourcesConfig(addresses);
        }

        public ILevel ReadLevel(Stream stream)
        {
            if (stream == null) throw new ArgumentNullException("stream");

            XElement root = XElement.Load(stream);
            // The document root itself is treated as the level element.
            return ParseLevel(root, _settings);
        }

        public IMap ReadMap(Stream stream)
        {
            if (stream == null) throw new ArgumentNullException("stream");

            XElement root = XElement.Load(stream);
            return ParseMap(root, _settings);
        }

        public IMapCollection ReadMapCollection(Stream stream)
        {
            if (stream == null) throw new ArgumentNullException("stream");

            XElement root = XElement.Load(stream);
            return (ParseMapCollection(root, _settings));
        }

        /// <summary>
        /// Reads a list of levels plus the name of the default level.
        /// </summary>
        public ILevelCollection ReadLevelCollection(Stream stream)
        {
            if (stream == null) throw new ArgumentNullException("stream");

            XElement root = XElement.Load(stream);

            // Default is required and is checked before any level is parsed, so a missing element
            // fails early with FormatException.
            XElement defaultElem = root.Element("Default");
            if (null == defaultElem)
            {
                throw new FormatException("Default element is missing.");
            }

            // The name is passed through as read; nothing here checks that it matches one of the
            // parsed levels.
            String defaultLevelName = (string)defaultElem;
            IList<ILevel> levels = new List<ILevel>();

            // Each Item under Levels is parsed as a full level, including its own background maps.
            IEnumerable<XElement> levelItemElems = root.XPathSelectElements("Levels/Item");
            foreach (XElement levelItemElem in levelItemElems)
            {                
                ILevel level = ParseLevel(levelItemElem, _settings);
                levels.Add(level);
            }

            return (new LevelCollection(levels, defaultLevelName));
        }

        /// <summary>
        /// Turns one level element into a Level, treating every child element as optional.
        /// </summary>
        ILevel
        ParseLevel(XElement element, ConfigReaderSettings settings)
        {
            IEnvironment env = settings.Environment;
            // These defaults reach the Level constructor for any element that is absent:
            // Guid.Empty for the id, empty strings for text fields and null for the id number and
            // maps source.
            Guid id = Guid.Empty;
            String name = String.Empty;
            String friendlyName = String.Empty;
            String commonDirectory = String.Empty;
            String exportDirectory = String.Empty;
            String processedDirectory = String.Empty;
            String metadataFile = String.Empty;
            String assetPath = String.Empty;
            String vectorMap = String.Empty;
            uint? bugstarId = null;
            IMapCollection mapCollection = null;
            String mapsSource = null;

            // Id element (optional, if empty will create new Id).
            XElement idElem = element.Element("Id");
            if (null != idElem)
            {
                id = (Guid)idElem;
            }

            // Name element.
            XElement nameElem = element.Element("Name");
            if (null != nameElem)
            {
                name = (string)nameElem;
            }

            // Friendly Name element.
            XElement friendlyNameElem = element.Element("FriendlyName");
            if (null != friendlyNameElem)
            {
                friendlyName = (string)friendlyNameElem;
            }

            // CommonDirectory element.
            XElement commonDirectoryElem = element.Element("CommonDirectory");
            if (null != commonDirectoryElem)
            {
                commonDirectory = (string)commonDirectoryElem;
            }

            // ExportDirectory element.
            XElement exportDirectoryElem = element.Element("ExportDirectory");
            if (null != exportDirectoryElem)
            {
                exportDirectory = (string)exportDirectoryElem;
            }

            // ProcessedDirectory element.
            XElement processedDirectoryElem = element.Element("ProcessedDirectory");
            if (null != processedDirectoryElem)
            {
                processedDirectory = (string)processedDirectoryElem;
            }

            // MetadataFile element.
            XElement metadataFileElem = element.Element("MetadataFile");
            if (null != metadataFileElem)
            {
                metadataFile = (string)metadataFileElem;
            }

            // VaultAssetPath element.
            XElement vaultAssetPathElem = element.Element("VaultAssetPath");
            if (null != vaultAssetPathElem)
            {
                assetPath = (string)vaultAssetPathElem;
            }

            // VectorMapFile element.
            XElement vectorMapFileElem = element.Element("VectorMapFile");
            if (null != vectorMapFileElem)
            {
                vectorMap = (string)vectorMapFileElem;
            }

            // BugstarIdHasValue element.
            XElement bugstarIdHasValueElem = element.Element("BugstarIdHasValue");
            // The id number is read only when BugstarIdHasValue is present and true; otherwise any
            // BugstarId element is ignored and the value stays null.
            if (null != bugstarIdHasValueElem && (bool)bugstarIdHasValueElem)
            {
                // BugstarId element (optional, defaulting to null).
                XElement bugstarIdElem = element.Element("BugstarId");
                if (null != bugstarIdElem)
                {
                    // The (uint) cast throws FormatException when the element text is not an
                    // unsigned integer.
                    bugstarId = (uint)bugstarIdElem;
                }
            }

            // Background Maps element (optional, defaulting to an empty collection).
            XElement backgroundMapsElem = element.Element("BackgroundMaps");
            // Background maps are parsed with the same helper used for standalone map collections.
            if (null != backgroundMapsElem)
            {
                mapCollection = ParseMapCollection(backgroundMapsElem, settings);
            }
            else
            {
                // An empty collection, not null, is used when the element is missing.
                mapCollection = new MapCollection(new List<IMap>());
            }

            // Maps source element (optional, if empty will try and specify automatic locations).
            XElement mapsSourceElem = element.Element("MapsSource");
            if (mapsSourceElem != null)
            {
                mapsSource = (String)mapsSourceElem;
            }

            // Argument order must match the Level constructor's parameter order; most of the
            // arguments are strings, so a swap would still compile.
            Level retval = new Level(env, id, name, friendlyName, commonDirectory,
                exportDirectory, processedDirectory, metadataFile, assetPath, 
                vectorMap, bugstarId, mapCollection, mapsSource);
            return (retval);
        }

        /// <summary>
        /// Parses every Item child as a map, keeping document order; no Item children gives an
        /// empty collection.
        /// </summary>
        IMapCollection
        ParseMapCollection(XElement element, ConfigReaderSettings settings)
        {
            IList<IMap> maps = new List<IMap>();

            // Only direct Item children are read; the standalone reader and the level parser both
            // pass the element that holds them.
            IEnumerable<XElement> mapElems = element.Elements("Item");
            foreach (XElement mapElem in mapElems)
            {
                IMap map = ParseMap(mapElem, settings);
                maps.Add(map);
            }

            return (new MapCollection(maps));
        }

        /// <summary>
        /// Fills a new Map from optional Name, Description, image and Bounds elements; members
        /// whose elements are absent keep the values Map starts with.
        /// </summary>
        IMap
        ParseMap(XElement element, ConfigReaderSettings settings)
        {            
            Map map = new Map();
            IEnvironment env = settings.Environment;

            // Name element.
            XElement nameElem = element.Element("Name");
            if (null != nameElem)
            {
                map.Name = (string)nameElem;
            }

            // Description element.
            XElement descriptionElem = element.Element("Description");
            if (null != descriptionElem)
            {
                map.Description = (string)descriptionElem;
            }

            // ImageSource element.
            XElement imageSourceElem = element.Element("ImageSource");
            if (null != imageSourceElem)
            {
                // Both image paths are passed through the environment's Subst before being stored.
                String relativeImagePath = env.Subst((String)imageSourceElem);                
                map.ImageSource = relativeImagePath;
            }

            XElement thumbnailSourceElem = element.Element("ThumbnailSource");
            if (null != thumbnailSourceElem)
            {
                String absoluteImagePath = env.Subst((String)thumbnailSourceElem);
                map.ThumbnailSource = absoluteImagePath;
            }

            // Bounds element.
            XElement boundsElem = element.Element("Bounds");
            // Bounds are only set when the element exists; otherwise MinBounds and MaxBounds keep
            // the values Map starts with.
            if (null != boundsElem)
            {
                // When the min bounds are being parsed they need to be flipped on the y axis
                // as they specify the min in terms of the top of the image not the bottom
                System.Windows.Point min;
                System.Windows.Point max;
                // Reads Left, Top, Right and Bottom and turns them into min and max points with
                // the vertical values swapped.
                this.ParseMapBounds(boundsElem, out min, out max);
                map.MinBounds = min;
                map.MaxBounds = max;
            }

            return (map);
        }

        /// <summary>
        /// Converts edge values into two points whose Y values come from the opposite edges.
        /// </summary>
        private void ParseMapBounds(XElement boundsElement, out System.Windows.Point minBounds, out System.Windows.Point maxBounds)
        {
            // A missing edge element leaves its value at 0.0.
            double minX = 0.0;
            double minY = 0.0;
            double maxX = 0.0;
            double maxY = 0.0;

            XElement leftElem = boundsElement.Element("Left");
            if (null != leftElem)
            {
                minX = (double)((double)leftElem);
            }

            XElement topElem = boundsElement.Element("Top");
            if (null != topElem)
            {
                minY = (double)((double)topElem);
            }

            XElement rightElem = boundsElement.Element("Right");
            if (null != rightElem)
            {
                maxX = (double)((double)rightElem);
            }

            XElement bottomElem = boundsElement.Element("Bottom");
            if (null != bottomElem)
            {
                maxY = (double)((double)bottomElem);
            }

            // For example, Left=0, Top=100, Right=50, Bottom=-20 gives minBounds (0, -20) and
            // maxBounds (50, 100): min takes Bottom and max takes Top.
            minBounds = new System.Windows.Point(minX, maxY);
            maxBounds = new System.Windows.Point(maxX, minY);
        }
    }
} // LORVIVIO.Configuration namespace
