using System;
using System.Xml.Linq;
using LORVIVIO.Base.Extensions;

namespace LORVIVIO.Configuration.Implementation
{

/// <summary>
/// Version control settings for version control server.
/// </summary>
internal class 
VersionControlSettings :
    IVersionControlSettings
{
    #region Fields
    /// <summary>
    /// The fields are readonly and there are no setters, so the settings never change after
    /// construction.
    /// </summary>
    private readonly String _server;
    private readonly String _username;
    private readonly String _workspace;
    #endregion // Fields

    #region Constructor(s)
    /// <summary>
    /// Constructor for version control settings from XML Element (for serialisation).
    /// </summary>
    /// <param name="xmlElem"></param>
    internal VersionControlSettings(XElement xmlElem)
    {
        // Each value is read once from its same-named child element of xmlElem.
        _server = xmlElem.GetSubElementValue<String>("Server");
        _username = xmlElem.GetSubElementValue<String>("Username");
        _workspace = xmlElem.GetSubElementValue<String>("Workspace");
    }

    /// <summary>
    /// Constructor for version control settings.
    /// </summary>
    /// <param name="server"></param>
    /// <param name="username"></param>
    /// <param name="workspace"></param>
    internal VersionControlSettings(String server, String username, String workspace)
    {
        // Values are stored as given, with no checks, so null or empty strings pass through to the
        // properties.
        _server = server;
        _username = username;
        _workspace = workspace;
    }
    #endregion // Constructor(s)

    #region IVersionControlSettings Interface Methods
    /// <summary>
    /// Version control server of configured project.
    /// </summary>
    public String Server { get { return (_server); } }

    /// <summary>
    /// Version control username.
    /// </summary>
    public String Username { get { return (_username); } }

    /// <summary>
    /// Version control workspace.
    /// </summary>
    public String Workspace { get { return (_workspace); } }
    #endregion // IVersionControlSettings Interface Methods
}

} // LORVIVIO.Configuration.Implementation namespace
