/*
 * Loads and saves the expected tools and game versions, kept as two elements of a version.meta XML
 * file in the tools config directory. The constructor only fixes the path. Before Save, either
 * Reload must run or both setters must be called, because Save rejects a null version. Reload
 * fills a property only where its element exists and logs a warning otherwise. Save rereads the
 * file and rewrites just those two elements, so the rest of the document is kept.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Diagnostics;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration.Installer;

namespace LORVIVIO.Configuration.Implementation
{

/// <summary>
/// Tools version.  This represents the version of the pipeline that the 
/// code supports; associated with the version metadata (under tools/config).
/// </summary>
internal class 
ToolsVersion :
    IWriteableToolsVersion
{
    #region Constants
    private const String XmlElemExpectedToolsVersion = "ExpectedToolsVersion";
    private const String XmlElemExpectedGameVersion = "ExpectedGameVersion";
    #endregion // Constants

    #region Fields
    private readonly String _filename;
    #endregion // Fields

    #region Constructor(s)
    /// <summary>
    /// Constructor; the version metadata file lives in the tools config directory.
    /// </summary>
    public ToolsVersion(ILog log, IConfig config)
    {
        // Nothing is read here, so both version properties stay null until Reload or a setter
        // runs.
        _filename = Path.Combine(config.ToolsConfigDirectory, "version.meta");
    }
    #endregion // Constructor(s)

    #region Properties
    public String Filename { get { return (_filename); } }

    public IVersion ExpectedToolsVersion { get; set; }
    public IVersion ExpectedGameVersion { get; set; }
    #endregion // Properties

    #region Methods
    /// <summary>
    /// Reload version information from metadata.
    /// </summary>
    public void
    Reload(ILog log)
    {
        if (!File.Exists(Filename))
        {
            // Debug.Fail stops only in debug builds, where it is compiled in; the throw that
            // follows covers every build.
            Debug.Fail(String.Format("Version metadata '{0}' does not exist.", Filename));
            throw new ConfigurationException(
                String.Format("Version metadata '{0}' does not exist.", Filename)) { Filename = Filename };
        }

        // These load options attach the file's URI and line positions to each node.
        XDocument xmlDoc = XDocument.Load(Filename, LoadOptions.SetBaseUri | LoadOptions.SetLineInfo);
        ParseVersionConfig(log, xmlDoc);
    }

    /// <summary>
    /// Set the new expected game version.
    /// </summary>
    /// <param name="label"></param>
    public void
    SetExpectedGameVersion(String label)
    {
        // The label goes straight to the Version constructor, and nothing is written to disk until
        // Save.
        this.ExpectedGameVersion = new Version(label);
    }

    /// <summary>
    /// Set the new expected tools version.
    /// </summary>
    /// <param name="label"></param>
    public void
    SetExpectedToolsVersion(String label)
    {
        // Like the game version setter, this only changes memory; Save persists it.
        this.ExpectedToolsVersion = new Version(label);
    }

    /// <summary>
    /// Save changes made to version.meta file.
    /// </summary>
    public void
    Save(ILog log)
    {
        // Both null checks run before the file is touched, so a missing version never produces a
        // partial write.
        if (null == this.ExpectedGameVersion)
            throw (new NullReferenceException("ExpectedGameVersion does not exist in ToolsVersion."));
        if (null == this.ExpectedToolsVersion)
            throw (new NullReferenceException("ExpectedToolsVersion does not exist in ToolsVersion."));
        if (!File.Exists(Filename))
        {
            Debug.Fail("Version metadata '" + Filename + "' does not exist.");
            throw (new ConfigurationException("Version metadata '" + Filename + "' does not exist.")
                { Filename = Filename });
        }

        XDocument xmlDoc = XDocument.Load(Filename, LoadOptions.SetBaseUri | LoadOptions.SetLineInfo);
        
        // An existing element has its text replaced, and a missing one is appended to the root.
        // For example, a file lacking ExpectedToolsVersion gains it as the root's last child.
        XElement xmlExpectedToolsVersionElem = xmlDoc.Root.Element(XmlElemExpectedToolsVersion);
        if (null != xmlExpectedToolsVersionElem)
            xmlExpectedToolsVersionElem.Value = this.ExpectedToolsVersion.Label;
        else
            xmlDoc.Root.Add(new XElement(XmlElemExpectedToolsVersion, this.ExpectedToolsVersion.Label));

        XElement xmlExpectedGameVersionElem = xmlDoc.Root.Element(XmlElemExpectedGameVersion);
        if (null != xmlExpectedGameVersionElem)
            xmlExpectedGameVersionElem.Value = this.ExpectedGameVersion.Label;
        else
            xmlDoc.Root.Add(new XElement(XmlElemExpectedGameVersion, this.ExpectedGameVersion.Label));

        // Save version metadata to disk.
        xmlDoc.Save(Filename);
    }
    #endregion // Methods

    #region Private Methods
    private void 
    ParseVersionConfig(ILog log, XDocument xmlDoc)
    {
        // A missing element leaves the property at its previous value, which is null on a first
        // Reload, and a null value later makes Save throw.
        XElement xmlToolsVersionElem = xmlDoc.Root.Element(XmlElemExpectedToolsVersion);
        if (null != xmlToolsVersionElem)
            ExpectedToolsVersion = new Version(xmlToolsVersionElem);
        else
            log.Warning("Version metadata missing '{0}' tag.", XmlElemExpectedToolsVersion);

        XElement xmlGameVersionElem = xmlDoc.Root.Element(XmlElemExpectedGameVersion);
        if (null != xmlGameVersionElem)
            ExpectedGameVersion = new Version(xmlGameVersionElem);
        else
            log.Warning("Version metadata missing '{0}' tag.", XmlElemExpectedGameVersion);
    }
    #endregion // Private methods
}

} // LORVIVIO.Configuration.Implementation namespace
