/*
 * Reads game weapon metadata using a minimal parser schema. The test copies toolsroot to a
 * temporary root, writes the schema into a definitions folder and loads it into a
 * StructureDictionary. It then points RS_TOOLSROOT at the copy, builds a config, writes
 * weapons.meta under the branch's common folder and constructs GameWeapons. With no component
 * files present, the component the weapon names is reported as unfound.
 */
using System;
using System.IO;
using System.Linq;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;
using LORVIVIO.Metadata.Model;
using LORVIVIO.Model.Weapon.Game;
using LORVIVIO.Tests.Configuration;
using Xunit;

namespace LORVIVIO.Tests.ModelWeapon
{
    /// <summary>
    /// The game's weapon metadata read from the common folder of a copy of toolsroot/, as RS_TOOLSROOT.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class GameWeaponsTests : IDisposable
    {
        /// <summary>
        /// The schema defines only what the metadata needs: a blob of weapon infos, each with a
        /// name and attach points holding component names.
        /// </summary>
        private const String Psc =
@"<?xml version=""1.0"" encoding=""UTF-8""?>
<ParserSchema xmlns=""http://www.rockstargames.com/RageParserSchema"">
  <structdef type=""CAmmoInfo"">
    <string name=""m_Name"" type=""atHashString""/>
  </structdef>
  <structdef type=""CWeaponComponentPoint::sComponent"">
    <string name=""m_Name"" type=""atHashString""/>
  </structdef>
  <structdef type=""CWeaponComponentPoint"">
    <array name=""m_Components"" type=""atArray""><struct type=""CWeaponComponentPoint::sComponent""/></array>
  </structdef>
  <structdef type=""CWeaponInfo"">
    <string name=""m_Name"" type=""atHashString""/>
    <array name=""m_AttachPoints"" type=""atArray""><struct type=""CWeaponComponentPoint""/></array>
  </structdef>
  <structdef type=""CWeaponInfoBlob"">
    <array name=""m_Infos"" type=""atArray""><struct type=""CWeaponInfo""/></array>
  </structdef>
</ParserSchema>";

        /// <summary>
        /// The XML uses member names without the m_ prefix, such as Infos and Name; it holds one
        /// weapon with one attach point and one component.
        /// </summary>
        private const String Weapons =
@"<?xml version=""1.0"" encoding=""UTF-8""?>
<CWeaponInfoBlob>
  <Infos>
    <Item>
      <Name>WEAPON_TESTPISTOL</Name>
      <AttachPoints>
        <Item>
          <Components>
            <Item><Name>COMPONENT_TESTPISTOL_CLIP_01</Name></Item>
          </Components>
        </Item>
      </AttachPoints>
    </Item>
  </Infos>
</CWeaponInfoBlob>";

        private readonly String m_Root = Path.Combine(Path.GetTempPath(), "019-toolsroot-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            Directory.Delete(m_Root, true);
        }

        [Fact]
        public void WeaponsAreReadWithoutComponentOrAnimationFiles()
        {
            ToolsRoot.CopyTo(m_Root);
            String definitions = Path.Combine(m_Root, "definitions");
            Directory.CreateDirectory(definitions);
            File.WriteAllText(Path.Combine(definitions, "weapons.psc"), Psc);
            StructureDictionary structures = new StructureDictionary();
            // Definitions are loaded before RS_TOOLSROOT changes, from the folder written just
            // above.
            structures.Load(null, definitions);

            String saved = Environment.GetEnvironmentVariable("RS_TOOLSROOT");
            Environment.SetEnvironmentVariable("RS_TOOLSROOT", m_Root);
            try
            {
                // The config is built after the variable is set, so the branch's paths point into
                // the copy.
                IBranch branch = ConfigFactory.CreateConfig(NullLog.Default).Project.DefaultBranch;
                // WriteAllText does not create folders, so this relies on data/ai already existing
                // under the copied branch's common folder.
                File.WriteAllText(Path.Combine(branch.Common, "data", "ai", "weapons.meta"), Weapons);

                GameWeapons weapons = new GameWeapons(branch, structures);

                Assert.Equal("WEAPON_TESTPISTOL", weapons.Weapons.Single().Name);
                // The component named by the weapon has no definition file, so it appears in
                // UnfoundComponentDefinitions.
                Assert.Equal(new[] { "COMPONENT_TESTPISTOL_CLIP_01" }, weapons.UnfoundComponentDefinitions.ToArray());
            }
            finally
            {
                // The previous RS_TOOLSROOT is restored in finally, so later tests see the
                // original root even after a failure.
                Environment.SetEnvironmentVariable("RS_TOOLSROOT", saved);
            }
        }
    }
}
