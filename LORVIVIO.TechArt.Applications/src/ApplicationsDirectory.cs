/*
 * Holds one shared ApplicationDefinition per known tool, built once in the static constructor and
 * exposed through read-only static properties. Callers read a property and then ask the definition
 * for its tokenized or config-resolved directory and executable paths.
 */
using System;

namespace LORVIVIO.TechArt.Applications
{
public static class ApplicationsDirectory
{
  /// <summary>
  /// Runs once, before the first access to any property. If any Guid.Parse call threw here, type
  /// initialization would fail and every later property access would throw
  /// TypeInitializationException.
  /// </summary>
  static ApplicationsDirectory()
  {
    // The two-argument constructor defaults to the TechArt type, so the tokenized executable path
    // becomes
    // "$(tools_root_path)\techart\bin\LORVIVIO.TechArt.Tool.CommandMonitor\LORVIVIO.TechArt.Tool.CommandMonitor.exe",
    // with Name used as both the folder and the file name.
    CommandMonitor =
        new ApplicationDefinition(Guid.Parse("8F8080D2-425C-4D9B-9B98-AA4F1C52F662"),
                                  "LORVIVIO.TechArt.Tool.CommandMonitor");
    CommandProcessor =
        new ApplicationDefinition(Guid.Parse("096A1722-A194-4130-B23B-14431C3F8559"),
                                  "LORVIVIO.TechArt.Tool.CommandProcessor");
    TerrainManager =
        new ApplicationDefinition(Guid.Parse("BB49E88C-AB6A-40C2-9439-6EE790CB4AEB"),
                                  "LORVIVIO.TechArt.Tool.TerrainManager");
    TerrainMaterialManager =
        new ApplicationDefinition(Guid.Parse("52FFF98C-BCC4-4F1E-937D-0ABC7E53FFD9"),
                                  "LORVIVIO.TechArt.Tool.TerrainMaterialManager");
    TerrainEditor =
        new ApplicationDefinition(Guid.Parse("E4E16591-2D74-4A70-9123-3C2634A20C5C"),
                                  "LORVIVIO.TechArt.Tool.TerrainEditor");
    ManagedSync =
        new ApplicationDefinition(Guid.Parse("572AF338-0888-46E8-ACAF-D8A5EBBB08A9"),
                                  "LORVIVIO.TechArt.Tool.ManagedSync");
    TimeCycleEditor =
        new ApplicationDefinition(Guid.Parse("9D4003E7-23EC-44AA-A365-CF8C251CBE7F"),
                                  "LORVIVIO.TechArt.Tool.TimeCycleEditor");
    // The Tools type drops the techart segment, giving the tokenized executable path
    // "$(tools_root_path)\bin\PythonLauncher\PythonLauncher.exe".
    PythonLauncher =
        new ApplicationDefinition(Guid.Parse("11D64DB8-BE77-4496-B605-8D6DA7D0FE2F"),
                                  "PythonLauncher",
                                  ApplicationDefinition.ApplicationType.Tools);
    QuickLaunch =
        new ApplicationDefinition(Guid.Parse("ECCA1ADF-B0F5-4F20-B355-B9E9953FD9B3"),
                                  "LORVIVIO.TechArt.Tool.QuickLaunch");
    WorldMachineLauncher =
        new ApplicationDefinition(Guid.Parse("7AB9F14B-4F94-43C7-97D4-9BE4501E0A1B"),
                                  "LORVIVIO.TechArt.Tool.WorldMachineLauncher");
    // This GUID text is lowercase, unlike the others. Guid.Parse ignores case, so it parses the
    // same way.
    AnimSceneDataCollector =
        new ApplicationDefinition(Guid.Parse("bf34b2b4-2f5a-45c1-9537-67f832ab80e0"),
                                  "LORVIVIO.TechArt.Tool.AnimSceneDataCollector");
    MaxLauncher =
        new ApplicationDefinition(Guid.Parse("F82E782C-CDC8-44B5-91E8-BD99E53E61B4"),
                                  "MaxLauncher",
                                  ApplicationDefinition.ApplicationType.Tools);
    HoudiniLauncher =
        new ApplicationDefinition(Guid.Parse("2AC75AA0-427D-4EA7-B2C5-D243780EBD37"),
                                  "HoudiniLauncher",
                                  ApplicationDefinition.ApplicationType.Tools);
    TerrainImageEditor =
        new ApplicationDefinition(Guid.Parse("58B51083-5A86-4613-A843-4E6AE3BAB0CB"),
                                  "LORVIVIO.TechArt.Tool.TerrainImageEditor");
    // The Name string is "MetadataEditor", spelled differently from the property. The paths use
    // Name, so the folder and executable are MetadataEditor\MetadataEditor.exe.
    MetaDataEditor =
        new ApplicationDefinition(Guid.Parse("A41FE28E-52DA-4959-867C-991179F71BB7"),
                                  "MetadataEditor",
                                  ApplicationDefinition.ApplicationType.Tools);
    RocketLauncher =
        new ApplicationDefinition(Guid.Parse("6EB24985-851C-4C05-88D5-F8C2E693F902"),
                                  "RocketLauncher",
                                  ApplicationDefinition.ApplicationType.Tools);
    FacialRiggingEditor =
        new ApplicationDefinition(Guid.Parse("DD245EF7-D1ED-4418-A7E8-CC8F5B64867C"),
                                  "LORVIVIO.TechArt.Tool.FacialRiggingEditor");
    TerrainPipelineProcessor =
        new ApplicationDefinition(Guid.Parse("C8AC5D13-C88F-4B73-91F4-11E284484C85"),
                                  "LORVIVIO.TechArt.Tool.TerrainPipelineProcessor");
  }

  /// <summary>
  /// Get-only static auto-properties can only be assigned in the static constructor, so each caller
  /// receives the same instance. The order here differs from the order of assignment, which has no
  /// effect.
  /// </summary>
  public static ApplicationDefinition AnimSceneDataCollector { get; }

  public static ApplicationDefinition CommandMonitor { get; }

  public static ApplicationDefinition CommandProcessor { get; }

  public static ApplicationDefinition ManagedSync { get; }

  public static ApplicationDefinition MaxLauncher { get; }

  public static ApplicationDefinition HoudiniLauncher { get; }

  public static ApplicationDefinition MetaDataEditor { get; }

  public static ApplicationDefinition PythonLauncher { get; }

  public static ApplicationDefinition QuickLaunch { get; }

  public static ApplicationDefinition TerrainEditor { get; }

  public static ApplicationDefinition TerrainImageEditor { get; }

  public static ApplicationDefinition TerrainManager { get; }

  public static ApplicationDefinition TerrainMaterialManager { get; }

  public static ApplicationDefinition TimeCycleEditor { get; }

  public static ApplicationDefinition WorldMachineLauncher { get; }
  public static ApplicationDefinition RocketLauncher { get; }
  public static ApplicationDefinition FacialRiggingEditor { get; }
  /// <summary>
  /// Adding a tool takes both a property here and an assignment in the static constructor; a
  /// property with no assignment stays null.
  /// </summary>
  public static ApplicationDefinition TerrainPipelineProcessor { get; }
}

} // LORVIVIO.TechArt.Applications namespace
