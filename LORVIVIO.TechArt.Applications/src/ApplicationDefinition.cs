using System;
using System.IO;
using LORVIVIO.Configuration;
using LORVIVIO.TechArt.Extensions;

namespace LORVIVIO.TechArt.Applications
{

/// <summary>
/// Class for encapsulating the name of an application and its associated filepath info
/// </summary>
public class ApplicationDefinition
{
  /// <summary>
  /// Constructor.
  /// </summary>
  /// <param name="id">The applications unique ID.</param>
  /// <param name="name">Name of the application.</param>
  public ApplicationDefinition(Guid id, String name)
  {
    Id = id;
    Name = name;
    Type = ApplicationType.TechArt;
  }
  
  /// <summary>
  /// Constructor.
  /// </summary>
  /// <param name="id">The applications unique ID.</param>
  /// <param name="name">Name of the application.</param>
  /// <param name="type">Type of the application.</param>
  public ApplicationDefinition(Guid id, String name, ApplicationType type)
  {
    Id= id;
    Name = name;
    Type = type;
  }

  #region Public properties

  /// <summary>
  /// Get this applications unique ID.
  /// </summary>
  public Guid Id { get; }
  /// <summary>
  /// Get the application name.
  /// </summary>
  public String Name { get; }
  /// <summary>
  /// Get the application directory path.
  /// </summary>
  public string TokenizedDirectoryPath
  {
    get
    {
      switch (Type)
      {
        // TechArt tools sit one level deeper than Tools, e.g. Name "X" gives
        // "$(tools_root_path)\techart\bin\X"; the token is left unexpanded for the caller to
        // resolve.
        case ApplicationType.TechArt: return "$(tools_root_path)\\techart\\bin\\" + Name;
        case ApplicationType.Tools: return "$(tools_root_path)\\bin\\" + Name;

        default:
          // Any enum value without a case here fails on first access, so a new ApplicationType
          // needs a branch in both this property and GetDirectoryPath.
          throw new ArgumentOutOfRangeException();
      }
    }
  }

  /// <summary>
  /// Get the application executable file path.
  /// </summary>
  public string TokenizedExecutableFilePath => TokenizedDirectoryPath + "\\" + Name + ".exe";

  /// <summary>
  /// Get the application type.
  /// </summary>
  public ApplicationType Type { get; }

  public string GetExecutableFilePath(IConfig config)
  {
    // Mirrors TokenizedExecutableFilePath but with a real root from configuration instead of the
    // placeholder token.
    return Path.Combine(GetDirectoryPath(config), Name + ".exe");
  }

  public string GetDirectoryPath(IConfig config)
  {
    switch (Type)
    {
      // TechArtRootDirectory is called as a method while ToolsRootDirectory is read as a property;
      // the two roots come from different members of the configuration.
      case ApplicationType.TechArt: return Path.Combine(config.TechArtRootDirectory(), @"bin", Name);
      case ApplicationType.Tools: return Path.Combine(config.ToolsRootDirectory, @"bin", Name);

      default: throw new ArgumentOutOfRangeException();
    }
  }
  #endregion // Public properties

  #region Public Enum

  public enum ApplicationType
  {
    TechArt,

    Tools
  }

  #endregion
}

} // LORVIVIO.TechArt.Applications namespace
