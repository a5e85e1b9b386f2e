/*
 * Tests the metadata layer end to end. Schema text is written into a temporary definitions folder
 * and loaded into a StructureDictionary. Then .meta XML is parsed into a tree of tunables typed by
 * those definitions. The main test reads each member kind, edits some values, serialises, reloads
 * and serialises again to check that the output is stable. The other tests cover init values for
 * absent members, parsing cases that could misplace the members that follow, errors for unresolved
 * types, and the exception for an undefined root type. Each test instance uses its own folder,
 * deleted in Dispose.
 */
using System;
using System.IO;
using System.Linq;
using LORVIVIO.Metadata.Data;
using LORVIVIO.Metadata.Model;
using LORVIVIO.Metadata.Parser;
using Xunit;

namespace LORVIVIO.Tests.Metadata
{
    /// <summary>
    /// Structure definitions loaded from .psc files, and .meta files read, changed and written
    /// against them.
    /// </summary>
    [Collection("LogFactory")]
    public class MetaFileTests : IDisposable
    {
        /// <summary>
        /// The schema holds a constant, an enum whose third value is set explicitly to 5, a base
        /// struct, and a derived struct. The derived struct has one member of each kind the tests
        /// read. m_Damage's max names the constant instead of giving a number.
        /// </summary>
        private const String Psc =
@"<?xml version=""1.0"" encoding=""UTF-8""?>
<ParserSchema xmlns=""http://www.rockstargames.com/RageParserSchema"">
  <const name=""MAX_DAMAGE"" value=""100""/>
  <enumdef type=""eColour"">
    <enumval name=""COLOUR_RED""/>
    <enumval name=""COLOUR_GREEN""/>
    <enumval name=""COLOUR_BLUE"" value=""5""/>
  </enumdef>
  <structdef type=""rage::CBaseInfo"">
    <string name=""m_Name"" type=""atString""/>
  </structdef>
  <structdef type=""CPart"">
    <s32 name=""m_Id""/>
  </structdef>
  <structdef type=""CWeaponInfo"" base=""rage::CBaseInfo"">
    <int name=""m_Damage"" init=""10"" min=""0"" max=""MAX_DAMAGE""/>
    <float name=""m_Range"" init=""1.5""/>
    <bool name=""m_Automatic""/>
    <enum name=""m_Colour"" type=""eColour"" init=""COLOUR_GREEN""/>
    <Vector3 name=""m_Offset""/>
    <array name=""m_Path"" type=""atArray""><Vector2/></array>
    <array name=""m_Ammo"" type=""atArray""><u8/></array>
    <array name=""m_Tags"" type=""atArray""><string type=""atHashString""/></array>
    <array name=""m_Parts"" type=""atArray""><struct type=""CPart""/></array>
    <pointer name=""m_Extra"" type=""CPart"" policy=""owner""/>
    <map name=""m_Anims"" type=""atBinaryMap"" key=""atHashString""><string type=""atHashString""/></map>
    <bitset name=""m_Flags"" type=""fixed32"" values=""eColour""/>
  </structdef>
</ParserSchema>";

        /// <summary>
        /// An instance of CWeaponInfo. Element names are the member names without the m_ prefix.
        /// The Vector2 array is a flat list of four numbers, and the u8 array holds one value per
        /// line.
        /// </summary>
        private const String Meta =
@"<?xml version=""1.0"" encoding=""UTF-8""?>
<CWeaponInfo>
  <Name>Pistol</Name>
  <Damage value=""25""/>
  <Range value=""2.5""/>
  <Automatic value=""true""/>
  <Colour>COLOUR_BLUE</Colour>
  <Offset x=""1"" y=""2"" z=""3""/>
  <Path content=""array_Vector2"">1 2 3 4</Path>
  <Ammo content=""char_array"">
    1
    2
    3
  </Ammo>
  <Tags>
    <Item>alpha</Item>
    <Item>beta</Item>
  </Tags>
  <Parts>
    <Item><Id value=""7""/></Item>
  </Parts>
  <Extra type=""CPart""><Id value=""9""/></Extra>
  <Anims>
    <Item key=""idle"">clip_idle</Item>
  </Anims>
  <Flags>COLOUR_RED COLOUR_BLUE</Flags>
</CWeaponInfo>";

        /// <summary>
        /// xUnit builds a new instance of the class for each test, so every test writes into its
        /// own folder.
        /// </summary>
        private readonly String m_folder;

