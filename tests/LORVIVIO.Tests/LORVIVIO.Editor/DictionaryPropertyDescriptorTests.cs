/*
 * Checks that two descriptors over one ModelDictionary each keep reading and writing their own
 * entry after one of them renames its key. A write through a descriptor must leave the other
 * entries alone.
 */
using LORVIVIO.Editor.Model;
using Xunit;

namespace LORVIVIO.Tests.EditorCore
{
    public class DictionaryPropertyDescriptorTests
    {
        [Fact]
        public void DescriptorReadsItsOwnEntryAfterTheDictionaryChanges()
        {
            ModelDictionary<string, int> values = new ModelDictionary<string, int> { { "a", 1 }, { "b", 2 }, { "c", 3 } };
            DictionaryPropertyDescriptor<string, int> first = new DictionaryPropertyDescriptor<string, int>(values, "a", 0);
            DictionaryPropertyDescriptor<string, int> second = new DictionaryPropertyDescriptor<string, int>(values, "b", 1);

            // Renaming "a" to "z" changes the dictionary that second also reads. Afterwards first
            // must still read 1 under the new key, and second must still find 2 under "b".
            first.SetKey(values, "z");

            Assert.Equal(1, first.GetValue(values));
            Assert.Equal(2, second.GetValue(values));
            second.SetValue(values, 20);
            Assert.Equal(20, second.GetValue(values));
            Assert.Equal(3, values["c"]);
        }
    }
}
