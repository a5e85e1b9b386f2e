using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.RadioStation;

namespace LORVIVIO.Model.Asset.RadioStation
{
    public partial class RadioStationFactory
    {
        #region Constants
        /// <summary>
        /// The relative path to the radio stations.meta file.
        /// </summary>
        private const String c_radioStationsMetaFile = @"$(audio)\assets\Objects\Core\Audio\GameObjects\Radio\Stations.xml";

        /// <summary>
        /// The relative path to the american english game text file.
        /// </summary>
        private const String c_radioStationNamesFile = @"$(text)\American\americanZit.txt";
        #endregion // Constants

        #region Properties
        /// <summary>
        /// The configuration object to use when creating the radio station collection.
        /// </summary>
        private IConfig Config { get; set; }
        #endregion // Properties

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the RadioStationFactory class.
        /// </summary>
        public RadioStationFactory()
            : this(ConfigFactory.CreateConfig())
        {
        }

        /// <summary>
        /// Initialises a new instance of the RadioStationFactory class.
        /// </summary>
        public RadioStationFactory(IConfig config)
        {
            this.Config = config;
        }
        #endregion // Constructors

        #region Methods
        /// <summary>
        /// Creates an collection of radio station objects using the specified data source.
        /// </summary>
        /// <param name="source">
        /// The source that the radio station data should be retrieved from.
        /// </param>
        /// <param name="buildIdentifier">
        /// The identifier for the build that the radio station objects should be created from when
        /// using the database as the data source; otherwise, this parameter is ignored.
        /// </param>
        /// <returns>
        /// An IRadioStationCollection object containing all the radio stations for the specified data
        /// source.
        /// </returns>
        public IRadioStationCollection CreateCollection(DataSource source, String buildIdentifier = null)
        {
            IRadioStationCollection collection = null;
            if (source == DataSource.Local || source == DataSource.SourceControl)
            {
                Log.Log__Profile("RadioStationFactory:CreateCollection:SceneXml");
                collection = this.CreateCollectionFromExportData();
                Log.Log__ProfileEnd();
            }
            else if (source == DataSource.Database)
            {
                Log.Log__Profile("RadioStationFactory:CreateCollection:Database.");
                collection = this.CreateCollectionFromDatabase(buildIdentifier);
                Log.Log__ProfileEnd();
            }
            else
            {
                String msg = String.Format("Unknown data source '{0}' specified while creating a radio station collection.",source.ToString());
                throw new ArgumentException(msg);
            }

            return collection;
        }

        /// <summary>
        /// Creates an collection of radio station objects from the radio stations meta file.
        /// </summary>
        private IRadioStationCollection CreateCollectionFromExportData()
        {
            // Tokens such as $(audio) and $(text) are expanded through the core project's
            // environment, not the game project's.
            String radioStationMetaFile = Config.CoreProject.DefaultBranch.Environment.Subst(RadioStationFactory.c_radioStationsMetaFile);
            String radioStationNamesFile = Config.CoreProject.DefaultBranch.Environment.Subst(RadioStationFactory.c_radioStationNamesFile);

            RadioStationCollection stations = new RadioStationCollection();

            // A missing meta file gives an empty collection rather than an error.
            if (System.IO.File.Exists(radioStationMetaFile))
            {
                XDocument document = XDocument.Load(radioStationMetaFile);
                Dictionary<String, String> gameText = ParseGameTextFile(radioStationNamesFile);
                foreach (XElement element in document.XPathSelectElements("//RadioStationSettings/Name"))
                {
                    try
                    {
                        String value = element.Value;
                        String uiName = value;
                        // Game text keys are stored in lower case, so lookups must lower-case the
                        // name; when there is no match, the raw name is used as the UI name.
                        String lowerName = value.ToLower();
                        if (gameText.ContainsKey(lowerName))
                        {
                            uiName = gameText[lowerName];
                        }
                        stations.Add(new LORVIVIO.Model.Common.RadioStation.RadioStation(value, uiName));
                    }
                    catch (Exception e)
                    {
                        Log.Log__Exception(e, "Error occurred while parsing the vehicles.meta file.");
                    }
                }
            }

            return stations;
        }

        /// <summary>
        /// Reads pairs where a "[key]" line is followed by its value line, for example "[abc]" then
        /// "Abc Radio" maps "abc" to "Abc Radio". Only the first line after a key is kept, and a
        /// later duplicate key overwrites an earlier one.
        /// </summary>
        private Dictionary<String, String> ParseGameTextFile(String filename)
        {
            Dictionary<String, String> data = new Dictionary<String, String>();
            if (System.IO.File.Exists(filename))
            {
                using (System.IO.StreamReader sr = new System.IO.StreamReader(filename))
                {
                    String key = null;
                    while (true)
                    {
                        String line = sr.ReadLine();
                        if (line == null)
                        {
                            break;
                        }
                        else if (line.StartsWith("["))
                        {
                            // Strips whitespace and any leading or trailing brackets, then
                            // lower-cases the key to match the lookup.
                            key = line.Trim().Trim(new char[] {'[',']'}).ToLower();
                        }
                        else if (key != null)
                        {
                            data[key] = line;
                            key = null;
                        }
                    }
                }
            }
            return data;
        }
        #endregion // Methods
    } // RadioStationFactory
}
