using System;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;

namespace LORVIVIO.Configuration
{
    internal static class ConfigurationMessageCodes
    {
        #region Constants
        /// <summary>
        /// Every code is emitted with this prefix and its number, so CFG0001 has prefix CFG and
        /// number 1. Numbers must stay unique within this class.
        /// </summary>
        private const string Prefix = "CFG";

        #region General Codes
        /// <summary>
        /// "Missing Configuration File: '{0}'."
        /// </summary>
        public static readonly LoggableMessageCode CFG0001 = 
            new ConfigurationMessageCode(1, LogLevel.Error, "Missing Configuration File: '{0}'.");

        /// <summary>
        /// "Fatal missing, unexpected or invalid XML configuration structure: {0}."
        /// </summary>
        public static readonly LoggableMessageCode CFG0002 = 
            new ConfigurationMessageCode(2, LogLevel.Error, "Fatal missing, unexpected or invalid XML configuration structure: {0}.");

        /// <summary>
        /// "Non-fatal missing, unexpected or invalid XML configuration structure: {0}."
        /// </summary>
        public static readonly LoggableMessageCode CFG0003 =
            new ConfigurationMessageCode(3, LogLevel.Warning, "Non-fatal missing, unexpected or invalid XML configuration structure: {0}.");

        
        /// <summary>
        /// "User-specified Core Project '{0}' cannot be found."
        /// </summary>
        public static readonly LoggableMessageCode CFG0004 =
            new ConfigurationMessageCode(4, LogLevel.Error, "User-specified Core Project '{0}' cannot be found.");

        /// <summary>
        /// "User-specified DLC Project '{0}' cannot be found."
        /// </summary>
        public static readonly LoggableMessageCode CFG0005 =
            new ConfigurationMessageCode(5, LogLevel.Error, "User-specified DLC Project '{0}' cannot be found.");
        #endregion // General Codes

        #region Local Settings Codes
        /// <summary>
        /// "There was a fatal exception loading the local.xml configuration file."
        /// </summary>
        public static readonly LoggableMessageCode CFG0006 =
            new ConfigurationMessageCode(6, LogLevel.Error, "There was a fatal exception loading the local.xml configuration file.");

        /// <summary>
        /// "There are newer configuration settings missing in the local settings XML file. Please reinstall tools."
        /// </summary>
        public static readonly LoggableMessageCode CFG0007 =
                    new ConfigurationMessageCode(7, LogLevel.Warning, "There are newer configuration settings missing in the local settings XML file. Please reinstall tools.");
        #endregion // Local Settings Codes

        #region Content Pack Codes
        /// <summary>
        /// "Missing Content Pack Configuration File: '{0}'. Content Pack will be unavailable."
        /// </summary>
        public static readonly LoggableMessageCode CFG0008 = 
            new ConfigurationMessageCode(8, LogLevel.Warning, "Missing Content Pack Configuration File: '{0}'. Content Pack will be unavailable.");

        /// <summary>
        /// "No Content Pack Configuration File for '{0}' project."
        /// </summary>
        public static readonly LoggableMessageCode CFG0009 =
            new ConfigurationMessageCode(9, LogLevel.Info, "No Content Pack Configuration File for '{0}' project.");

        /// <summary>
        /// "Content Pack '{0}' ({1}) does not define a Content Pack Type."
        /// </summary>
        public static readonly LoggableMessageCode CFG0010 = 
            new ConfigurationMessageCode(10, LogLevel.Error, "Content Pack '{0}' ({1}) does not define a Content Pack Type.");

        /// <summary>
        /// "Content Pack '{0}' ({1}) defines a Previous Content Pack but it is not required."
        /// </summary>
        public static readonly LoggableMessageCode CFG0011 =
            new ConfigurationMessageCode(11, LogLevel.Warning, "Content Pack '{0}' ({1}) defines a Previous Content Pack but it is not required.");

        /// <summary>
        /// "Content Pack '{0}' ({1}) requires a Previous Content Pack to be defined."
        /// </summary>
        public static readonly LoggableMessageCode CFG0012 = 
            new ConfigurationMessageCode(12, LogLevel.Error, "Content Pack '{0}' ({1}) requires a Previous Content Pack to be defined.");

        /// <summary>
        /// "Duplicate target platform key found ('{0}') for branch '{1}'. Configuration file error; second target will be ignored."
        /// </summary>
        public static readonly LoggableMessageCode CFG0013 =
            new ConfigurationMessageCode(13, LogLevel.Error, "Duplicate target platform key found ('{0}') for branch '{1}'. Configuration file error; second target will be ignored.");

        /// <summary>
        /// "Unrecognised target type '{0}' for branch '{1}'. Configuration file error."
        /// </summary>
        public static readonly LoggableMessageCode CFG0014 =
            new ConfigurationMessageCode(14, LogLevel.Error, "Unrecognised target type '{0}' for branch '{1}'. Configuration file error.");

        /// <summary>
        /// "Sparse Target '{0}' uses Target '{1}' which is not available for branch. Configuration file error."
        /// </summary>
        public static readonly LoggableMessageCode CFG0015 =
            new ConfigurationMessageCode(15, LogLevel.Error, "Sparse Target '{0}' uses Target '{1}' which is not available for branch. Configuration file error.");

        /// <summary>
        /// "Error parsing Content Pack. The Content Pack configuration is possibly out of date."
        /// </summary>
        public static readonly LoggableMessageCode CFG0016 =
            new ConfigurationMessageCode(16, LogLevel.Error, "Error parsing Content Pack. The Content Pack configuration is possibly out of date.");

        /// <summary>
        /// "Content Pack '{0}' ({1}) defines a Base Content Pack but it is not required."
        /// </summary>
        public static readonly LoggableMessageCode CFG0017 =
            new ConfigurationMessageCode(17, LogLevel.Warning, "Content Pack '{0}' ({1}) defines a Base Content Pack but it is not required.");

        /// <summary>
        /// "Content Pack '{0}' ({1}) requires a Base Content Pack to be defined."
        /// </summary>
        public static readonly LoggableMessageCode CFG0018 =
            new ConfigurationMessageCode(18, LogLevel.Error, "Content Pack '{0}' ({1}) requires a Base Content Pack to be defined.");

        /// <summary>
        /// "Content Pack '{0}' ({1}) failed to parse the ContentPackType: '{2}'."
        /// </summary>
        public static readonly LoggableMessageCode CFG0019 =
    new ConfigurationMessageCode(19, LogLevel.Error, "Content Pack '{0}' ({1}) failed to parse the ContentPackType: '{2}'.");

        /// <summary>
        /// "Content Pack '{0}' ({1}) did not recognise a ContentPackFlag: '{2}'."
        /// </summary>
        public static readonly LoggableMessageCode CFG0020 =
new ConfigurationMessageCode(20, LogLevel.Warning, "Content Pack '{0}' ({1}) did not recognise a ContentPackFlag: '{2}'.");
        #endregion // Content Pack Codes
        #endregion //Constants

        #region Message Codes
        /// <summary>
        /// A configuration message code.
        /// </summary>
        private class ConfigurationMessageCode : LoggableMessageCode
        {
            /// <summary>
            /// The number is a UInt16, so codes are limited to 0 to 65535.
            /// </summary>
            public ConfigurationMessageCode(UInt16 number, LogLevel level, String messageFormat)
                : base(ConfigurationMessageCodes.Prefix, number, level, messageFormat)
            {
            }
        }
        #endregion // Message Codes 
    }
}
