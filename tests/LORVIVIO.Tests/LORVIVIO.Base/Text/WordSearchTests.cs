/*
 * Tests WordSearch over C-style text with line and block comments, strings and escaped quotes;
 * only unquoted, uncommented words are reported, with one-based line and column.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LORVIVIO.Base.Text;
using Xunit;

namespace LORVIVIO.Tests.Base.Text
{
    /// <summary>
    /// Finding known words in source text, skipping comments and strings.
    /// </summary>
    public class WordSearchTests
    {
        [Fact]
        public void SkipsCommentsStringsAndEscapedQuotes()
        {
            WordSearch<String> search = new WordSearch<String>(new[] { "FOO", "BAR" }, s => s, true, true);
            String text = "foo // bar\n/* bar */ \"bar\" bar\n\"x\\\" bar\" bar\n/* bar\nbar */ foo";
            List<String> found = new List<String>();

            search.FindItems(new StringReader(text), (item, line, column) => found.Add(String.Format("{0}@{1}:{2}", item, line, column)));

            Assert.Equal(new[] { "FOO@1:1", "BAR@2:17", "BAR@3:11", "FOO@5:8" }, found);
        }
    }
}
