namespace LORVIVIO.Configuration
{
    using LORVIVIO.Configuration.Attributes;

    /// <summary>
    /// 
    /// </summary>
    /// This enumeration describes the build labels stored within 
    /// the configuration.  Each must support a constant attribute
    /// as well for when looking up within a configuration.
    public enum Label
    {
        /// <summary>
        /// None has no constant attribute, so it has no configuration key and cannot be looked up.
        /// </summary>
        None,
        
        /// <summary>
        /// Every other member needs a ConfigurationConstant name for lookup in the configuration.
        /// </summary>
        [ConfigurationConstant("build_version")]
        BuildVersion,
        
        [ConfigurationConstant("tools_version")]
        ToolsVersion,

        [ConfigurationConstant("automation_version")]
        AutomationVersion,

        [ConfigurationConstant("build_package_tools")]
        BuildPackageTools
    } // Label
} // LORVIVIO.Configuration
