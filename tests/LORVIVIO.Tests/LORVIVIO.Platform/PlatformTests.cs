/*
 * Checks the Platform enum's attribute-based extensions and the PlatformUtils lookups. Each member
 * maps to its build tool, game, Visual Studio and display strings, and lookups run the other way
 * from strings back to members. Members that lack an attribute give null or throw. The last tests
 * cover byte order, architecture, sparse flags, texture template extensions, and game build types
 * parsed from executable paths.
 */
using Xunit;

namespace LORVIVIO.Tests.PlatformFiles
{
    using LORVIVIO.Platform;
    using LORVIVIO.Platform.Attributes;

    public class PlatformTests
    {
        [Fact]
        public void PlatformMapsToItsBuildToolGameAndDisplayStrings()
        {
            Assert.Equal("xenon", Platform.Xbox360.PlatformToRagebuilderPlatform());
            Assert.Equal("PlayStation4", Platform.PS4Pro.PlatformToGamePlatform());
            Assert.Equal("Durango", Platform.XboxOneX.PlatformToVisualStudioPlatform());
            Assert.Equal("Xbox One X", Platform.XboxOneX.PlatformToFriendlyName());
            // PlatformRagebuilderCharacter gives back a single char for the platform.
            Assert.Equal('c', PlatformUtils.PlatformRagebuilderCharacter(Platform.PS3));
        }

        [Fact]
        public void MembersWithoutAnAttributeGiveNullOrThrow()
        {
            Assert.Null(Platform.Win32.PlatformToVisualStudioPlatform());
            Assert.Null(Platform.Independent.PlatformToGamePlatform());
            // For a query with no attribute on the member, such as architecture on Independent, an
            // ArgumentException is thrown rather than null returned.
            Assert.Throws<System.ArgumentException>(() => Platform.Independent.Is64BitArchitecture());
        }

        [Fact]
        public void StringsParseToPlatforms()
        {
            Assert.Equal(Platform.PS3, PlatformUtils.PlatformFromString("ps3"));
            Assert.Equal(Platform.Xbox360, PlatformUtils.PlatformFromString("xenon"));
            Assert.Equal(Platform.PS5, PlatformUtils.PlatformFromString("PlayStation5"));
            // Members sharing a build tool name map back to the first one declared.
            Assert.Equal(Platform.PS4, PlatformUtils.RagebuilderPlatformToPlatform("orbis"));
            // Empty and unknown strings mean "no particular platform".
            Assert.Equal(Platform.Independent, PlatformUtils.PlatformFromString(""));
            // An unknown game platform name also gives Independent.
            Assert.Equal(Platform.Independent, PlatformUtils.GamePlatformToPlatform("Dreamcast"));
        }

        [Fact]
        public void EndiannessArchitectureAndSparseFlagsComeFromTheMember()
        {
            Assert.Equal(Endianness.BigEndian, PlatformUtils.Endianness(Platform.Xbox360));
            Assert.Equal(Endianness.LittleEndian, Platform.PS4.Endianness());
            Assert.False(Platform.Win32.Is64BitArchitecture());
            // Win64Uhd is sparse but Win64 is not, so the flag belongs to each member and is not
            // shared by a whole platform family.
            Assert.True(Platform.Win64Uhd.IsSparsePlatform());
            Assert.False(Platform.Win64.IsSparsePlatform());
        }

        [Fact]
        public void UhdTextureTemplateGetsHdBeforeItsExtension()
        {
            RagebuilderTextureTemplateAttribute uhd = Platform.PS4Pro.PlatformRagebuilderTextureTemplate();
            Assert.Equal(".ps4.tcp", uhd.TextureTemplateExtension);
            Assert.Equal(".ps4hd.tcp", uhd.TextureTemplateUhdExtension);
            // A template with no UHD variant gives back its normal extension as the UHD one.
            Assert.Equal(".ps4.tcp", Platform.PS4.PlatformRagebuilderTextureTemplate().TextureTemplateUhdExtension);
            // The plain template extension never carries "hd", even for a UHD member.
            Assert.Equal(".ps4.tcp", Platform.PS4Pro.PlatformRagebuilderTextureTemplateExtension());
        }

        [Fact]
        public void BuildTypesParseFromPathsAndOnlyThreeCanLiveEdit()
        {
            GameBuildType config;
            // The build type is read from the text after the underscore in the exe name; a name
            // with no suffix fails to parse.
            Assert.True(GameBuildTypeUtils.TryParseFromFilepath(@"X:/game/game_BankRelease.exe", out config));
            Assert.Equal(GameBuildType.BankRelease, config);
            Assert.False(GameBuildTypeUtils.TryParseFromFilepath(@"X:/game/game.exe", out config));
            // The live-edit list is compared in this exact order.
            Assert.Equal(new[] { GameBuildType.Beta, GameBuildType.BankRelease, GameBuildType.Debug },
                GameBuildTypeUtils.GetLiveEditCapable());
        }
    }
}
