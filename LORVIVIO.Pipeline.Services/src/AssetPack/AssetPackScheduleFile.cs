using System;
using System.IO;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Xml.XPath;
using LORVIVIO.Base;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Platform;

namespace LORVIVIO.Pipeline.Services.AssetPack
{
    public class AssetPackScheduleFile
    {
        #region Constants
        private static readonly String LOG_CTX = "Asset Pack Schedule";
        #endregion // Constants

        #region Properties
        /// <summary>
        /// Filename of asset pack schedule on disk.
        /// </summary>
        public String Filename { get; private set; }

        /// <summary>
        /// Owning content tree.
        /// </summary>
        public IContentTree Owner { get; private set; }

        /// <summary>
        /// Structure mapping Asset content nodes as the key to the content
        /// nodes they contain.
        /// </summary>
        public IDictionary<IContentNode, Tuple<IEnumerable<IContentNode>, DuplicateBehaviour>> Assets { get; private set; }

        /// <summary>
        /// Universal log.
        /// </summary>
        private static IUniversalLog Log { get; set; }
        #endregion // Properties

        #region Constructor
        /// <summary>
        /// Owner and Assets are set before Parse runs, because Parse reads the owner's branch
        /// environment and adds each archive to Assets. A missing file throws
        /// FileNotFoundException, and XML load errors also propagate from here.
        /// </summary>
        public AssetPackScheduleFile(IContentTree owner, String filename)
        {
            this.Filename = filename;
            this.Owner = owner;
            this.Assets = new Dictionary<IContentNode, Tuple<IEnumerable<IContentNode>, DuplicateBehaviour>>();

            Parse();
        }

        /// <summary>
        /// Filename stays null and nothing is parsed. The given dictionary is stored by reference,
        /// so later changes to it show through Assets.
        /// </summary>
        public AssetPackScheduleFile(IContentTree owner,
            IDictionary<IContentNode, Tuple<IEnumerable<IContentNode>, DuplicateBehaviour>> assets)
        {
            this.Owner = owner;
            this.Assets = assets;
        }

        /// <summary>
        /// Static Constructor
        /// </summary>
        static AssetPackScheduleFile()
        {
            // One log is shared by every instance; Parse writes its messages, warnings and errors
            // here.
            AssetPackScheduleFile.Log = LogFactory.CreateUniversalLog("Asset Pack File");
        }
        #endregion // Constructor

        #region Static Controller Methods
        /// <summary>
        /// Name of a duplicate behaviour, as the schedule's "duplicateBehaviour" attribute
        /// and the zip tool's -dupebehaviour option give it.
        /// </summary>
        public static String ResolveDupeBehaviourEnum(DuplicateBehaviour behaviour)
        {
            // Any value not matched by the four named cases, Overwrite included, is written as
            // "Overwrite".
            switch (behaviour)
            {
                case DuplicateBehaviour.Ignore:
                    return ("Ignore");
                case DuplicateBehaviour.Append:
                    return ("Append");
                case DuplicateBehaviour.Combine:
                    return ("Combine");
                case DuplicateBehaviour.ThrowError:
                    return ("ThrowError");
                default:
                    return ("Overwrite");
            }
        }

        /// <summary>
        /// Duplicate behaviour from its name (case-insensitive; the alias names LastFileWins
        /// and AbortConstruction are accepted too). A missing or unknown name gives
        /// LastFileWins (Overwrite).
        /// </summary>
        public static DuplicateBehaviour ResolveDupeBehaviourString(String behaviour)
        {
            DuplicateBehaviour result;
            // TryParse ignores case and also accepts numeric text, so IsDefined is what rejects a
            // number that names no member. For example, " append " is trimmed and parses to
            // Append, while blank text falls back to LastFileWins.
            if (String.IsNullOrWhiteSpace(behaviour) ||
                !Enum.TryParse(behaviour.Trim(), true, out result) ||
                !Enum.IsDefined(typeof(DuplicateBehaviour), result))
            {
                return (DuplicateBehaviour.LastFileWins);
            }
            return (result);
        }
        #endregion // Static Controller Methods

