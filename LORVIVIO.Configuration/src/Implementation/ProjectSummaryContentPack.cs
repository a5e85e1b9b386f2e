/*
 * Builds the content pack part of a project summary from its XML element, after the base summary
 * has read the shared fields. The pack type is parsed first because the flag, previous pack and
 * base pack steps all branch on it. Bad or missing data is reported through the log with
 * configuration message codes rather than by exceptions thrown here, so the summary can end up
 * with an Undefined type, no flags or null pack names.
 */
using System;
using System.Xml.Linq;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base;
using LORVIVIO.Base.Extensions;

namespace LORVIVIO.Configuration.Implementation
{
    /// <summary>
    /// Project summary for a Content Pack project.
    /// </summary>
    internal class ProjectSummaryContentPack : ProjectSummary, IProjectSummaryContentPack
    {
        #region Constants

        private const string XmlElemContentPackType = "ContentPackType";
        private const string XmlElemContentPackFlags = "ContentPackFlags";
        private const string XmlElemPreviousContentPack = "PreviousContentPack";
        private const string XmlElemBaseContentPack = "BaseContentPack";
        private const string XmlTitleUpdateEnabled = "TitleUpdateEnabled";
        #endregion // Constants
        
        #region Properties

        /// <summary>
        /// ContentPack type; specific to this project type.
        /// </summary>
        public ContentPackType ContentPackType => _contentPackType;
        private readonly ContentPackType _contentPackType;

        /// <summary>
        /// ContentPack flags.
        /// </summary>
        public ContentPackFlags ContentPackFlags => _contentPackFlags;
        private readonly ContentPackFlags _contentPackFlags;

        /// <summary>
        /// Previous content pack; specific to this project type.
        /// </summary>
        public string PreviousContentPack => _previousContentPack;
        private readonly string _previousContentPack;

        /// <summary>
        /// Base content pack; specific to this project type.
        /// </summary>
        public string BaseContentPack => _baseContentPack;
        private readonly string _baseContentPack;

        #endregion // Properties

        #region Constructor(s)

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="log">Log object.</param>
        /// <param name="environment">Environment.</param>
        /// <param name="xmlElem">Xml element data.</param>
        public ProjectSummaryContentPack(ILog log, IEnvironment environment, XElement xmlElem)
            : base(environment, xmlElem)
        {
            // Content Pack Type.
            XElement xmlContentPackTypeElem = xmlElem.Element(XmlElemContentPackType);
            if (null != xmlContentPackTypeElem)
            {
                string value = xmlContentPackTypeElem.Value;
                // Parsing ignores case, so "optionaldatapack" and "OptionalDataPack" give the same
                // type; an unknown name logs CFG0019 with the offending text and falls back to
                // Undefined.
                if (!Enum.TryParse(value, true, out this._contentPackType))
                {
                    log.MessageCode(ConfigurationMessageCodes.CFG0019, this.FriendlyName, this.Key, value);
                    this._contentPackType = ContentPackType.Undefined;
                }
            }
            else
            {
                // A missing element is kept apart from a bad value: it logs CFG0010 without a
                // value, and the type is still Undefined.
                log.MessageCode(ConfigurationMessageCodes.CFG0010, this.FriendlyName, this.Key);
                this._contentPackType = ContentPackType.Undefined;
            }

            _contentPackFlags = ContentPackFlags.None;
            XElement xmlContentPackFlagsElem = xmlElem.Element(XmlElemContentPackFlags);
            // An absent, empty or whitespace-only element leaves the flags at None; the
            // null-conditional keeps a missing element from being dereferenced.
            if (!String.IsNullOrWhiteSpace(xmlContentPackFlagsElem?.Value))
            {
                string value = xmlContentPackFlagsElem.Value;
                // The whole text is parsed first, ignoring case, which already accepts a
                // comma-separated list of valid names. If that fails, the out argument has reset
                // the field to the enum's default, and each comma-separated piece is then parsed
                // on its own, case-sensitively; recognised pieces are ORed in and each
                // unrecognised one is logged with CFG0020. For "TitleUpdateEnabled,X" where X
                // names no flag, TitleUpdateEnabled is kept and X is logged.
                if (!Enum.TryParse(value, true, out this._contentPackFlags))
                {
                    string[] values = value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string flag in values)
                    {
                        ContentPackFlags parsedFlag = ContentPackFlags.None;
                        if (Enum.TryParse(flag, out parsedFlag))
                        {
                            _contentPackFlags |= parsedFlag;
                        }
                        else
                        {
                            log.MessageCode(ConfigurationMessageCodes.CFG0020, this.FriendlyName, this.Key, flag);
                        }
                    }
                }
            }

