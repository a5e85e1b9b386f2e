/*
 * Tests the stat lookup helpers and the loading paths of StreamableAssetBase through two small
 * models. One model overrides LoadStatsInternal and records each stat it is asked to load. The
 * other overrides RequestStatistics and records each request with its async flag. Further tests
 * map attributed properties to stats, send a stat through DataContractSerializer and compare it
 * with the static one, and check which stats the base class passes on. The last test covers the
 * CollisionType helpers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Map;
using Xunit;

namespace LORVIVIO.Tests.ModelCommon
{
    /// <summary>
    /// The streamable stat lookups and the load/request behaviour of StreamableAssetBase.
    /// </summary>
    public class StreamableStatTests
    {
        #region Test models
        /// <summary>
        /// A model whose properties hold two entity stats; it loads stats itself, as levels,
        /// weapons and vehicles do.
        /// </summary>
        private class LoadingModel : StreamableAssetBase
        {
            /// <summary>
            /// Records every stat passed to LoadStatsInternal, in call order, so tests can see what
            /// the base class asked for.
            /// </summary>
            public List<StreamableStat> Loaded = new List<StreamableStat>();

            public LoadingModel() : base("loading") { }

            [StreamableStat(StreamableEntityStat.PositionString)]
            public int Position { get; set; }

            [StreamableStat(StreamableEntityStat.LodParentString)]
            public int LodParent { get; set; }

            /// <summary>
            /// This property has no StreamableStat attribute, so it is left out of the lookup and
            /// out of the all-stats request.
            /// </summary>
            public int NotAStat { get; set; }

            protected override void LoadStatsInternal(IEnumerable<StreamableStat> statsToLoad)
            {
                foreach (StreamableStat stat in statsToLoad)
                {
                    this.Loaded.Add(stat);
                    // SetStatLodaded marks each stat as loaded. AreStatsLoaded and IsStatLoaded
                    // later report that state.
                    this.SetStatLodaded(stat, true);
                }
            }
        }

        /// <summary>
        /// A model that hands every request on, as map objects do.
        /// </summary>
        private class RequestingModel : StreamableAssetBase
        {
            /// <summary>
            /// Each request is stored with its stats and its async flag.
            /// </summary>
            public List<Tuple<StreamableStat[], bool>> Requests = new List<Tuple<StreamableStat[], bool>>();

            public RequestingModel() : base("requesting") { }

            [StreamableStat(StreamableEntityStat.PositionString)]
            public int Position { get; set; }

            public override void RequestStatistics(IEnumerable<StreamableStat> statsToLoad, bool async)
            {
                // The stats are copied into an array, so the record holds what was requested even
                // if the sequence is lazy.
                this.Requests.Add(Tuple.Create(statsToLoad.ToArray(), async));
            }
        }

        #endregion // Test models

        [Fact]
        public void GetPropertyInfoLookup_MapsAttributedPropertiesToTableStats()
        {
            // Only properties carrying the attribute appear. Each is keyed by the table stat
            // matching the attribute's name string.
            IDictionary<StreamableStat, PropertyInfo> lookup = StreamableStatUtils.GetPropertyInfoLookup(typeof(LoadingModel));

            Assert.Equal(new[] { "LodParent", "Position" }, lookup.Values.Select(p => p.Name).OrderBy(n => n));
            // The keys carry the flags the table gives (Position: database form needs processing,
            // DTO form does not; LodParent: both do).
            StreamableStat position = lookup.Keys.Single(k => k == StreamableEntityStat.Position);
            Assert.True(position.DbToDtoRequiresProcessing);
            Assert.False(position.DtoToModelRequiresProcessing);
            Assert.True(lookup.Keys.Single(k => k == StreamableEntityStat.LodParent).DtoToModelRequiresProcessing);
        }

        [Fact]
        public void StatSentOverTheWire_MatchesTheTableStat()
        {
            // Serialises a list holding the static stat and reads it back, which produces a new
            // instance.
            DataContractSerializer serializer = new DataContractSerializer(typeof(List<StreamableStat>));
            MemoryStream stream = new MemoryStream();
            serializer.WriteObject(stream, new List<StreamableStat> { StreamableMapSectionStat.AggregatedStats });
            stream.Position = 0;
            StreamableStat received = ((List<StreamableStat>)serializer.ReadObject(stream)).Single();

            Assert.NotSame(StreamableMapSectionStat.AggregatedStats, received);
            // The received copy is a different object, yet it equals the static stat with == and
            // is found in a HashSet built from it. It also keeps the processing flag from the
            // table.
            Assert.True(received == StreamableMapSectionStat.AggregatedStats);
            Assert.Contains(received, new HashSet<StreamableStat> { StreamableMapSectionStat.AggregatedStats });
            Assert.True(received.DtoToModelRequiresProcessing);
        }

        [Fact]
        public void RequestAllStatistics_LoadsOnlyStatsNotYetLoaded()
        {
            LoadingModel model = new LoadingModel();
            // Position is loaded on its own first, so the later request should add only LodParent.
            model.LoadStats(new[] { StreamableEntityStat.Position });

            model.RequestAllStatistics();

            // Loaded holds Position from the first call and LodParent from the second. Position is
            // not loaded a second time.
            Assert.Equal(new[] { StreamableEntityStat.Position, StreamableEntityStat.LodParent }, model.Loaded);
            Assert.True(model.AreStatsLoaded(new[] { StreamableEntityStat.Position, StreamableEntityStat.LodParent }));
            Assert.False(model.IsStatLoaded(StreamableEntityStat.Rotation));
        }

        [Fact]
        public void LoadAllStats_OnARequestingModel_IsOneSynchronousRequest()
        {
            RequestingModel model = new RequestingModel();

            // On a model that overrides RequestStatistics, LoadAllStats ends up as one call with
            // async false. That call lists the model's only attributed stat.
            model.LoadAllStats();

            Tuple<StreamableStat[], bool> request = Assert.Single(model.Requests);
            Assert.Equal(new[] { StreamableEntityStat.Position }, request.Item1);
            Assert.False(request.Item2);
        }

        [Fact]
        public void CollisionType_UserPropertyNamesAndDefaults()
        {
            Assert.Equal("no_collision", CollisionType.NoCollision.GetUserPropertyName());
            Assert.True(CollisionType.Mover.IsSetByDefault());
            Assert.False(CollisionType.River.IsSetByDefault());
            // Combining two flags yields their display names, Weapons then Mover.
            Assert.Equal(new[] { "Weapons", "Mover" }, (CollisionType.Weapons | CollisionType.Mover).GetDisplayNames());
        }
    }
}