        public MetaFileTests()
        {
            m_folder = Path.Combine(Path.GetTempPath(), "metadata-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(m_folder, "definitions"));
        }

        public void Dispose()
        {
            Directory.Delete(m_folder, true);
        }

        /// <summary>
        /// Every call writes to the same weapon.psc, so a test that passes changed schema text
        /// replaces the default schema rather than adding to it.
        /// </summary>
        private StructureDictionary LoadDefinitions(String psc)
        {
            File.WriteAllText(Path.Combine(m_folder, "definitions", "weapon.psc"), psc);
            StructureDictionary structures = new StructureDictionary();
            // The first argument is null. Definitions are loaded from the folder the schema was
            // just written into.
            structures.Load(null, Path.Combine(m_folder, "definitions"));
            return structures;
        }

        private String WriteFile(String name, String text)
        {
            String filename = Path.Combine(m_folder, name);
            File.WriteAllText(filename, text);
            return filename;
        }

        [Fact]
        public void MetaFileIsReadChangedAndSavedAgainstLoadedDefinitions()
        {
            StructureDictionary structures = LoadDefinitions(Psc);
            // The error list is joined into the failure message, so a bad schema shows why it
            // failed.
            Assert.False(structures.HasErrors, String.Join("\n", structures.Errors));
            Structure weapon = structures["CWeaponInfo"];
            Assert.True(weapon.IsA(structures["rage::CBaseInfo"]));
            // The maximum of 100 comes from resolving MAX_DAMAGE through the const declared in the
            // schema.
            Assert.Equal(100, (weapon.Members["Damage"] as Int32Member).Maximum);

            MetaFile file = new MetaFile(WriteFile("pistol.meta", Meta), structures);
            StructureTunable root = file.Members["CWeaponInfo"] as StructureTunable;
            // Name, inherited from rage::CBaseInfo, is expected as the first member of the derived
            // structure.
            Assert.Equal("Name", root.First().Key);
            Assert.Equal("Pistol", (root["Name"] as StringTunable).Value);
            Assert.Equal(25, (root["Damage"] as Int32Tunable).Value);
            Assert.Equal(2.5f, (root["Range"] as FloatTunable).Value);
            Assert.True((root["Automatic"] as BoolTunable).Value);
            // COLOUR_BLUE is held as its declared value 5, not as its position 2 in the enum.
            Assert.Equal(5, (root["Colour"] as EnumTunable).Value);
            Assert.Equal(3.0f, (root["Offset"] as Vector3Tunable).Z);
            // The four numbers become two Vector2 items: "1 2" and "3 4".
            Assert.Equal(new[] { "1 2", "3 4" }, (root["Path"] as ArrayTunable).Select(t => t.ToXmlString()));
            // The whitespace and line breaks around the char_array values are dropped, leaving
            // three items.
            Assert.Equal(new[] { "1", "2", "3" }, (root["Ammo"] as ArrayTunable).Select(t => t.ToXmlString()));
            Assert.Equal(new[] { "alpha", "beta" }, (root["Tags"] as ArrayTunable).Select(t => (t as StringTunable).Value));
            Assert.Equal(9, (((root["Extra"] as PointerTunable).Value as StructureTunable)["Id"] as Int32Tunable).Value);
            Assert.Equal("clip_idle", ((root["Anims"] as MapTunable).Items.Single().Value as StringTunable).Value);
            // Keeps only the CPart structures whose parent is an array. That leaves out the CPart
            // held by Extra and yields just the Parts item with Id 7.
            Assert.Equal(new[] { 7 }, file.AllMembers.OfType<StructureTunable>()
                .Where(s => (s.Definition as StructMember).Definition == structures["CPart"] && s.ParentModel is ArrayTunable)
                .Select(s => (s["Id"] as Int32Tunable).Value));

            (root["Damage"] as Int32Tunable).Value = 40;
            (root["Colour"] as EnumTunable).Value = 0;
            ArrayTunable tags = root["Tags"] as ArrayTunable;
            // A new item is built by the factory from the array's element type, here an
            // atHashString string holding "gamma".
            tags.Add(TunableFactory.CreateScalarMember(tags, (tags.Definition as ArrayMember).ElementType, "gamma"));
            String saved = Path.Combine(m_folder, "saved.meta");
            file.Serialise(saved);

            MetaFile reloaded = new MetaFile(saved, structures);
            StructureTunable reloadedRoot = reloaded.Members["CWeaponInfo"] as StructureTunable;
            Assert.Equal(40, (reloadedRoot["Damage"] as Int32Tunable).Value);
            // Enum value 0 is written back as COLOUR_RED, the first name in eColour.
            Assert.Equal("COLOUR_RED", (reloadedRoot["Colour"] as EnumTunable).ValueAsString);
            Assert.Equal(3, (reloadedRoot["Tags"] as ArrayTunable).Length);
            // Path is still two Vector2 items after the round trip, not four numbers.
            Assert.Equal(2, (reloadedRoot["Path"] as ArrayTunable).Length);
            // The edited tree in memory and the reloaded tree compare equal value for value.
            Assert.True(root.HasSameValue(reloadedRoot));
            String resaved = Path.Combine(m_folder, "resaved.meta");
            reloaded.Serialise(resaved);
            // Serialising a reloaded file gives identical text, so the written form is stable once
            // it has been saved.
            Assert.Equal(File.ReadAllText(saved), File.ReadAllText(resaved));
        }

        [Fact]
        public void MembersMissingFromTheFileKeepTheirInitialValues()
        {
            StructureDictionary structures = LoadDefinitions(Psc);
            // With an empty root element, every member keeps its initial value.
            MetaFile file = new MetaFile(WriteFile("empty.meta", "<CWeaponInfo/>"), structures);
            StructureTunable root = file.Members["CWeaponInfo"] as StructureTunable;
            // 10 and COLOUR_GREEN are the init values in the schema. Extra has no element, so its
            // pointer stays null.
            Assert.Equal(10, (root["Damage"] as Int32Tunable).Value);
            Assert.Equal("COLOUR_GREEN", (root["Colour"] as EnumTunable).ValueAsString);
            Assert.Null((root["Extra"] as PointerTunable).Value);
        }

        [Fact]
        public void WhitespaceOnlyScalarArrayDoesNotSwallowTheFollowingMembers()
        {
            StructureDictionary structures = LoadDefinitions(Psc);
            // Ammo holds only whitespace. It must read as empty, and the Damage element after it
            // must still be read.
            MetaFile file = new MetaFile(WriteFile("blank.meta",
                "<CWeaponInfo>\n  <Ammo content=\"char_array\">\n  </Ammo>\n  <Damage value=\"5\"/>\n</CWeaponInfo>"), structures);
            StructureTunable root = file.Members["CWeaponInfo"] as StructureTunable;
            Assert.Equal(0, (root["Ammo"] as ArrayTunable).Length);
            Assert.Equal(5, (root["Damage"] as Int32Tunable).Value);
        }

        [Fact]
        public void SelfClosingLastItemOfAnEnumArrayDoesNotSwallowTheFollowingMembers()
        {
            // Adds an enum array m_Colours ahead of m_Flags for this test only.
            StructureDictionary structures = LoadDefinitions(Psc.Replace("<bitset name=\"m_Flags\"",
                "<array name=\"m_Colours\" type=\"atArray\"><enum type=\"eColour\"/></array>\n    <bitset name=\"m_Flags\""));
            MetaFile file = new MetaFile(WriteFile("colours.meta",
                "<CWeaponInfo><Colours><Item>COLOUR_BLUE</Item><Item/></Colours><Damage value=\"5\"/></CWeaponInfo>"), structures);
            StructureTunable root = file.Members["CWeaponInfo"] as StructureTunable;
            // Only the COLOUR_BLUE item is counted, and Damage after the array is still read as 5.
            Assert.Equal(1, (root["Colours"] as ArrayTunable).Length);
            Assert.Equal(5, (root["Damage"] as Int32Tunable).Value);
        }

        [Fact]
        public void UnresolvedTypesAndBadAttributesAreReportedAsErrors()
        {
            // The schema names four things that do not resolve: the base struct, a struct member's
            // type, the atList array type and an enum type.
            StructureDictionary structures = LoadDefinitions(
@"<ParserSchema>
  <structdef type=""CBroken"" base=""CMissingBase"">
    <struct name=""m_Inner"" type=""CMissing""/>
    <array name=""m_List"" type=""atList""><int/></array>
    <enum name=""m_Kind"" type=""eMissing""/>
  </structdef>
</ParserSchema>");
            String[] errors = structures.Errors.ToArray();
            // Each unresolved name gives exactly one error, and the other structures still load.
            Assert.Equal(4, errors.Length);
            Assert.Contains(errors, e => e.Contains("'CMissingBase'"));
            Assert.Contains(errors, e => e.Contains("'CMissing'"));
            Assert.Contains(errors, e => e.Contains("'atList'"));
            Assert.Contains(errors, e => e.Contains("'eMissing'"));
            // The struct member whose type did not resolve still exists, with a null definition.
            Assert.Null((structures["CBroken"].Members["Inner"] as StructMember).Definition);
        }

        [Fact]
        public void FileOfAnUndefinedTypeThrows()
        {
            StructureDictionary structures = LoadDefinitions(Psc);
            String filename = WriteFile("unknown.meta", "<CUnknownInfo/>");
            // The root element names no loaded structure, so the constructor is expected to throw
            // ParserException.
            Assert.Throws<ParserException>(() => new MetaFile(filename, structures));
        }
    }
}
