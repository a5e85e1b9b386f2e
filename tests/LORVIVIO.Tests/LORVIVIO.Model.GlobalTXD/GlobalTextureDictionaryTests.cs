/*
 * Exercises global texture dictionaries held by a GlobalRoot. Each test builds a root with an
 * empty texture map and a texture folder, adds one global dictionary by name, and fetches it back
 * through the root's dictionary map. The first test adds a source dictionary, then promotes and
 * unpromotes one of its textures. The second inserts a new parent between a top-level dictionary
 * and the root.
 */
using System.Collections.Generic;
using LORVIVIO.Model.Asset;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.GlobalTXD;
using Xunit;

namespace LORVIVIO.Tests.ModelGlobalTXD
{
    public class GlobalTextureDictionaryTests
    {
        [Fact]
        public void PromotingATextureMarksItsSourceAndUnpromotingClearsIt()
        {
            GlobalRoot root = new GlobalRoot(new Dictionary<string, List<ITexture>>(), "x:/textures");
            Assert.True(root.AddNewGlobalDictionary("gtxd_testbed"));
            GlobalTextureDictionary global = root.GlobalTextureDictionaries["gtxd_testbed"];
            TextureDictionary rocks = new TextureDictionary("rocks", "x:/txd/rocks.itd.zip",
                new IAsset[] { new Texture("x:/textures/rock_d.tif"), new Texture("x:/textures/rock_n.tif") }, "testbed_01");
            Assert.True(global.AddNewSourceDictionary(rocks));
            SourceTextureDictionary source = global.GetSourceDictionaryByName("rocks");
            // The source texture is looked up by its bare name, "rock_d", taken from
            // "x:/textures/rock_d.tif" with neither folder nor extension.
            SourceTexture rock = (SourceTexture)source.Textures["rock_d"];

            Assert.True(global.PromoteTextureHere(rock));
            Assert.True(rock.Promoted);
            // Promotion marks only the texture that was promoted, not its siblings in the same
            // source dictionary.
            Assert.False(((SourceTexture)source.Textures["rock_n"]).Promoted);
            // A second promotion of the same texture is refused and returns false.
            Assert.False(global.PromoteTextureHere(rock));

            // Unpromotion is given the global dictionary's copy, found by name, and not the source
            // texture; the source texture's Promoted flag is still cleared as a result.
            Assert.True(global.FullyUnpromoteTexture(global.GetTextureByName("rock_d")));
            Assert.False(global.ContainsTexture("rock_d"));
            Assert.False(rock.Promoted);
        }

        [Fact]
        public void ATopLevelDictionaryGetsANewParentUnderTheRoot()
        {
            GlobalRoot root = new GlobalRoot(new Dictionary<string, List<ITexture>>(), "x:/textures");
            Assert.True(root.AddNewGlobalDictionary("gtxd_testbed"));
            GlobalTextureDictionary global = root.GlobalTextureDictionaries["gtxd_testbed"];

            // The new parent replaces the child in the root's map, and the child moves under the
            // parent and points back to it, as the next asserts check.
            Assert.True(global.AddNewParent("gtxd_parent"));

            GlobalTextureDictionary parent = root.GlobalTextureDictionaries["gtxd_parent"];
            Assert.False(root.GlobalTextureDictionaries.ContainsKey("gtxd_testbed"));
            Assert.Same(global, parent.GlobalTextureDictionaries["gtxd_testbed"]);
            Assert.Same(parent, global.Parent);
        }
    }
}
