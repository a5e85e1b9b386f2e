/*
 * Describes, for one platform, mode and split, which source folder holds each LOD level, and
 * builds such descriptions from an XML file. LoadLodDescriptionsFromFile walks platform, mode,
 * split and lod elements and makes one description per split element. It turns mode and split
 * strings into values through the two converter helpers. The path helpers join platform, mode and,
 * optionally, split into relative or rooted data directories.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Rage.Entity;
using LORVIVIO.Base.Logging.Universal;

namespace LORVIVIO.Pipeline.Services.Rage
{
    public sealed class LodDescription : ILodDescription
    {
        private const String LOG_CTX = "Fragment Generator";

        public String            Platform { get; set; }

        public Mode               ModeN { get; set; }

        public Split              Split { get; set; }

        /// <summary>
        /// Maps each LOD level to the folder name taken from a lod element's source attribute;
        /// LodHierarchyBuilder resolves these names against its source directory.
        /// </summary>
        public IDictionary<LodLevel, String> LodLevels { get; set; }

        /// <summary>
        /// Construct new Lod Description element
        /// </summary>
        public LodDescription(String platform, Mode mode, Split split, IDictionary<LodLevel, String> lodlevels)
        {
            this.Platform = platform;
            this.ModeN = mode;
            this.Split = split;
            this.LodLevels = lodlevels;
        }

        /// <summary>
        /// Return this lod description data subdirectory.
        /// </summary>
        public String GetDataSubDirectoryWithSplit()
        {
            return Path.Combine(this.Platform.ToString(), this.ModeN.ToString(), this.Split.ToString());
        }

        /// <summary>
        /// Return this lod description data subdirectory.
        /// </summary>
        public String GetDataSubDirectory()
        {
            return Path.Combine(this.Platform.ToString(), this.ModeN.ToString());
        }

        /// <summary>
        /// Return this lod description data directory path for a given root path.
        /// </summary>
        public String GetDataLocation(String rootPath)
        {
            // For a root "data" this yields data followed by the platform, mode and split folders,
            // while GetShortDataLocation on the same root stops at the mode folder.
            return Path.Combine(rootPath, this.GetDataSubDirectoryWithSplit());
        }

        /// <summary>
        /// Return this lod description data directory path for a given root path.
        /// </summary>
        public String GetShortDataLocation(String rootPath)
        {
            return Path.Combine(rootPath, this.GetDataSubDirectory());
        }

        /// <summary>
        /// Load LOD Description XML data; returning a collection of LOD Descriptions.
        /// </summary>
        public static IEnumerable<ILodDescription> LoadLodDescriptionsFromFile(String lodDescriptionFile, IConfig config, IUniversalLog log)
        {
            // The path is substituted through the config environment first, so the existence check
            // and the load both use the substituted path.
            lodDescriptionFile = config.Environment.Subst(lodDescriptionFile);
            if (!System.IO.File.Exists(lodDescriptionFile))
            {
                log.ErrorCtx(LOG_CTX,
                    "LOD Description does not exist ({0}).  Cannot fabricate LOD hierarchy.",
                    lodDescriptionFile);
                // A missing file is logged and gives an empty collection rather than an exception,
                // so callers simply get no descriptions.
                return (new List<ILodDescription>());
            }

            XDocument xmlLodDescription = XDocument.Load(lodDescriptionFile);

            List<LodDescription> lodDescriptions = new List<LodDescription>();
            // Descendants searches at any depth, so mode, split and lod elements are found even
            // when nested below direct children. Every element read here needs its named
            // attribute, because Attribute returns null when it is absent.
            foreach (XElement platformElem in xmlLodDescription.Descendants("platform"))
            {
                String platform = platformElem.Attribute("value").Value;
                foreach (XElement modeElem in platformElem.Descendants("mode"))
                {
                    String modeString = modeElem.Attribute("value").Value;
                    Mode mode = ModeStringToMode(modeString);

                    // One description is built per split element; a platform with two modes of two
                    // splits each yields four descriptions.
                    foreach (XElement splitElem in modeElem.Descendants("split"))
                    {
                        String splitString = splitElem.Attribute("value").Value;
                        Split split = SplitStringToSplit(splitString);

                        Dictionary<LodLevel, String> lodLevels = new Dictionary<LodLevel, String>();

                        foreach (XElement lodElem in splitElem.Descendants("lod"))
                        {
                            String lodLevel = lodElem.Attribute("level").Value;
                            String lodData = lodElem.Attribute("source").Value;

                            LodLevel level = LodGroup.LodNameToLevel(lodLevel);
                            // Dictionary.Add throws if the same level appears twice within one
                            // split.
                            lodLevels.Add(level, lodData);
                        }

                        LodDescription lodDescription = new LodDescription(platform, mode, split, lodLevels);
                        lodDescriptions.Add(lodDescription);
                    }
                }
            }

            return (lodDescriptions);
        }

        /// <summary>
        /// Helper function that returns the mode for a given string (e.g. "mp" would be Multiplayer).
        /// </summary>
        public static Mode ModeStringToMode(String mode)
        {
            Mode result = Mode.Default;
            // The match is exact and case-sensitive: "mp" or "multiplayer" give Multiplayer, while
            // "MP", "hi" or an empty string fall back to Default.
            switch (mode)
            {
                case "mp":
                case "multiplayer":
                    result = Mode.Multiplayer;
                    break;
                default:
                    break;
            }
            return (result);
        }

        /// <summary>
        /// Helpe function that returns the split for a given string (e.g. "hi" would be High).
        /// </summary>
        public static Split SplitStringToSplit(String mode)
        {
            Split result = LORVIVIO.Pipeline.Services.Rage.Split.Default;

            // As with modes, only the exact lowercase "hi" or "high" select High; "HIGH" or any
            // other text gives Default.
            switch (mode)
            {
                case "hi":
                case "high":
                    result = LORVIVIO.Pipeline.Services.Rage.Split.High;
                    break;
                default:
                    break;
            }

            return (result);

        }
    }
} // LORVIVIO.Pipeline.Services.Rage namespace
