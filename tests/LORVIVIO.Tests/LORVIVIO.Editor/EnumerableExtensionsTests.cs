/*
 * Checks ReplaceKey on both a plain Dictionary and a ModelDictionary. When the new key is already
 * taken, it must throw ArgumentException and keep both entries with their old values, rather than
 * drop the entry being renamed.
 */
using System;
using System.Collections.Generic;
using LORVIVIO.Editor.Extensions;
using LORVIVIO.Editor.Model;
using Xunit;

namespace LORVIVIO.Tests.EditorCore
{
    public class EnumerableExtensionsTests
    {
        [Fact]
        public void RenamingToATakenKeyKeepsTheEntry()
        {
            Dictionary<string, int> plain = new Dictionary<string, int> { { "a", 1 }, { "b", 2 } };
            Assert.Throws<ArgumentException>(() => plain.ReplaceKey("a", "b"));
            Assert.Equal(1, plain["a"]);
            Assert.Equal(2, plain["b"]);

            ModelDictionary<string, int> model = new ModelDictionary<string, int> { { "a", 1 }, { "b", 2 } };
            Assert.Throws<ArgumentException>(() => model.ReplaceKey("a", "b"));
            Assert.Equal(1, model["a"]);
            Assert.Equal(2, model["b"]);
        }
    }
}