            // Only DataPackTitleUpdate packs read this element, and it adds to the flags parsed
            // above. The attribute is matched by the name "value" ignoring case; a value that
            // parses as true sets TitleUpdateEnabled, while false, unparsable text or no such
            // attribute leaves the flags unchanged without logging.
            if (this._contentPackType == ContentPackType.DataPackTitleUpdate)
            {
                XElement titleUpdateElem = xmlElem.Element(XmlTitleUpdateEnabled);
                if (titleUpdateElem != null)
                {
                    if (titleUpdateElem.HasAttributes)
                    {
                        foreach (XAttribute xAttribute in titleUpdateElem.Attributes())
                        {
                            if (xAttribute.Name.LocalName.Equals("value", StringComparison.OrdinalIgnoreCase))
                            {
                                bool result = false;
                                if (bool.TryParse(xAttribute.Value, out result))
                                {
                                    if (result)
                                    {
                                        this._contentPackFlags |= ContentPackFlags.TitleUpdateEnabled;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Previous Content Pack.
            XElement xmlPreviousContentPackElem = xmlElem.Element(XmlElemPreviousContentPack);
            // Four cases follow: a previous pack given for any other type logs CFG0011 and is
            // dropped; given for DataPackFromAnotherContentPack it is stored as written; missing
            // for that type logs CFG0012; missing for other types does nothing, leaving the
            // property null.
            bool dataPackFromAnotherContentPack = ContentPackType.DataPackFromAnotherContentPack == this.ContentPackType;
            bool previousContentPackDefined = !String.IsNullOrWhiteSpace(xmlPreviousContentPackElem?.Value);
            if (!dataPackFromAnotherContentPack && previousContentPackDefined)
            {
                // Warn about an unexpected previous content pack.
                log.MessageCode(ConfigurationMessageCodes.CFG0011, this.FriendlyName, this.Key);
            }
            else if (previousContentPackDefined)
            {
                this._previousContentPack = xmlPreviousContentPackElem.Value;
            }
            else if (dataPackFromAnotherContentPack)
            {
                // Error.
                log.MessageCode(ConfigurationMessageCodes.CFG0012, this.FriendlyName, this.Key);
            }

            // Base Content Pack.
            XElement xmlBaseContentPackElem = xmlElem.Element(XmlElemBaseContentPack);
            // Same pattern for the base pack, tied to OptionalDataPack: an unexpected value logs
            // CFG0017 and is not stored, a required but missing value logs CFG0018.
            bool optionalDataPack = ContentPackType.OptionalDataPack == this.ContentPackType;
            bool baseContentPackDefined = !String.IsNullOrWhiteSpace(xmlBaseContentPackElem?.Value);
            if (!optionalDataPack && baseContentPackDefined)
            {
                // Warn about an unexpected base content pack.
                log.MessageCode(ConfigurationMessageCodes.CFG0017, this.FriendlyName, this.Key);
            }
            else if (baseContentPackDefined)
            {
                this._baseContentPack = xmlBaseContentPackElem.Value;
            }
            else if (optionalDataPack)
            {
                // Error.
                log.MessageCode(ConfigurationMessageCodes.CFG0018, this.FriendlyName, this.Key);
            }
        }
        #endregion // Constructor(s)
    }
} // LORVIVIO.Configuration.Implementation namespace
