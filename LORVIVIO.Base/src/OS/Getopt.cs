using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace LORVIVIO.Base.OS
{
    /// <summary>
    /// Command line parser for long options ("-name", "--name", "-name=value", "-name value").
    /// </summary>
    /// <remarks>
    /// Option names match case-insensitively and are stored under the name their
    /// <see cref="LongOption"/> declares. An option given twice keeps its last value. Arguments that
    /// are not options or option values are kept, in order, as trailing options; everything after
    /// "--" is trailing. "@file" reads further arguments from a response file (one level deep).
    /// </remarks>
    public class Getopt
    {
        #region Constants
        /// <summary>
        /// Argument that ends option parsing; the rest are trailing options.
        /// </summary>
        private const String EndOfOptions = "--";

        /// <summary>
        /// Prefix of a response file argument.
        /// </summary>
        private const char ResponseFilePrefix = '@';
        #endregion // Constants

        #region Member Data
        /// <summary>
        /// Supported options keyed by name.
        /// </summary>
        private readonly IDictionary<String, LongOption> _supportedOptions;

        /// <summary>
        /// Trailing arguments as they were found.
        /// </summary>
        private readonly List<String> _trailingOptions;

        /// <summary>
        /// Trailing argument descriptions for the usage text.
        /// </summary>
        private TrailingArgument[] _trailingArgumentDefinitions;

        /// <summary>
        /// Set once "--" has been seen.
        /// </summary>
        private bool _endOfOptions;
        #endregion // Member Data

        #region Properties
        /// <summary>
        /// Options found on the command line and their values: the value string for options that
        /// take one (String.Empty for an optional value that was not given), true for switches.
        /// </summary>
        public Dictionary<String, Object> Options
        {
            get;
            private set;
        }

        /// <summary>
        /// Arguments that are neither options nor option values, in command line order.
        /// </summary>
        public String[] TrailingOptions
        {
            get { return (this._trailingOptions.ToArray()); }
        }

        /// <summary>
        /// Value of an option; null when the option was not given.
        /// </summary>
        /// <exception cref="ArgumentException">If the option is not one of the supported options.</exception>
        public Object this[String opt]
        {
            get
            {
                if (!this._supportedOptions.ContainsKey(opt))
                    throw (new ArgumentException(String.Format("Option '{0}' is not a supported option.", opt), "opt"));

                Object value;
                return (this.Options.TryGetValue(opt, out value) ? value : null);
            }
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Parses the arguments; unsupported options and options missing their value are skipped.
        /// </summary>
        public Getopt(String[] args, LongOption[] options)
            : this(args, options, false)
        {
        }

        /// <summary>
        /// Parses the arguments.
        /// </summary>
        /// <param name="args">Command line arguments.</param>
        /// <param name="options">Supported options.</param>
        /// <param name="throwOnError">
        /// True to throw an <see cref="ArgumentException"/> for an unsupported option or an option
        /// missing its required value; false to skip them.
        /// </param>
        public Getopt(String[] args, LongOption[] options, bool throwOnError)
        {
            if (null == args)
                throw (new ArgumentNullException("args"));
            if (null == options)
                throw (new ArgumentNullException("options"));

            this._supportedOptions = new Dictionary<String, LongOption>(StringComparer.OrdinalIgnoreCase);
            foreach (LongOption option in options)
                this._supportedOptions[option.Longopt] = option;
            foreach (LongOption option in options)
                if ('\0' != option.Shortopt)
                    this._supportedOptions[option.Shortopt.ToString()] = option;

            this.Options = new Dictionary<String, Object>(StringComparer.OrdinalIgnoreCase);
            this._trailingOptions = new List<String>();
            this._trailingArgumentDefinitions = new TrailingArgument[0];

            this.Parse(args, throwOnError ? ParseFlags.ThrowOnError : ParseFlags.None);
        }
        #endregion // Constructor(s)

        #region Controller Methods
        /// <summary>
        /// Whether the option was given on the command line.
        /// </summary>
        public bool HasOption(String opt)
        {
            return (this.Options.ContainsKey(opt));
        }

        /// <summary>
        /// Sets the trailing argument descriptions listed by <see cref="Usage()"/>.
        /// </summary>
        public void RegisterTrailingArgumentsDefinition(TrailingArgument[] trailingArguments)
        {
            this._trailingArgumentDefinitions = trailingArguments ?? new TrailingArgument[0];
        }

        /// <summary>
        /// Usage text: one line per supported option and registered trailing argument.
        /// </summary>
        public String Usage()
        {
            return (this.Usage(this._trailingArgumentDefinitions));
        }

        /// <summary>
        /// Usage text, with a single trailing argument described.
        /// </summary>
        public String Usage(String trailingArgName, String trailingArgDescription)
        {
            return (this.Usage(new TrailingArgument[] { new TrailingArgument(trailingArgName, trailingArgDescription) }));
        }
        #endregion // Controller Methods

        #region Private Methods
        /// <summary>
        /// Reads options, their values and trailing arguments from the list.
        /// </summary>
        private void Parse(IList<String> args, ParseFlags flags)
        {
            for (int index = 0; index < args.Count; ++index)
            {
                String arg = args[index];
                if (this._endOfOptions)
                {
                    this._trailingOptions.Add(arg);
                }
                else if (arg == EndOfOptions)
                {
                    this._endOfOptions = true;
                }
                else if (arg.Length > 1 && arg[0] == ResponseFilePrefix &&
                    !flags.HasFlag(ParseFlags.FromResponseFile))
                {
                    this.Parse(ReadResponseFile(arg.Substring(1)), flags | ParseFlags.FromResponseFile);
                }
                else if (arg.Length > 1 && arg[0] == '-')
                {
                    index = this.ParseOption(args, index, flags);
                }
                else
                {
                    this._trailingOptions.Add(arg);
                }
            }
        }

        /// <summary>
        /// Reads the option at args[index] and its value; returns the index of the last argument used.
        /// </summary>
        private int ParseOption(IList<String> args, int index, ParseFlags flags)
        {
            String name = args[index].TrimStart('-');
            String inlineValue = null;
            int equalsIndex = name.IndexOf('=');
            if (equalsIndex >= 0)
            {
                inlineValue = name.Substring(equalsIndex + 1);
                name = name.Substring(0, equalsIndex);
            }

            LongOption option;
            if (!this._supportedOptions.TryGetValue(name, out option))
            {
                Error(flags, String.Format("Unsupported option '{0}'.", args[index]));
                return (index);
            }

            switch (option.ArgumentSpec)
            {
                case LongOption.ArgType.None:
                    this.Options[option.Longopt] = true;
                    break;
                case LongOption.ArgType.Optional:
                    if (null == inlineValue && index + 1 < args.Count && !args[index + 1].StartsWith("-"))
                        inlineValue = args[++index];
                    this.Options[option.Longopt] = inlineValue ?? String.Empty;
                    break;
                case LongOption.ArgType.Required:
                    if (null == inlineValue && index + 1 < args.Count)
                        inlineValue = args[++index];
                    if (null == inlineValue)
                        Error(flags, String.Format("Option '{0}' requires a value.", option.Longopt));
                    else
                        this.Options[option.Longopt] = inlineValue;
                    break;
            }
            return (index);
        }

        /// <summary>
        /// Throws when the flags ask for it; otherwise the faulty argument is skipped.
        /// </summary>
        private static void Error(ParseFlags flags, String message)
        {
            if (flags.HasFlag(ParseFlags.ThrowOnError))
                throw (new ArgumentException(message));
        }

        /// <summary>
        /// Splits a response file into arguments: separated by white space, double quotes group.
        /// </summary>
        private static IList<String> ReadResponseFile(String filename)
        {
            List<String> args = new List<String>();
            StringBuilder current = new StringBuilder();
            bool inQuotes = false;
            bool hasArg = false;
            foreach (char c in File.ReadAllText(filename))
            {
                if (c == '"')
                {
                    inQuotes = !inQuotes;
                    hasArg = true;
                }
                else if (Char.IsWhiteSpace(c) && !inQuotes)
                {
                    if (hasArg)
                        args.Add(current.ToString());
                    current.Clear();
                    hasArg = false;
                }
                else
                {
                    current.Append(c);
                    hasArg = true;
                }
            }
            if (hasArg)
                args.Add(current.ToString());
            return (args);
        }

        /// <summary>
        /// Usage text listing the options and the given trailing arguments.
        /// </summary>
        private String Usage(IEnumerable<TrailingArgument> trailingArguments)
        {
            StringBuilder usage = new StringBuilder();
            usage.AppendFormat("Usage: {0} [options]", AppDomain.CurrentDomain.FriendlyName);
            foreach (TrailingArgument trailing in trailingArguments)
                usage.AppendFormat(" {0}", trailing.Name);
            usage.AppendLine();

            List<KeyValuePair<String, String>> lines = new List<KeyValuePair<String, String>>();
            foreach (LongOption option in this._supportedOptions.Values.OrderBy(o => o.Longopt, StringComparer.OrdinalIgnoreCase))
            {
                String form = "-" + option.Longopt;
                if (LongOption.ArgType.Required == option.ArgumentSpec)
                    form += " <value>";
                else if (LongOption.ArgType.Optional == option.ArgumentSpec)
                    form += " [value]";
                lines.Add(new KeyValuePair<String, String>(form, option.Description));
            }
            foreach (TrailingArgument trailing in trailingArguments)
                lines.Add(new KeyValuePair<String, String>(trailing.Name, trailing.Description));

            int width = lines.Any() ? lines.Max(l => l.Key.Length) : 0;
            foreach (KeyValuePair<String, String> line in lines)
                usage.AppendFormat("  {0}  {1}", line.Key.PadRight(width), line.Value).AppendLine();
            return (usage.ToString());
        }
        #endregion // Private Methods
    }

} // LORVIVIO.Base.OS namespace
