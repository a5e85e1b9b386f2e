/*
 * Each test builds a Tokenizer from a two-entry map in which chars refers to art. The tests then
 * expect five behaviours. Detokenize expands nested $(name) references whatever the case of the
 * name. Tokenize folds a path back into a token, matching the text whatever its case. AddToken
 * refuses a value that would loop. An unknown token throws unless it is allowed. ProcessProperties
 * rewrites strings held in list and dictionary properties.
 */
using System;
using System.Collections.Generic;
using LORVIVIO.TechArt;
using Xunit;

namespace LORVIVIO.Tests.TechArt
{
    /// <summary>
    /// $(token) paths expanded and folded back, with the cycle and unknown-token rules.
    /// </summary>
    public class TokenizerTests
    {
        private static Tokenizer Create()
        {
            // Expanding chars takes two steps, $(chars) to $(art)\chars to x:\art\chars. Each test
            // calls Create for a fresh instance because AddToken changes the tokens.
            return new Tokenizer(new Dictionary<String, String>
            {
                { "art", @"x:\art" },
                { "chars", @"$(art)\chars" },
            });
        }

        [Fact]
        public void DetokenizeResolvesNestedTokensAndTokenizeFoldsLongestValueFirst()
        {
            Tokenizer tokenizer = Create();

            // The key is "chars" and the reference is $(CHARS), so this also checks that token
            // names match without regard to case.
            Assert.Equal(@"x:\art\chars\hero.fbx", tokenizer.Detokenize(@"$(CHARS)\hero.fbx"));

            tokenizer.AddToken("chars_path", @"x:\art\chars");
            // Both x:\art and x:\art\chars match the start of this path, and the expected result
            // uses the longer one. The input differs from the value only in letter case.
            Assert.Equal(@"$(chars_path)\hero.fbx", tokenizer.Tokenize(@"X:\Art\Chars\hero.fbx"));
        }

        [Fact]
        public void TokenThatWouldLoopIsRefused()
        {
            Tokenizer tokenizer = Create();

            // Setting art to $(chars)\more would make art expand through chars back to art.
            Assert.Throws<Tokenizer.DetokenizationCycleException>(() => tokenizer.AddToken("art", @"$(chars)\more"));
            // The same loop is refused under an upper-case name, so the check treats ART and art
            // as one token.
            Assert.Throws<Tokenizer.DetokenizationCycleException>(() => tokenizer.AddToken("ART", @"$(chars)\more"));
            // The refused additions leave the earlier value in place.
            Assert.Equal(@"x:\art", tokenizer.Tokens["art"]);
        }

        [Fact]
        public void UnknownTokenThrowsUnlessAllowed()
        {
            Tokenizer tokenizer = Create();

            Tokenizer.ExcessTokensException ex = Assert.Throws<Tokenizer.ExcessTokensException>(() => tokenizer.Detokenize(@"$(art)\$(missing)"));
            Assert.Contains("missing", ex.Tokens);
            // With excess tokens allowed, known references still expand and the unknown one stays
            // as written.
            Assert.Equal(@"x:\art\$(missing)", tokenizer.Detokenize(@"$(art)\$(missing)", allowExcessTokens: true));
        }

        /// <summary>
        /// Object-typed members, so the walk meets a null element and a null dictionary value
        /// alongside a string.
        /// </summary>
        public class Settings
        {
            public List<Object> Items { get; set; }

            public Dictionary<String, Object> Paths { get; set; }
        }

        [Fact]
        public void ProcessPropertiesSkipsNullListItemsAndDictionaryValues()
        {
            Settings settings = new Settings
            {
                Items = new List<Object> { null },
                Paths = new Dictionary<String, Object> { { "none", null }, { "hero", @"$(chars)\hero.fbx" } },
            };

            // The walk must pass over the nulls without throwing and still expand the string
            // value.
            Create().ProcessProperties(settings);

            Assert.Null(settings.Paths["none"]);
            Assert.Equal(@"x:\art\chars\hero.fbx", settings.Paths["hero"]);
        }

        /// <summary>
        /// Declared through IList and IDictionary rather than concrete types, which the walk must
        /// still recognise.
        /// </summary>
        public class InterfaceSettings
        {
            public IList<String> Names { get; set; }

            public IDictionary<String, String> Paths { get; set; }
        }

        [Fact]
        public void ProcessPropertiesWalksListsAndDictionariesDeclaredByInterface()
        {
            InterfaceSettings settings = new InterfaceSettings
            {
                Names = new List<String> { @"$(art)\a" },
                Paths = new Dictionary<String, String> { { "hero", @"$(chars)\hero.fbx" } },
            };

            Create().ProcessProperties(settings);

            Assert.Equal(@"x:\art\a", settings.Names[0]);
            Assert.Equal(@"x:\art\chars\hero.fbx", settings.Paths["hero"]);
        }
    }
}