        #region Private Methods
        private void Parse()
        {
            // The check comes before loading, so a missing schedule reports its path in the
            // FileNotFoundException.
            if (!System.IO.File.Exists(this.Filename))
            {
                throw new FileNotFoundException("Asset Pack XML not found.", this.Filename);
            }
            Log.MessageCtx(LOG_CTX, "Parsing Asset Pack Schedule: {0}.", this.Filename);

            // Line info and base URI are kept on every node, so the elements and attributes handed
            // to LogXmlInfo.Error carry their position in the schedule.
            XDocument xDoc = XDocument.Load(this.Filename, LoadOptions.SetLineInfo | LoadOptions.SetBaseUri);
            // Only ZipArchive children of an Assets root are read; a schedule with any other root
            // yields an empty map.
            IEnumerable<XElement> zipArchives = xDoc.XPathSelectElements("/Assets/ZipArchive");
            foreach (XElement zipArchive in zipArchives)
            {
                XAttribute zaPath = zipArchive.Attribute("path");
                // Only the presence of forceCreateIfEmpty matters and its value is never read, so
                // even forceCreateIfEmpty="false" sets the parameter to true.
                XAttribute zaCreateEmpty = zipArchive.Attribute("forceCreateIfEmpty");
                // All File children are handled before all Directory children, so each archive's
                // node list holds its files first, whatever their order in the XML.
                IEnumerable<XElement> files = zipArchive.XPathSelectElements("File");
                IEnumerable<XElement> directories = zipArchive.XPathSelectElements("Directory");

                IEnvironment env = this.Owner.Branch.Environment;
                // Every path in the schedule, archive, file or directory, goes through environment
                // substitution before a node is created from it.
                IContentNode output = this.Owner.CreateAsset(env.Subst(zaPath.Value), LORVIVIO.Platform.Platform.Independent);
                if (null != zaCreateEmpty)
                {
                    output.Parameters.Add(Constants.Force_Create_If_Empty, true);
                }
                ICollection<IContentNode> archive = new List<IContentNode>();

                foreach (XElement file in files)
                {
                    XAttribute fPath = file.Attribute("path");
                    XAttribute fDestination = file.Attribute("destination");

                    // An entry with no path is reported against its own element and skipped, and
                    // the rest of the archive still loads.
                    if (null == fPath)
                    {
                        LogXmlInfo.Error(Log, file, "No 'path' attribute specified for File.");
                        continue;
                    }

                    String fPhysicalFilename = env.Subst(fPath.Value);
                    String dest = String.Empty;
                    IContentNode node = this.Owner.CreateFile(fPhysicalFilename);
                    if (null != fDestination)
                    {
                        dest = fDestination.Value;
                        // An empty destination only warns: the node is still packed, but no zip
                        // path is set on it.
                        if (String.IsNullOrEmpty(dest))
                        {
                            Log.WarningCtx(LOG_CTX, "Destination parameter is empty for Filename: {0}",
                                fPhysicalFilename);
                        }
                        else if (node.Parameters.ContainsKey(Constants.Asset_ZipPath))
                        {
                            // The node may already carry a zip path from an earlier listing. The
                            // comparison is case-sensitive, so "a/B" against an existing "a/b" is
                            // logged as a conflict, while an equal path is left alone; either way
                            // the first destination is kept.
                            String otherDest = (String)node.Parameters[Constants.Asset_ZipPath];
                            if (String.Compare(dest, otherDest) != 0)
                            {
                                LogXmlInfo.Error(Log, fDestination,
                                    "File input: {0}, has multiple destinations: {1}, {2}.",
                                    (node as LORVIVIO.Pipeline.Content.File).AbsolutePath, otherDest, dest);
                            }
                        }
                        else
                        {
                            node.Parameters.Add(Constants.Asset_ZipPath, dest);
                        }
                    }
                    // The node is added even when its destination was empty or conflicting.
                    archive.Add(node);
                }

                foreach (XElement directory in directories)
                {
                    XAttribute dPath = directory.Attribute("path");
                    XAttribute dDestination = directory.Attribute("destination");
                    XAttribute dWildcard = directory.Attribute("wildcard");

                    if (null == dPath)
                    {
                        LogXmlInfo.Error(Log, directory, "No 'path' attribute specified for Directory.");
                        continue;
                    }

                    String dPhysicalDirectory = env.Subst(dPath.Value);
                    String dest = String.Empty;
                    IContentNode node = null;
                    // When recursive is present, its value is converted by the XAttribute bool
                    // cast as an XML boolean such as "true" or "1", and other text throws
                    // FormatException. Only in this branch does a missing wildcard default to
                    // "*.*"; the other branches use the shorter CreateDirectory overloads.
                    if (null != directory.Attribute("recursive"))
                    {
                        node = this.Owner.CreateDirectory(dPhysicalDirectory, (null != dWildcard) ? dWildcard.Value : "*.*", (bool)directory.Attribute("recursive"));
                    }
                    else if (null != dWildcard)
                    {
                        node = this.Owner.CreateDirectory(dPhysicalDirectory, dWildcard.Value);
                    }
                    else
                    {
                        node = this.Owner.CreateDirectory(dPhysicalDirectory);
                    }
                    // Destination handling matches the File loop: an empty value warns, and a
                    // differing existing zip path is logged while the first is kept.
                    if (null != dDestination)
                    {
                        dest = dDestination.Value;
                        if (String.IsNullOrEmpty(dest))
                        {
                            Log.WarningCtx(LOG_CTX, "Destination parameter is empty for Directory: {0}",
                                dPhysicalDirectory);
                        }
                        else if (node.Parameters.ContainsKey(Constants.Asset_ZipPath))
                        {
                            String otherDest = (String)node.Parameters[Constants.Asset_ZipPath];
                            if (String.Compare(dest, otherDest) != 0)
                            {
                                LogXmlInfo.Error(Log, dDestination,
                                    "Directory input: {0}, has multiple destinations: {1}, {2}.",
                                    (node as LORVIVIO.Pipeline.Content.Directory).AbsolutePath, otherDest, dest);
                            }
                        }
                        else
                        {
                            node.Parameters.Add(Constants.Asset_ZipPath, dest);
                        }
                    }
                    archive.Add(node);
                }

                XAttribute zaDupe = zipArchive.Attribute("duplicateBehaviour");
                // An absent attribute passes null, which resolves to LastFileWins.
                DuplicateBehaviour behaviour = ResolveDupeBehaviourString(null != zaDupe ? zaDupe.Value : null);
                // Dictionary.Add throws ArgumentException when the output node is already a key,
                // so two ZipArchive entries must not yield the same asset node.
                this.Assets.Add(output, new Tuple<IEnumerable<IContentNode>, DuplicateBehaviour>(archive, behaviour));
            }
        }
        #endregion // Private Methods
    }

} // LORVIVIO.Pipeline.Services.AssetPack namespace
