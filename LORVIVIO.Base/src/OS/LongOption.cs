using System;
using System.Collections.Generic;

namespace LORVIVIO.Base.OS
{
    /// <summary>
    /// List of known supported Command Line Options
    /// </summary>
    public class LongOption
    {
        #region -- Constants --
        /// <summary>
        /// Describes whether an option takes a value: none, an optional one, or a required one.
        /// </summary>
        public enum ArgType
        {
            None = 0,
            Optional = 1,
            Required = 2,

            /// <summary>
            /// Same as None (the getopt name).
            /// </summary>
            NoArgument = None,

            /// <summary>
            /// Same as Optional (the getopt name).
            /// </summary>
            OptionalArgument = Optional
        };
        #endregion

        #region -- Members --
        /// <summary>
        /// Longopt for this command line option
        /// </summary>
        public String Longopt;

        /// <summary>
        /// The Type of Argument the command line option uses/takes
        /// </summary>
        public ArgType ArgumentSpec;

        /// <summary>
        /// Whether the command line option itself must be present
        /// </summary>
        public ArgPresence ArgumentPresence;

        /// <summary>
        /// The description of this command line option
        /// </summary>
        public String Description;
        #endregion
        #region -- Methods --
        /// <summary>
        /// Options built with this overload are optional by default, meaning the option itself need
        /// not appear on the command line.
        /// </summary>
        public LongOption(String longopt, ArgType optarg, String desc)
        {
            this.Longopt = longopt;
            this.ArgumentSpec = optarg;
            this.ArgumentPresence = ArgPresence.Optional;
            this.Description = desc;
        }

        /// <summary>
        /// This overload lets the caller state whether the option itself must be present.
        /// </summary>
        public LongOption(String longopt, ArgType optarg, String desc, ArgPresence presence)
        {
            this.Longopt = longopt;
            this.ArgumentSpec = optarg;
            this.ArgumentPresence = presence;
            this.Description = desc;
        }

        /// <summary>
        /// This overload also gives the option a one-letter name (e.g. 'l' for "-l").
        /// </summary>
        public LongOption(String longopt, ArgType optarg, char shortopt)
            : this(longopt, optarg, String.Empty)
        {
            this.Shortopt = shortopt;
        }

        /// <summary>
        /// One-letter name of the option; '\0' when it has none.
        /// </summary>
        public char Shortopt;
        #endregion
    }
}
