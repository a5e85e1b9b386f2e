/*
 * Parses command lines with Getopt against a shared LongOption list and checks the values, flags
 * and trailing arguments it yields. The cases cover single-dash and double-dash forms, the = form,
 * option names in other letter case, and optional values. They also cover the strict flag, which
 * turns unsupported or incomplete options into ArgumentException, as well as the -- terminator and
 * @ response files. GetoptsValidator and Usage are run on parsed or empty command lines to check
 * mandatory and deprecated options and the help text.
 */
using System;
using System.IO;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.OS;
using Xunit;

namespace LORVIVIO.Tests.Base.OS
{
    /// <summary>
    /// Command lines parsed by Getopt with LongOption lists, as the programs do it.
    /// </summary>
    public class GetoptTests
    {
        /// <summary>
        /// Required options take the next argument, Optional ones take it unless it is another
        /// option, and NoArgument options take none.
        /// </summary>
        private static readonly LongOption[] Options = new LongOption[]
        {
            new LongOption("inputDir", LongOption.ArgType.Required, "Input directory."),
            new LongOption("outputDir", LongOption.ArgType.Required, "Output directory."),
            new LongOption("taskname", LongOption.ArgType.Optional, "Task name."),
            new LongOption("groupdata", LongOption.ArgType.NoArgument, "Group data."),
            new LongOption("multithreaded", LongOption.ArgType.Required, ""),
        };

        [Fact]
        public void ParsesOptionsValuesAndTrailingArguments()
        {
            // The true argument makes parsing strict. first.xml sits between options yet ends up
            // in TrailingOptions, and -taskname, whose value is optional, takes second.xml.
            // -GROUPDATA still matches groupdata.
            Getopt opts = new Getopt(new[] { "-inputDir", "c:\\in", "--outputDir=c:\\out", "first.xml", "-GROUPDATA", "-taskname", "second.xml" }, Options, true);

            Assert.Equal("c:\\in", opts["inputDir"] as String);
            Assert.Equal("c:\\out", opts["outputDir"] as String);
            Assert.True(opts.HasOption("groupdata"));
            Assert.Equal("second.xml", opts["taskname"] as String);
            Assert.Null(opts["multithreaded"]);
            Assert.False(opts.HasOption("multithreaded"));
            Assert.Equal(new[] { "first.xml" }, opts.TrailingOptions);
            // Four options were given: inputDir, outputDir, groupdata and taskname. multithreaded
            // is absent, so its indexer value is null.
            Assert.Equal(4, opts.Options.Count);
        }

        [Fact]
        public void OptionalValueIsEmptyWhenNextArgumentIsAnOption()
        {
            // The argument after -taskname is an option, so taskname gets an empty string instead
            // of consuming -groupdata.
            Getopt opts = new Getopt(new[] { "-taskname", "-groupdata" }, Options);

            Assert.Equal(String.Empty, opts["taskname"]);
            Assert.True(opts.HasOption("groupdata"));
        }

        [Fact]
        public void UnsupportedOrIncompleteOptionsThrowOnlyWhenAsked()
        {
            Assert.Throws<ArgumentException>(() => new Getopt(new[] { "-unknown" }, Options, true));
            Assert.Throws<ArgumentException>(() => new Getopt(new[] { "-inputDir" }, Options, true));

            // Without the strict flag, the unknown option and the inputDir that lacks its value
            // are dropped instead of throwing, while app.exe still lands among the trailing
            // arguments.
            Getopt lenient = new Getopt(new[] { "-unknown", "app.exe", "-inputDir" }, Options);
            Assert.Equal(new[] { "app.exe" }, lenient.TrailingOptions);
            Assert.False(lenient.HasOption("inputDir"));
            // Asking for a name that is not in the option list throws, even after a lenient parse.
            Assert.Throws<ArgumentException>(() => lenient["unknown"]);
        }

        [Fact]
        public void DoubleDashEndsOptions()
        {
            // Everything after -- is kept verbatim as trailing arguments, even text that looks
            // like an option.
            Getopt opts = new Getopt(new[] { "-groupdata", "--", "-inputDir", "x" }, Options, true);

            Assert.False(opts.HasOption("inputDir"));
            Assert.Equal(new[] { "-inputDir", "x" }, opts.TrailingOptions);
        }

        [Fact]
        public void ResponseFileSuppliesArguments()
        {
            String file = Path.GetTempFileName();
            try
            {
                // The quoted path stays one argument with its quotes removed, and the newline and
                // leading spaces only separate arguments.
                File.WriteAllText(file, "-inputDir \"c:\\my input\"\n  -groupdata trailing.txt");
                // Arguments after the @ file are still parsed, so -outputDir o adds to what the
                // file supplied.
                Getopt opts = new Getopt(new[] { "@" + file, "-outputDir", "o" }, Options, true);

                Assert.Equal("c:\\my input", opts["inputDir"]);
                Assert.True(opts.HasOption("groupdata"));
                Assert.Equal("o", opts["outputDir"]);
                Assert.Equal(new[] { "trailing.txt" }, opts.TrailingOptions);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ValidatorFailsOnMissingMandatoryAndDeprecatedErrorOptions()
        {
            ILog log = NullLog.Default;
            LongOption[] options = new LongOption[]
            {
                new LongOption("config", LongOption.ArgType.Required, "", ArgPresence.Mandatory),
                new LongOption("old", LongOption.ArgType.None, "", ArgPresence.DeprecatedWarning),
                new LongOption("gone", LongOption.ArgType.None, "", ArgPresence.DeprecatedError),
            };

            // A DeprecatedWarning option may be present without failing; a missing Mandatory
            // option or a present DeprecatedError option returns false.
            Assert.True(GetoptsValidator.AllMandatoryArgumentsArePresent(log, options, new Getopt(new[] { "-config", "c", "-old" }, options)));
            Assert.False(GetoptsValidator.AllMandatoryArgumentsArePresent(log, options, new Getopt(new[] { "-old" }, options)));
            Assert.False(GetoptsValidator.AllMandatoryArgumentsArePresent(log, options, new Getopt(new[] { "-config", "c", "-gone" }, options)));
        }

        [Fact]
        public void UsageListsOptionsAndTrailingArgument()
        {
            // Usage works with no parsed arguments; required options print as <value> and optional
            // ones as [value].
            String usage = new Getopt(new String[0], Options).Usage("files", "Files to process.");

            Assert.Contains("-inputDir <value>", usage);
            Assert.Contains("-taskname [value]", usage);
            Assert.Contains("Files to process.", usage);
        }
    }
}
