/*
 * Checks that game and tools version records come back unchanged after a DataContractSerializer
 * write and read. RoundTrip writes any value to an in-memory stream and reads it back, so every
 * assertion compares a field that has made the full trip. The cases include a null nullable flag,
 * a false flag, a negative bug number and optional strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using LORVIVIO.Model.Deployment.Game;
using LORVIVIO.Model.Deployment.Tools;
using Xunit;

namespace LORVIVIO.Tests.ModelDeployment
{
    public class DeploymentContractTests
    {
        private static T RoundTrip<T>(T value)
        {
            DataContractSerializer serializer = new DataContractSerializer(typeof(T));
            using (MemoryStream stream = new MemoryStream())
            {
                serializer.WriteObject(stream, value);
                // WriteObject leaves the stream at its end, so it must be rewound before
                // ReadObject, or the read would find no data and throw.
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }

        [Fact]
        public void VersionRecordsCrossTheServiceContractWhole()
        {
            List<GameBuildVersion> games = RoundTrip(new List<GameBuildVersion>
            {
                new GameBuildVersion { MajorVersion = 3, MinorVersion = 7, Label = "Build 3.7", Deployed = true, Automated = null },
                new GameBuildVersion { MajorVersion = 3, MinorVersion = 8, Automated = false, ArchivePath = @"x:\archive\3.8" },
            });
            // Null on the first record and false on the second show that an unset nullable flag is
            // not turned into false in transit.
            Assert.Null(games[0].Automated);
            Assert.False(games[1].Automated.Value);
            Assert.Equal("Build 3.7", games[0].Label);
            Assert.True(games[0].Deployed);
            Assert.Equal(@"x:\archive\3.8", games[1].ArchivePath);

            // A negative Bug value is used to show that signed values come back with their sign.
            ToolsVersion tools = RoundTrip(new ToolsVersion { MajorVersion = 1, Bug = -2, GameMajorVersion = 3, KnownIssues = "none" });
            Assert.Equal(-2, tools.Bug);
            Assert.Equal(3, tools.GameMajorVersion);
            Assert.Equal("none", tools.KnownIssues);
        }
    }
}
