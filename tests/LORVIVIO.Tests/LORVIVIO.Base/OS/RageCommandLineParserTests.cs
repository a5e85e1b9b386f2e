/*
 * Exercises rageCommandLineParser with items added through AddItem. These are named items with
 * fixed or open value counts, plus an unnamed item that collects positional arguments. Parse
 * returns false and gathers messages in Error when an option is unknown or a required item is
 * absent. The second test runs Parse on a task with a time limit, so a parse that never returns
 * fails the test instead of stalling the run.
 */
using System;
using System.Threading.Tasks;
using LORVIVIO.Base;
using Xunit;

namespace LORVIVIO.Tests.Base.OS
{
    /// <summary>
    /// The older command line parser and its items.
    /// </summary>
    public class RageCommandLineParserTests
    {
        [Fact]
        public void ReadsValueCountsAndReportsMissingRequiredItems()
        {
            rageCommandLineParser parser = new rageCommandLineParser();
            rageCommandLineItem size = parser.AddItem(new rageCommandLineItem("size", 2, true, "W H", "Size."));
            rageCommandLineItem verbose = parser.AddItem(new rageCommandLineItem("verbose", (int)rageCommandLineItem.NumValues.None, false, "", "Verbose."));
            // The item with an empty name takes the positional arguments, and OneOrMore lets it
            // gather both file names.
            rageCommandLineItem files = parser.AddItem(new rageCommandLineItem(String.Empty, (int)rageCommandLineItem.NumValues.OneOrMore, true, "FILE", "Files."));
            rageCommandLineItem name = parser.AddItem(new rageCommandLineItem("name", (int)rageCommandLineItem.NumValues.NoneOrOne, false, "NAME", "Name."));

            // The positional files come before the options here. Items holding several values hand
            // back a String[], while name, holding one value, gives a String.
            Assert.True(parser.Parse(new[] { "a.txt", "b.txt", "-size", "3", "4", "-verbose", "-name=x" }), parser.Error);
            Assert.Equal(new[] { "3", "4" }, (String[])size.Value);
            Assert.True(verbose.WasSet);
            Assert.Equal(new[] { "a.txt", "b.txt" }, (String[])files.Value);
            Assert.Equal("x", name.Value);

            rageCommandLineParser missing = new rageCommandLineParser();
            missing.AddItem(new rageCommandLineItem("size", 2, true, "W H", "Size."));
            // One parse reports both problems: the unknown option, named without its dash, and the
            // required size item that never appeared.
            Assert.False(missing.Parse(new[] { "-other" }));
            Assert.Contains("Unrecognized command 'other'", missing.Error);
            Assert.Contains("Missing required argument 'size'", missing.Error);
        }

        [Fact]
        public void PositionalArgumentAfterAnEqualsOptionGoesToTheUnnamedItem()
        {
            rageCommandLineParser parser = new rageCommandLineParser();
            rageCommandLineItem name = parser.AddItem(new rageCommandLineItem("name", 1, false, "NAME", "Name."));
            rageCommandLineItem file = parser.AddItem(new rageCommandLineItem(String.Empty, 1, true, "FILE", "File."));

            Task<bool> parse = Task.Run(() => parser.Parse(new[] { "-name=x", "a.txt" }));
            Assert.True(parse.Wait(10000), "Parse did not finish.");
            Assert.True(parse.Result, parser.Error);
            Assert.Equal("x", name.Value);
            Assert.Equal("a.txt", file.Value);
        }
    }
}
