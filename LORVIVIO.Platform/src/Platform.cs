/*
 * Defines the target platforms as an enum whose members carry their settings as attributes, plus
 * small companion enums for generation, feature flags, resource compression and texture template
 * modifiers. Nothing here computes anything: each per-platform value, such as the builder name,
 * extension character, byte order, bitness, generation or icon, exists only as an attribute
 * argument on a member, so it can be reached only by reading the field's attributes through
 * reflection. PlatformGeneration, PlatformFeatures and TextureTemplateModifiers appear as those
 * arguments. ResourceCompressionType is not referenced here.
 */
using LORVIVIO.Base.Attributes;
using LORVIVIO.Platform.Attributes;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace LORVIVIO.Platform
{
    /// <summary>
    /// Project Platform Enum
    /// </summary>
    [DataContract]
    [Serializable]
    [SuppressMessage("StyleCop.CSharp.SpacingRules", "SA1025:CodeMustNotContainMultipleWhitespaceInARow", Justification = "Makes the enum display nicely in code.")]
    [TypeScriptEnum]
    public enum Platform
    {
        /// <summary>
        /// Value 0, so it is the default of an uninitialised Platform. Unlike every other member,
        /// it has no GamePlatformString, texture template, Is64BitArchitecture or
        /// ImageMonikerWithId attribute, so a lookup of those on this member finds nothing.
        /// </summary>
        [EnumMember]
        [RagebuilderPlatform("independent")]
        [FieldDisplayName("Export")]
        [PlatformExtensionCharacter('i')]
        [PlatformEndianness(Endianness.LittleEndian)]
        [PlatformGenerationAndFeatures(PlatformGeneration.None, PlatformFeatures.All)]
        [DisplayIcon("pack://application:,,,/LORVIVIO.Platform;component/Resources/independent16.png")]
        Independent,

        /// <summary>
        /// Member values come from position (Independent 0, Win32 1, Win64 2, and so on), so
        /// inserting or reordering members renumbers every later one for anything that stores the
        /// number. This is one of only three members marked 32-bit.
        /// </summary>
        [EnumMember]
        [RagebuilderPlatform("win32")]
        [GamePlatformString("Win32")]
        [RagebuilderTextureTemplate(".win32.tcp")]
        [FieldDisplayName("Windows x86")]
        [PlatformExtensionCharacter('w')]
        [PlatformEndianness(Endianness.LittleEndian)]
        [Is64BitArchitecture(false)]
        [PlatformGenerationAndFeatures(PlatformGeneration.Seventh, PlatformFeatures.All)]
        [DisplayIcon("pack://application:,,,/LORVIVIO.Platform;component/Resources/windows16.png")]
        [ImageMonikerWithId("1A8D0068-DCCB-4901-A253-E77C72CCDCF2")]
        Win32,

        /// <summary>
        /// Its extension character 'y' is also used by Win64Uhd, so that character alone does not
        /// identify one member.
        /// </summary>
        [EnumMember]
        [RagebuilderPlatform("win64")]
        [GamePlatformString("Win64")]
        [RagebuilderTextureTemplate(".win64.tcp")]
        [FieldDisplayName("Windows x64")]
        [PlatformExtensionCharacter('y')]
        [PlatformEndianness(Endianness.LittleEndian)]
        [Is64BitArchitecture(true)]
        [VisualStudioPlatform("x64")]
        [PlatformGenerationAndFeatures(PlatformGeneration.Eighth, PlatformFeatures.All)]
        [DisplayIcon("pack://application:,,,/LORVIVIO.Platform;component/Resources/windows16.png")]
        [ImageMonikerWithId("1A8D0068-DCCB-4901-A253-E77C72CCDCF2")]
        Win64,

        /// <summary>
        /// This member and Xbox360 are the only big-endian ones. They are also, with Win32, the
        /// only members marked 32-bit.
        /// </summary>
        [EnumMember]
        [RagebuilderPlatform("ps3")]
        [GamePlatformString("PlayStation3")]
        [RagebuilderTextureTemplate(".ps3.tcp")]
        [FieldDisplayName("PlayStation 3")]
        [PlatformExtensionCharacter('c')]
        [PlatformEndianness(Endianness.BigEndian)]
        [Is64BitArchitecture(false)]
        [PlatformGenerationAndFeatures(PlatformGeneration.Seventh, PlatformFeatures.All)]
        [DisplayIcon("pack://application:,,,/LORVIVIO.Platform;component/Resources/playstation16.png")]
        [ImageMonikerWithId("D7950926-D945-447E-925D-459F70483A10")]
        PS3,

        /// <summary>
        /// The builder name "xenon" does not match the member name or the texture template
        /// ".xenon.tcp" pattern of other members. Like Win32, PS3, Android and AppleIos, it has no
        /// VisualStudioPlatform attribute.
        /// </summary>
        [EnumMember]
        [RagebuilderPlatform("xenon")]
        [GamePlatformString("Xbox360")]
        [RagebuilderTextureTemplate(".xenon.tcp")]
        [FieldDisplayName("Xbox 360")]
        [PlatformExtensionCharacter('x')]
        [PlatformEndianness(Endianness.BigEndian)]
        [Is64BitArchitecture(false)]
        [PlatformGenerationAndFeatures(PlatformGeneration.Seventh, PlatformFeatures.All)]
        [DisplayIcon("pack://application:,,,/LORVIVIO.Platform;component/Resources/xbox16.png")]
        [ImageMonikerWithId("229D4EED-692D-4855-B051-9E1FB6D030FE")]
        Xbox360,

        /// <summary>
        /// The builder name is "orbis" but the texture template is ".ps4.tcp", so template names
        /// cannot be derived from builder names. PS4Pro repeats most of these attributes.
        /// </summary>
        [EnumMember]
        [RagebuilderPlatform("orbis")]
        [GamePlatformString("PlayStation4")]
        [RagebuilderTextureTemplate(".ps4.tcp")]
        [FieldDisplayName("PlayStation 4")]
        [PlatformExtensionCharacter('o')]
        [PlatformEndianness(Endianness.LittleEndian)]
        [Is64BitArchitecture(true)]
        [VisualStudioPlatform("Orbis")]
        [PlatformGenerationAndFeatures(PlatformGeneration.Eighth, PlatformFeatures.All)]
        [DisplayIcon("pack://application:,,,/LORVIVIO.Platform;component/Resources/playstation16.png")]
        [ImageMonikerWithId("D7950926-D945-447E-925D-459F70483A10")]
        PS4,

        /// <summary>
        /// Extension character 'd' and builder name "durango" are shared with XboxOneX and
        /// XboxOneGdk.
        /// </summary>
        [EnumMember]
        [RagebuilderPlatform("durango")]
        [GamePlatformString("XboxOne")]
        [RagebuilderTextureTemplate(".xb1.tcp")]
        [FieldDisplayName("Xbox One")]
        [PlatformExtensionCharacter('d')]
        [PlatformEndianness(Endianness.LittleEndian)]
        [Is64BitArchitecture(true)]
        [VisualStudioPlatform("Durango")]
        [PlatformGenerationAndFeatures(PlatformGeneration.Eighth, PlatformFeatures.All)]
        [DisplayIcon("pack://application:,,,/LORVIVIO.Platform;component/Resources/xbox16.png")]
        [ImageMonikerWithId("229D4EED-692D-4855-B051-9E1FB6D030FE")]
        XboxOne,

        /// <summary>
        /// Generation is None, as for Independent and AppleIos, although it is marked 64-bit. Its
        /// GamePlatformString is lower-case, unlike most members.
        /// </summary>
        [EnumMember]
        [RagebuilderPlatform("android")]
        [GamePlatformString("android")]
        [RagebuilderTextureTemplate(".android.tcp")]
        [FieldDisplayName("Android")]
        [PlatformExtensionCharacter('a')]
        [PlatformEndianness(Endianness.LittleEndian)]
        [Is64BitArchitecture(true)]
        [PlatformGenerationAndFeatures(PlatformGeneration.None, PlatformFeatures.All)]
        [DisplayIcon("pack://application:,,,/LORVIVIO.Platform;component/Resources/android16.png")]
        [ImageMonikerWithId("D7A6E5F2-64BB-44AA-A2DE-BDE4E075BEA2")]
        Android,

        /// <summary>
        /// Extension character 's' is used by this member only.
        /// </summary>
        [EnumMember]
        [RagebuilderPlatform("ios")]
        [GamePlatformString("ios")]
        [RagebuilderTextureTemplate(".ios.tcp")]
        [FieldDisplayName("Apple iOS")]
        [PlatformExtensionCharacter('s')]
        [PlatformEndianness(Endianness.LittleEndian)]
        [Is64BitArchitecture(true)]
        [PlatformGenerationAndFeatures(PlatformGeneration.None, PlatformFeatures.All)]
        [DisplayIcon("pack://application:,,,/LORVIVIO.Platform;component/Resources/appleios16.png")]
        [ImageMonikerWithId("EAEF2D1B-7EBD-45AE-B68C-33570C0BBB9C")]
        AppleIos,

        /// <summary>
        /// Differs from PS4 only in its display name, the UHD texture modifier and
        /// SparsePlatform(Platform.PS4). It sits after AppleIos, so its value is 9, not 6.
        /// </summary>
        [EnumMember]
        [RagebuilderPlatform("orbis")]
        [GamePlatformString("PlayStation4")]
        [RagebuilderTextureTemplate(".ps4.tcp", TextureTemplateModifiers.UHD)]
        [FieldDisplayName("PlayStation 4 Pro")]
        [PlatformExtensionCharacter('o')]
        [PlatformEndianness(Endianness.LittleEndian)]
        [SparsePlatform(Platform.PS4)]
        [Is64BitArchitecture(true)]
        [VisualStudioPlatform("Orbis")]
        [PlatformGenerationAndFeatures(PlatformGeneration.Eighth, PlatformFeatures.All)]
        [DisplayIcon("pack://application:,,,/LORVIVIO.Platform;component/Resources/playstation16.png")]
        [ImageMonikerWithId("D7950926-D945-447E-925D-459F70483A10")]
        PS4Pro,

        /// <summary>
        /// Follows the same pattern against XboxOne: same builder name, character and template,
        /// plus UHD and SparsePlatform(Platform.XboxOne). Its value is 10.
        /// </summary>
        [EnumMember]
        [RagebuilderPlatform("durango")]
        [GamePlatformString("XboxOne")]
        [RagebuilderTextureTemplate(".xb1.tcp", TextureTemplateModifiers.UHD)]
        [FieldDisplayName("Xbox One X")]
        [PlatformExtensionCharacter('d')]
        [PlatformEndianness(Endianness.LittleEndian)]
        [SparsePlatform(Platform.XboxOne)]
        [Is64BitArchitecture(true)]
        [VisualStudioPlatform("Durango")]
        [PlatformGenerationAndFeatures(PlatformGeneration.Eighth, PlatformFeatures.All)]
        [DisplayIcon("pack://application:,,,/LORVIVIO.Platform;component/Resources/xbox16.png")]
        [ImageMonikerWithId("229D4EED-692D-4855-B051-9E1FB6D030FE")]
        XboxOneX,

        /// <summary>
        /// Follows the same pattern against Win64 and has value 11. Anything grouping members by
        /// builder name "win64" gets both Win64 and this member.
        /// </summary>
        [EnumMember]
        [RagebuilderPlatform("win64")]
        [GamePlatformString("Win64")]
        [RagebuilderTextureTemplate(".win64.tcp", TextureTemplateModifiers.UHD)]
        [FieldDisplayName("Windows x64 UHD")]
        [PlatformExtensionCharacter('y')]
        [PlatformEndianness(Endianness.LittleEndian)]
        [SparsePlatform(Platform.Win64)]
        [Is64BitArchitecture(true)]
        [VisualStudioPlatform("x64")]
        [PlatformGenerationAndFeatures(PlatformGeneration.Eighth, PlatformFeatures.All)]
        [DisplayIcon("pack://application:,,,/LORVIVIO.Platform;component/Resources/windows16.png")]
        [ImageMonikerWithId("1A8D0068-DCCB-4901-A253-E77C72CCDCF2")]
        Win64Uhd,

        /// <summary>
        /// Extension character 'l' is used by this member only.
        /// </summary>
        [EnumMember]
        [RagebuilderPlatform("linux")]
        [GamePlatformString("Linux")]
        [RagebuilderTextureTemplate(".linux.tcp")]
        [FieldDisplayName("Linux")]
        [PlatformExtensionCharacter('l')]
        [PlatformEndianness(Endianness.LittleEndian)]
        [Is64BitArchitecture(true)]
        [VisualStudioPlatform("Linux")]
        [PlatformGenerationAndFeatures(PlatformGeneration.Eighth, PlatformFeatures.All)]
        [DisplayIcon("pack://application:,,,/LORVIVIO.Platform;component/Resources/linux16.png")]
        [ImageMonikerWithId("38fe8596-3860-45c3-a74d-142210fc6fa4")]
        Linux,

        /// <summary>
        /// Its VisualStudioPlatform "Yeti" and its icon use a name that differs from the builder
        /// name "ggp".
        /// </summary>
        [EnumMember]
        [RagebuilderPlatform("ggp")]
        [GamePlatformString("ggp")]
        [RagebuilderTextureTemplate(".ggp.tcp")]
        [FieldDisplayName("GGP")]
        [PlatformExtensionCharacter('g')]
        [PlatformEndianness(Endianness.LittleEndian)]
        [Is64BitArchitecture(true)]
        [VisualStudioPlatform("Yeti")]
        [PlatformGenerationAndFeatures(PlatformGeneration.Eighth, PlatformFeatures.All)]
        [DisplayIcon("pack://application:,,,/LORVIVIO.Platform;component/Resources/yeti16.png")]
        [ImageMonikerWithId("9c3a4d47-100a-4929-8a0e-1f59f62c4221")]
        GGP,

        /// <summary>
        /// The UHD counterpart of GGP, shown by SparsePlatform(Platform.GGP). It shares GGP's
        /// character 'g' and template base.
        /// </summary>
        [EnumMember]
        [RagebuilderPlatform("ggp")]
        [GamePlatformString("ggp")]
        [RagebuilderTextureTemplate(".ggp.tcp", TextureTemplateModifiers.UHD)]
        [FieldDisplayName("GGP UHD")]
        [PlatformExtensionCharacter('g')]
        [PlatformEndianness(Endianness.LittleEndian)]
        [SparsePlatform(Platform.GGP)]
        [Is64BitArchitecture(true)]
        [VisualStudioPlatform("Yeti")]
        [PlatformGenerationAndFeatures(PlatformGeneration.Eighth, PlatformFeatures.All)]
        [DisplayIcon("pack://application:,,,/LORVIVIO.Platform;component/Resources/yeti16.png")]
        [ImageMonikerWithId("9c3a4d47-100a-4929-8a0e-1f59f62c4221")]
        GGPUhd,

        /// <summary>
        /// The only member marked 64-bit that still has generation Seventh, so bitness does not
        /// imply generation.
        /// </summary>
        [EnumMember]
        [RagebuilderPlatform("nx64")]
        [GamePlatformString("NX64")]
        [RagebuilderTextureTemplate(".nx64.tcp")]
        [FieldDisplayName("NX64")]
        [PlatformExtensionCharacter('n')]
        [PlatformEndianness(Endianness.LittleEndian)]
        [Is64BitArchitecture(true)]
        [VisualStudioPlatform("NX64")]
        [PlatformGenerationAndFeatures(PlatformGeneration.Seventh, PlatformFeatures.All)]
        [DisplayIcon("pack://application:,,,/LORVIVIO.Platform;component/Resources/switch16.png")]
        [ImageMonikerWithId("fafd6b3e-72c5-4314-87d2-864e4b969bde")]
        NX64,

        /// <summary>
        /// One of the two Ninth-generation members. Its builder name "prospero" again differs from
        /// its template ".ps5.tcp".
        /// </summary>
        [EnumMember]
        [RagebuilderPlatform("prospero")]
        [GamePlatformString("PlayStation5")]
        [RagebuilderTextureTemplate(".ps5.tcp")]
        [FieldDisplayName("PlayStation 5")]
        [PlatformExtensionCharacter('p')]
        [PlatformEndianness(Endianness.LittleEndian)]
        [Is64BitArchitecture(true)]
        [VisualStudioPlatform("Prospero")]
        [PlatformGenerationAndFeatures(PlatformGeneration.Ninth, PlatformFeatures.All)]
        [DisplayIcon("pack://application:,,,/LORVIVIO.Platform;component/Resources/playstation16.png")]
        [ImageMonikerWithId("D7950926-D945-447E-925D-459F70483A10")]
        PS5,

        /// <summary>
        /// The last member, XboxOneGdk (value 18), shares builder name "durango", character 'd' and
        /// ".xb1.tcp" with XboxOne. It has no UHD modifier or SparsePlatform, and its
        /// GamePlatformString equals its VisualStudioPlatform.
        /// </summary>
        [EnumMember]
        [RagebuilderPlatform("scarlett")]
        [GamePlatformString("XboxSeriesX")]
        [RagebuilderTextureTemplate(".xbsx.tcp")]
        [FieldDisplayName("Xbox Series X")]
        [PlatformExtensionCharacter('z')]
        [PlatformEndianness(Endianness.LittleEndian)]
        [Is64BitArchitecture(true)]
        [VisualStudioPlatform("Gaming.Xbox.Scarlett.x64")]
        [PlatformGenerationAndFeatures(PlatformGeneration.Ninth, PlatformFeatures.All)]
        [DisplayIcon("pack://application:,,,/LORVIVIO.Platform;component/Resources/xbox16.png")]
        [ImageMonikerWithId("229D4EED-692D-4855-B051-9E1FB6D030FE")]
        XBSX,

        /// <summary>
        /// Xbox One GDK
        /// </summary>
        [EnumMember]
        [RagebuilderPlatform("durango")]
        [GamePlatformString("Gaming.Xbox.XboxOne.x64")]
        [RagebuilderTextureTemplate(".xb1.tcp")]
        [FieldDisplayName("Xbox One (GDK)")]
        [PlatformExtensionCharacter('d')]
        [PlatformEndianness(Endianness.LittleEndian)]
        [Is64BitArchitecture(true)]
        [VisualStudioPlatform("Gaming.Xbox.XboxOne.x64")]
        [PlatformGenerationAndFeatures(PlatformGeneration.Eighth, PlatformFeatures.All)]
        [DisplayIcon("pack://application:,,,/LORVIVIO.Platform;component/Resources/xbox16.png")]
        [ImageMonikerWithId("229D4EED-692D-4855-B051-9E1FB6D030FE")]
        XboxOneGdk
    }

    /// <summary>
    /// Platform generation enumeration.
    /// </summary>
    public enum PlatformGeneration
    {
        /// <summary>
        /// Set explicitly to 0, so it is the default. Independent, Android and AppleIos use it.
        /// </summary>
        None = 0,

        /// <summary>
        /// Values rise in declaration order (Seventh 1, Eighth 2, Ninth 3), so numeric comparison
        /// follows that order. Win32, PS3, Xbox360 and NX64 use this generation.
        /// </summary>
        Seventh,

        /// <summary>
        /// The largest group, with ten members, including every UHD or sparse member.
        /// </summary>
        Eighth,

        /// <summary>
        /// Only PS5 and XBSX use this generation.
        /// </summary>
        Ninth
    }

    /// <summary>
    /// Platform feature enumeration (flags).
    /// </summary>
    [Flags]
    public enum PlatformFeatures : ulong
    {
        /// <summary>
        /// Zero has no bits set, so HasFlag(None) is true for any value.
        /// </summary>
        None = 0,

        /// <summary>
        /// Sets all 64 bits of the ulong. Every Platform member passes All, so any HasFlag test
        /// against those members succeeds.
        /// </summary>
        All = ulong.MaxValue,

        /// <summary>
        /// Has the same value as All, so the four names are aliases. Enum.GetName or ToString on
        /// that value may return any one of them.
        /// </summary>
        Generation7Default = ulong.MaxValue, // Set Seventh Generation default features
        /// <summary>
        /// Equal to All and to the other generation defaults, so code cannot tell these names apart
        /// by value.
        /// </summary>
        Generation8Default = ulong.MaxValue, // Set Eighth Generation default features
        /// <summary>
        /// Also ulong.MaxValue; same aliasing as the two lines above.
        /// </summary>
        Generation9Default = ulong.MaxValue // Set Ninth Generation default features
    }

    /// <summary>
    /// A plain enum, not flags, with positional values 0 to 3.
    /// </summary>
    public enum ResourceCompressionType
    {
        /// <summary>
        /// Value 0, so an unset field of this type reads as None.
        /// </summary>
        None,
        /// <summary>
        /// Value 1.
        /// </summary>
        Zlib,
        /// <summary>
        /// Value 2.
        /// </summary>
        OodleKraken,
        /// <summary>
        /// Value 3, the last member. Adding a member before it changes its number.
        /// </summary>
        Unknown
    }

    /// <summary>
    /// Marked as flags, so combined values format as comma-separated names. Any further modifier
    /// needs its own bit (2, 4, ...) to stay separable from UHD.
    /// </summary>
    [Flags]
    public enum TextureTemplateModifiers
    {
        /// <summary>
        /// Zero means no modifier bit is set.
        /// </summary>
        None = 0,
        /// <summary>
        /// Used exactly by PS4Pro, XboxOneX, Win64Uhd and GGPUhd, the same four members that carry
        /// SparsePlatform.
        /// </summary>
        UHD = 1,
    }
}
