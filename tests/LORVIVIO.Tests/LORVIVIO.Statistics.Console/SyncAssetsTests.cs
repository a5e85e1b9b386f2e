/*
 * Runs the console's sync-assets commands for rooms, map areas, characters and entities against a
 * StatisticsSite. Before the run, the site's tools-root copy is edited: an interior with two rooms
 * is added to the testbed section export, and two groups are added under the level in content.xml.
 * Each asset list is then read back through the raw service contracts. The checks cover the names
 * and confirm that identifiers are the OneAtATime hash of each name.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using LORVIVIO.Base.Security.Cryptography;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Statistics.Common.ServiceContract;
using LORVIVIO.Tests.StatsServer;
using Xunit;

namespace LORVIVIO.Tests.StatisticsConsole
{
    /// <summary>
    /// The console's asset sync of the rooms, map areas, characters and entities of the sample project, stored by the
    /// started server's services and read back through their contracts.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class SyncAssetsTests
    {
        /// <summary>
        /// Opens a channel for contract T at a service path relative to the site's address, such as
        /// "Room.svc".
        /// </summary>
        private static T Service<T>(StatisticsSite site, string name)
        {
            return new ChannelFactory<T>(new BasicHttpBinding(), new EndpointAddress(new Uri(site.Address, name))).CreateChannel();
        }

        [Fact]
        public void RoomsMapAreasCharactersAndEntitiesAreStoredUnderTheirNameHash()
        {
            OwnThread.Run(() =>
            {
                using (StatisticsSite site = new StatisticsSite())
                {
                    // An interior with two rooms in the testbed section, and two groups (map areas) under its level.
                    string section = Path.Combine(site.Root, "project", "assets", "export", "levels", "testbed", "testbed_01.xml");
                    // The search text must match the end of the section file exactly, including
                    // spaces and "\n". If it does not, Replace changes nothing and the room and
                    // entity assertions fail. The interior tb_shop becomes the last child, with
                    // two MloRoom children.
                    File.WriteAllText(section, File.ReadAllText(section).Replace("   </children>\n  </object>\n </objects>",
                        "    <object name=\"tb_shop\" class=\"Gta MILO\" attr_class=\"Gta MILO\" guid=\"22222222-0000-0000-0000-000000000010\"><children>" +
                        "<object name=\"tb_shop_front\" class=\"Gta MloRoom\" attr_class=\"Gta MloRoom\" guid=\"22222222-0000-0000-0000-000000000011\"/>" +
                        "<object name=\"tb_shop_back\" class=\"Gta MloRoom\" attr_class=\"Gta MloRoom\" guid=\"22222222-0000-0000-0000-000000000012\"/>" +
                        "</children></object>\n   </children>\n  </object>\n </objects>"));
                    string content = Path.Combine(site.Root, "content.xml");
                    // The two group elements are inserted just before the closing level tag, and
                    // they become the map areas.
                    File.WriteAllText(content, File.ReadAllText(content).Replace("    </level>",
                        "      <group name=\"tb_north\" path=\"north\" />\n      <group name=\"tb_south\" path=\"south\" />\n    </level>"));

                    string log = site.RunConsole("sync-assets ROOMS\nsync-assets MAPAREAS\nsync-assets CHARACTERS\nsync-assets ENTITIES\n");
                    // The log must not mention an exception, and the assertions below check what
                    // each service stored.
                    Assert.DoesNotContain("exception", log);

                    IRoomService rooms = Service<IRoomService>(site, "Room.svc");
                    // Names are sorted so the check does not depend on the order the service
                    // returns.
                    Assert.Equal(new[] { "tb_shop_back", "tb_shop_front" }, rooms.GetAll().Items.Select(item => item.Name).OrderBy(name => name));
                    Assert.Equal("tb_shop_front", rooms.GetByIdentifier(OneAtATime.ComputeHash("tb_shop_front").ToString()).Name);

                    IMapAreaService areas = Service<IMapAreaService>(site, "MapArea.svc");
                    Assert.Equal(new[] { "tb_north", "tb_south" }, areas.GetAll().Items.Select(item => item.Name).OrderBy(name => name));
                    Assert.Equal("tb_south", areas.GetByIdentifier(OneAtATime.ComputeHash("tb_south").ToString()).Name);

                    ICharacterService characters = Service<ICharacterService>(site, "Character.svc");
                    CharacterDto character = characters.GetAll().Items.Single();
                    Assert.Equal("a_m_testped", character.Name);
                    Assert.Equal(OneAtATime.ComputeHash("a_m_testped").ToString(), character.Identifier);
                    // The sample project has one character, a_m_testped, in the ComponentPeds
                    // category.
                    Assert.Equal("ComponentPeds", character.Category);

                    // The section's entities with the interior's.
                    IEntityService entities = Service<IEntityService>(site, "Entity.svc");
                    // The interior tb_shop appears alongside the section's other entities.
                    Assert.Equal(new[] { "tb_bench", "tb_rock", "tb_rock_lod", "tb_shop" }, entities.GetAll().Items.Select(item => item.Name).OrderBy(name => name));
                    Assert.Equal("tb_bench", entities.GetByIdentifier(OneAtATime.ComputeHash("tb_bench").ToString()).Name);
                }
            });
        }
    }
}
