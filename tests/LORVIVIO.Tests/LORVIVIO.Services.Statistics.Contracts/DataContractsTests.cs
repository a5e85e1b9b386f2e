/*
 * Sends statistics data contracts through DataContractSerializer and back to check what the
 * receiving side gets. RoundTrip writes to memory and reads the result with the same serializer,
 * so any loss or change a test sees comes from the contract types themselves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using LORVIVIO.Services.Statistics.Contracts.DataContracts;
using Xunit;

namespace LORVIVIO.Tests.StatisticsContracts
{
    public class DataContractsTests
    {
        private static T RoundTrip<T>(T value)
        {
            DataContractSerializer serializer = new DataContractSerializer(typeof(T));
            using (MemoryStream stream = new MemoryStream())
            {
                serializer.WriteObject(stream, value);
                // The stream must be rewound to the start, because reading from the end position
                // would find no object.
                stream.Position = 0;
                return ((T)serializer.ReadObject(stream));
            }
        }

        [Fact]
        public void LaunchDataWithoutCountsComesBackWithEmptyArrays()
        {
            DetailedApplicationLaunchData data = RoundTrip(new DetailedApplicationLaunchData() { ApplicationName = "MapViewer" });

            Assert.Equal("MapViewer", data.ApplicationName);
            // The counts were never set, yet after the trip they come back as empty arrays rather
            // than null.
            Assert.Empty(data.ExitCodeCounts);
            Assert.Empty(data.LaunchesPerDay);
        }

        [Fact]
        public void ExportSessionTravelsWhereAProfileSessionIsExpected()
        {
            ExportProfileSession sent = new ExportProfileSession() { Name = "export", Success = true };
            sent.Platforms = new List<LORVIVIO.Platform.Platform>() { LORVIVIO.Platform.Platform.Win64 };

            // The serializer is built for the base type ProfileSession. It accepts and restores
            // the derived type only when that type is declared known to the base contract, so this
            // fails if that link is lost.
            ExportProfileSession received = Assert.IsType<ExportProfileSession>(RoundTrip<ProfileSession>(sent));

            Assert.Equal("export", received.Name);
            Assert.True(received.Success);
            Assert.Equal(new[] { LORVIVIO.Platform.Platform.Win64 }, received.Platforms.ToArray());
        }
    }
}
