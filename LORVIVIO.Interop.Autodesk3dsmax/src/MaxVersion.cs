/*
 * Lists the supported 3ds Max releases and attaches per-release data to each: a display name, a
 * registry key path for each bitness, a per-user config folder for each bitness, and a tool folder
 * name. The extension methods read these attributes back by reflection. Each looks up the enum
 * field by its member name, filters by bitness where the attribute is declared twice, and takes
 * the first match. If there is no match, it throws ArgumentException. Autodesk3dsmax builds all
 * its registry and config paths from RegistryKey and UserConfigPath, and its filename switches
 * reject versions they do not list.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.ComponentModel;
using LORVIVIO.Base.Attributes;

namespace LORVIVIO.Interop.Autodesk3dsmax 
{
    /// <summary>
    /// DataContract with EnumMember on each value serialises values by member name. None (value 0)
    /// carries no other attributes, so each extension method below throws ArgumentException for it.
    /// </summary>
    [DataContract]
    public enum MaxVersion
    {
        [EnumMember]
        None,

        /// <summary>
        /// The 32-bit and 64-bit RegistryKey entries share one path and differ only through the
        /// RegistryView the caller opens, while the UserConfigPath entries differ by folder name.
        /// </summary>
        [FieldDisplayName("3dsmax 2009")]
        [RegistryKey(@"Software\Autodesk\3dsmax\11.0", false)]
        [RegistryKey(@"Software\Autodesk\3dsmax\11.0", true)]
        [UserConfigPath(Environment.SpecialFolder.LocalApplicationData, @"Autodesk\3dsmax\2009 - 32bit", false)]
        [UserConfigPath(Environment.SpecialFolder.LocalApplicationData, @"Autodesk\3dsmax\2009 - 64bit", true)]
        [ToolPath("max2009")]
        [EnumMember]
        Autodesk3dsmax2009 = 1,

        [FieldDisplayName("3dsmax 2010")]
        [RegistryKey(@"Software\Autodesk\3dsmax\12.0", false)]
        [RegistryKey(@"Software\Autodesk\3dsmax\12.0", true)]
        [UserConfigPath(Environment.SpecialFolder.LocalApplicationData, @"Autodesk\3dsmax\2010 - 32bit", false)]
        [UserConfigPath(Environment.SpecialFolder.LocalApplicationData, @"Autodesk\3dsmax\2010 - 64bit", true)]
        [ToolPath("max2010")]
        [EnumMember]
        Autodesk3dsmax2010 = 2,

        [FieldDisplayName("3dsmax 2011")]
        [RegistryKey(@"Software\Autodesk\3dsmax\13.0", false)]
        [RegistryKey(@"Software\Autodesk\3dsmax\13.0", true)]
        [UserConfigPath(Environment.SpecialFolder.LocalApplicationData, @"Autodesk\3dsmax\2011 - 32bit", false)]
        [UserConfigPath(Environment.SpecialFolder.LocalApplicationData, @"Autodesk\3dsmax\2011 - 64bit", true)]
        [ToolPath("max2011")]
        [EnumMember]
        Autodesk3dsmax2011 = 3,

        [FieldDisplayName("3dsmax 2012")]
        [RegistryKey(@"Software\Autodesk\3dsmax\14.0", false)]
        [RegistryKey(@"Software\Autodesk\3dsmax\14.0", true)]
        [UserConfigPath(Environment.SpecialFolder.LocalApplicationData, @"Autodesk\3dsmax\2012 - 32bit", false)]
        [UserConfigPath(Environment.SpecialFolder.LocalApplicationData, @"Autodesk\3dsmax\2012 - 64bit", true)]
        [ToolPath("max2012")]
        [EnumMember]
        Autodesk3dsmax2012 = 4,

        [FieldDisplayName("3dsmax 2013")]
        [RegistryKey(@"Software\Autodesk\3dsmax\15.0", false)]
        [RegistryKey(@"Software\Autodesk\3dsmax\15.0", true)]
        [UserConfigPath(Environment.SpecialFolder.LocalApplicationData, @"Autodesk\3dsmax\2013 - 32bit", false)]
        [UserConfigPath(Environment.SpecialFolder.LocalApplicationData, @"Autodesk\3dsmax\2013 - 64bit", true)]
        [ToolPath("max2013")]
        [EnumMember]
        Autodesk3dsmax2013 = 5,

        [FieldDisplayName("3dsmax 2014")]
        [RegistryKey(@"Software\Autodesk\3dsmax\16.0", false)]
        [RegistryKey(@"Software\Autodesk\3dsmax\16.0", true)]
        [UserConfigPath(Environment.SpecialFolder.LocalApplicationData, @"Autodesk\3dsmax\2014 - 32bit", false)]
        [UserConfigPath(Environment.SpecialFolder.LocalApplicationData, @"Autodesk\3dsmax\2014 - 64bit", true)]
        [ToolPath("max2014")]
        [EnumMember]
        Autodesk3dsmax2014 = 6,

        [FieldDisplayName("3dsmax 2015")]
        [RegistryKey(@"Software\Autodesk\3dsmax\17.0", false)]
        [RegistryKey(@"Software\Autodesk\3dsmax\17.0", true)]
        [UserConfigPath(Environment.SpecialFolder.LocalApplicationData, @"Autodesk\3dsmax\2015 - 32bit", false)]
        [UserConfigPath(Environment.SpecialFolder.LocalApplicationData, @"Autodesk\3dsmax\2015 - 64bit", true)]
        [ToolPath("max2015")]
        [EnumMember]
        Autodesk3dsmax2015 = 7,
    } // MaxVersion enum

    public static class MaxVersionExtensions
    {
        #region Static Controller Methods
        /// <summary>
        /// Example: Autodesk3dsmax2011 gives "3dsmax 2011".
        /// </summary>
        public static String GetDisplayName(this MaxVersion version)
        {
            Type type = version.GetType();
            // ToString gives the member name, which GetField resolves to the enum field that
            // carries the attributes; the other lookups repeat this pattern.
            System.Reflection.FieldInfo field = type.GetField(version.ToString());
            FieldDisplayNameAttribute[] attributes =
                (field.GetCustomAttributes(typeof(FieldDisplayNameAttribute), false) as FieldDisplayNameAttribute[]);
            FieldDisplayNameAttribute attr = attributes.FirstOrDefault();

            // If the attribute is null we simply throw an argument exception to say we 
            // don't know the version
            if (attr != null)
            {
                return attr.DisplayName;
            }
            else
            {
                throw new ArgumentException("3dsmax version has no FieldDisplayName defined.");
            }
        }

        /// <summary>
        /// Picks the attribute whose Is64Bit equals the flag; every named version declares both.
        /// Example: Autodesk3dsmax2014 with either flag gives "Software\Autodesk\3dsmax\16.0".
        /// </summary>
        public static String RegistryKey(this MaxVersion version, bool is64bit)
        {
            Type type = version.GetType();
            System.Reflection.FieldInfo field = type.GetField(version.ToString());
            RegistryKeyAttribute[] attributes =
                (field.GetCustomAttributes(typeof(RegistryKeyAttribute), false) as RegistryKeyAttribute[]);
            RegistryKeyAttribute attr = attributes.Where(a => (a.Is64Bit == is64bit)).FirstOrDefault();

            // If the attribute is null we simply throw an argument exception to say we 
            // don't know the version
            if (attr != null)
            {
                return attr.Key;
            }
            else
            {
                throw new ArgumentException("MotionBuilder version has no Registry Key defined.");
            }
        }

        public static String LanguageKey(this MaxVersion version, String langKey, bool is64bit)
        {
            Type type = version.GetType();
            System.Reflection.FieldInfo field = type.GetField(version.ToString());
            RegistryKeyAttribute[] attributes =
                (field.GetCustomAttributes(typeof(RegistryKeyAttribute), false) as RegistryKeyAttribute[]);
            RegistryKeyAttribute attr = attributes.Where(a => (a.Is64Bit == is64bit)).FirstOrDefault();

            // If the attribute is null we simply throw an argument exception to say we 
            // don't know the version
            if (attr != null)
            {
                return attr.Key;
            }
            else
            {
                throw new ArgumentException("MotionBuilder version has no Registry Key defined.");
            }
        }

        /// <summary>
        /// Returns the selected attribute's GetFullPath() result rather than its raw relative text;
        /// GetConfigDirectory appends the language folder to it.
        /// </summary>
        public static String UserConfigPath(this MaxVersion version, bool is64bit)
        {
            Type type = version.GetType();
            System.Reflection.FieldInfo field = type.GetField(version.ToString());
            UserConfigPathAttribute[] attributes =
                (field.GetCustomAttributes(typeof(UserConfigPathAttribute), false) as UserConfigPathAttribute[]);
            UserConfigPathAttribute attr = attributes.Where(a => (a.Is64Bit == is64bit)).FirstOrDefault();

            // If the attribute is null we simply throw an argument exception to say we 
            // don't know the version
            if (attr != null)
            {
                return (attr.GetFullPath());
            }
            else
            {
                throw new ArgumentException("3dsmax version has no User Config Path defined.");
            }
        }

        /// <summary>
        /// Takes the first ToolPath, ignoring bitness. Example: Autodesk3dsmax2015 gives "max2015".
        /// </summary>
        public static String ToolPath(this MaxVersion version)
        {
            Type type = version.GetType();
            System.Reflection.FieldInfo field = type.GetField(version.ToString());
            ToolPathAttribute[] attributes =
                (field.GetCustomAttributes(typeof(ToolPathAttribute), false) as ToolPathAttribute[]);
            ToolPathAttribute attr = attributes.FirstOrDefault();

            // If the attribute is null we simply throw an argument exception to say we 
            // don't know the version
            if (attr != null)
            {
                return attr.Path;
            }
            else
            {
                throw new ArgumentException("3dsmax version has no Tool Path defined.");
            }
        }
        #endregion // Static Controller Methods
    }
} // LORVIVIO.Interop.Autodesk3dsmax namespace
