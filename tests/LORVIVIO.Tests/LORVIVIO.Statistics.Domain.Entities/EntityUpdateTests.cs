/*
 * Checks how entity Update methods copy DTO values. Level takes the DTO's fields but keeps its own
 * modified time. MapSectionStat replaces its child collections on every Update, sets each child's
 * back-reference to itself, and requires the bundle's lists to be non-null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats.Bundles;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;
using LORVIVIO.Statistics.Domain.Entities.GameAssetStats;
using Xunit;

namespace LORVIVIO.Tests.StatisticsDomainEntities
{
    /// <summary>
    /// How the entities take over the values of the DTOs the clients send.
    /// </summary>
    public class EntityUpdateTests
    {
        /// <summary>
        /// The DTO carries DateTime.Now, yet the level keeps the ModifiedOn it had before Update.
        /// </summary>
        [Fact]
        public void LevelUpdateCopiesTheDtoButNotTheModifiedTime()
        {
            DateTime modified = new DateTime(2013, 1, 1);
            // LevelIdx is set to 3 here to show that Update overwrites it with the DTO's value,
            // which is null.
            Level level = new Level() { ModifiedOn = modified, LevelIdx = 3 };
            level.Update(new LevelDto() { Name = "gta5", Identifier = "0xABC", Description = "main map", ModifiedOn = DateTime.Now });

            Assert.Equal("gta5", level.Name);
            Assert.Equal("0xABC", level.Identifier);
            Assert.Equal("main map", level.Description);
            Assert.Null(level.LevelIdx);
            Assert.Equal(modified, level.ModifiedOn);
        }

        /// <summary>
        /// The same bundle is applied twice. Each list still holds one item, so Update replaces the
        /// children rather than appending to them.
        /// </summary>
        [Fact]
        public void MapSectionUpdateReplacesItsChildrenAndOwnsThem()
        {
            MapSectionStatBundleDto bundle = new MapSectionStatBundleDto() { ExportArchetypes = true, LastExportUser = "someone" };
            bundle.CollisionTypePolygonCounts.Add(new CollisionPolyStatDto(4, 100));
            bundle.Attributes.Add(new MapSectionAttributeStatDto() { Name = "lod", Type = "Boolean", Value = "True" });

            MapSectionStat stat = new MapSectionStat();
            stat.Update(bundle);
            stat.Update(bundle);

            Assert.True(stat.ExportArchetypes);
            Assert.Equal("someone", stat.LastExportUser);
            CollisionPolyStat<MapSectionStat> collision = Assert.Single(stat.CollisionTypePolygonCounts);
            // The collision stat points back to the very MapSectionStat instance that owns it.
            Assert.Same(stat, collision.ReferencedStat);
            Assert.Equal(4u, collision.CollisionFlags);
            Assert.Equal(100u, collision.PolygonCount);
            MapSectionAttributeStat attribute = Assert.Single(stat.Attributes);
            Assert.Same(stat, attribute.MapSectionStat);
            Assert.Equal(new[] { "lod", "Boolean", "True" }, new[] { attribute.Name, attribute.Type, attribute.Value });

            // A bundle whose list is null makes Update throw NullReferenceException, so bundles
            // must always carry their lists.
            bundle.CollisionTypePolygonCounts = null;
            Assert.Throws<NullReferenceException>(() => stat.Update(bundle));
        }
    }
}
