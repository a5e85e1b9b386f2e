/*
 * Wraps the Perforce .NET API so callers can run add, edit, sync, submit, changelist and query
 * commands by passing plain path strings, file metadata or native file specs, with optional
 * version annotations. Each public operation fills a CommandArgs object, whose file specs go
 * through FileSpecArg.ToFileSpec using per-P4 path data that Initialize works out once and caches
 * in static dictionaries. ProcessCommand then locks the P4 object, cancels any pending idle
 * disconnect, checks the connection and login, and runs a Command, retrying only failures whose
 * text matches the connection regex. Command subscribes to the connection's output events for one
 * run, sorts each line into capped message, warning and error logs, and turns any logged error
 * into an AggregateException. After each command a background task is scheduled to disconnect once
 * the idle timeout passes, or the disconnect happens at once when that timeout is zero or less.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Perforce.P4;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Model;
using LORVIVIO.Base.Logging.Targets;
using LORVIVIO.Interop.Perforce;
using LORVIVIO.Interop.Perforce.Serialisation;
using LORVIVIO.TechArt.Collections;
using LORVIVIO.TechArt.Extensions;
using LORVIVIO.TechArt.Interop.Microsoft.Utilities;
using LORVIVIO.TechArt.Interop.Perforce.Extensions;
using LORVIVIO.TechArt.Utilities;
using ChangeListStatus = Perforce.P4.ChangeListStatus;
using Connection = Perforce.P4.Connection;
using P4Command = Perforce.P4.P4Command;
using FileType = Perforce.P4.FileType;
using Options = Perforce.P4.Options;

namespace LORVIVIO.TechArt.Interop.Perforce
{
    /// <summary> Manages a specific connection to the Perforce system. </summary>
    public class PerforceSession : IPerforceSession
    {
        #region Types
        /// <summary>
        /// Support for custom arguments.
        /// </summary>
        private class CommandArgs
        {
            #region Fields

            /// <summary>
            /// Parent perforce session.
            /// </summary>
            private readonly PerforceSession _perforceSession;

            #endregion // Fields

            #region Properties

            /// <summary>
            /// Get/Set custom arguments.
            /// </summary>
            private List<string> Args { get; } = new List<string>();

            /// <summary>
            /// Get/Set custom file spec arguments.
            /// </summary>
            private List<FileSpec> FileSpecs { get; } = new List<FileSpec>();

            #endregion // Properties

            #region Constructor(s)

            /// <summary>
            /// 
            /// </summary>
            /// <param name="perforceSession"></param>
            public CommandArgs(PerforceSession perforceSession)
            {
                // CommandArgs keeps plain arguments and file specs in two lists for one command.
                // The session reference is kept so each added FileSpecArg can be converted through
                // ConvertToFileSpec, which runs Initialize first; adding the first file spec can
                // therefore send an info command to the server.
                this._perforceSession = perforceSession;
            }
            #endregion // Constructor(s)

            #region Public Function(s)

            /// <summary>
            /// 
            /// </summary>
            /// <param name="args"></param>
            public void Add(params string[] args)
            {
                // Arguments keep the order of the calls and are never split, so a string holding a
                // space, such as "-x y", reaches the command as one argument, while Add("-x", "y")
                // gives two.
                foreach (string arg in args)
                {
                    this.Args.Add(arg);
                }
            }

            /// <summary>
            /// 
            /// </summary>
            /// <param name="fileSpecArg"></param>
            public void AddFileSpec(FileSpecArg fileSpecArg)
            {
                // Conversion happens when the spec is added, not when the command runs, so a path
                // that matches neither the cached client root nor a leading "//" throws a
                // P4Exception here, before any command is sent.
                this.FileSpecs.Add(this._perforceSession.ConvertToFileSpec(fileSpecArg));
            }

            /// <summary>
            /// 
            /// </summary>
            /// <param name="fileSpecArgs"></param>
            public void AddFileSpecs(FileSpecArgs fileSpecArgs)
            {
                // FileSpecArgs is a HashSet, so specs are added in the set's enumeration order;
                // any whose escaped strings repeat are collapsed later by Process.
                foreach (FileSpecArg fileSpecArg in fileSpecArgs)
                {
                    this.AddFileSpec(fileSpecArg);
                }
            }

            /// <summary>
            /// 
            /// </summary>
            /// <param name="fileSpecArgs"></param>
            public void AddFileSpecsVersionStripped(FileSpecArgs fileSpecArgs)
            {
                // Same loop as AddFileSpecs, but each spec goes through
                // AddFileSpecVersionStripped, so the version annotations of the inputs are not
                // kept in the stored specs.
                foreach (FileSpecArg fileSpecArg in fileSpecArgs)
                {
                    this.AddFileSpecVersionStripped(fileSpecArg);
                }
            }

            /// <summary>
            /// 
            /// </summary>
            /// <param name="fileSpecArg"></param>
            public void AddFileSpecVersionStripped(FileSpecArg fileSpecArg)
            {
                // The stored spec is the result of StripVersion on the converted spec. Callers use
                // this form where the file is meant rather than a revision of it, such as the copy
                // and merge targets or the files given to edit, reopen and resolve.
                this.FileSpecs.Add(this._perforceSession.ConvertToFileSpec(fileSpecArg).StripVersion());
            }

            /// <summary>
            /// 
            /// </summary>
            /// <returns></returns>
            public string[] Process()
            {
                // Plain arguments are copied first and the distinct escaped file spec strings are
                // appended after them, so flags always precede paths whatever order they were
                // added in. For example, two AddFileSpec calls for "//depot/a.txt" followed by
                // Add("-c", "12") yield ["-c", "12", "//depot/a.txt"].
                List<string> processedArgs = this.Args.ToList();
                foreach (string fileSpec in this.FileSpecs.Select(fileSpec => fileSpec.ToEscapedString(null)).Distinct())
                {
                    processedArgs.Add(fileSpec);
                }

                // The array is built fresh on each call, so ProcessCommand can rerun the same
                // arguments on a retry without changing them.
                return processedArgs.ToArray();
            }

            /// <summary>
            /// 
            /// </summary>
            /// <returns></returns>
            public IReadOnlyList<FileSpec> GetFileSpecs()
            {
                // Returns the internal list itself behind a read-only interface, not a copy.
                return this.FileSpecs;
            }
            #endregion // Public Function(s)
        }

        /// <summary>
        /// Represents the resolve behaviours when resolving a file.
        /// </summary>
        public enum ResolveBehaviour
        {
            /// <summary>
            /// Resolve turns AcceptSource into "-at", AcceptTarget into "-ay", Merge into "-af" and
            /// Auto into "-am".
            /// </summary>
            AcceptSource,
            AcceptTarget,
            Merge,
            Auto,
        }

        /// <summary>
        /// Represents the submit behaviours when submitting a changelist.
        /// </summary>
        public enum SubmitBehaviour
        {
            /// <summary>
            /// SubmitInternal turns each value into "-f" followed by the option of the same
            /// spelling in lower case, with "+reopen" for the AndReopen forms; passing null adds no
            /// "-f" at all, so the server's own default applies.
            /// </summary>
            LeaveUnchanged,
            LeaveUnchangedAndReopen,
            RevertUnchanged,
            RevertUnchangedAndReopen,
            SubmitUnchanged,
            SubmitUnchangedAndReopen,
        }

        /// <summary>
        /// Represents the sync behaviours when syncing content to the workspace.
        /// </summary>
        public enum SyncBehaviour
        {
            /// <summary>
            /// Normal adds no flag and Force adds "-f". Clobber adds no flag either; it only runs
            /// the read-only attribute pass in Sync before the sync itself.
            /// </summary>
            Normal,
            Force,
            Clobber, // This one is slower so use the other two if it doesn't really matter.
        }

        /// <summary>
        /// Represents individual perforce file spec arguments to various command
        /// </summary>
        /// <remarks>
        /// Some examples of supported formats (split by | character for different variants):
        ///     T:/build/dev_transient/...[@label(My_Label_123)]
        ///     //depot/build/dev_transient/...[@client(my_workspace) | @client( my_workspace )]
        ///     //depot/build/dev_transient/...[@date_time(2016/12/02 13:24:25 | 2016/12/02T13:24:25)]
        ///     //depot/build/dev_transient/...[@date_time_range(2016/12/02 13:24:25, 2016/12/02 13:24:25 | 2016/12/02T13:24:25, 2016/12/02T13:24:25)]
        ///     //depot/build/dev_transient/...[@revision(1234)]
        ///     T:/build/dev_transient/...[@changelist(123456)]
        /// </remarks>
        public sealed class FileSpecArg
        {
            #region Types

            /// <summary>
            /// Handles the parsing of a version token from a set of FileSpecArgs.
            /// </summary>
            private class FileSpecArgParser
            {
                #region Properties

                /// <summary>
                /// Function that is used to convert the string tokens to a version spec.
                /// </summary>
                private Func<Dictionary<String, String>, VersionSpec> ConversionFunc { get; }

                /// <summary>
                /// 
                /// </summary>
                private String Name { get; }

                /// <summary>
                /// Regex used for this parser.
                /// </summary>
                private Regex Regex { get; }

                /// <summary>
                /// Pattern used to extract/verify tokens.
                /// </summary>
                private String TokenMask { get; }

                #endregion Properties

                #region Static Properties

                /// <summary>
                /// Changelist version file spec arg type.
                /// </summary>
                private static FileSpecArgParser ChangelistVersionFileSpecArgParser { get; } =
                    new FileSpecArgParser(
                        "ChangelistVersion",
                        @"@changelist\(.*\)$",
                        "@changelist($(changelist_id))",
                        tokens => new ChangelistIdVersion(
                            Int32.Parse(tokens["changelist_id"])));

                /// <summary>
                /// Date time range version file spec arg type.
                /// </summary>
                private static FileSpecArgParser DateTimeRangeVersionFileSpecArgParser { get; } =
                    new FileSpecArgParser(
                        "DateTimeRangeVersion",
                        @"@date_time_range\(.*,.*\)$",
                        "@date_time_range($(date_time_lower),$(date_time_upper))",
                        tokens => new VersionRange(new DateTimeVersion(DateTime.Parse(tokens["date_time_lower"], CultureInfo.InvariantCulture)),
                                                   new DateTimeVersion(DateTime.Parse(tokens["date_time_upper"], CultureInfo.InvariantCulture))));

                /// <summary>
                /// Date time version file spec arg type.
                /// </summary>
                private static FileSpecArgParser DateTimeVersionFileSpecArgParser { get; } =
                    new FileSpecArgParser(
                        "DateTimeVersion",
                        @"@date_time\(.*\)$",
                        "@date_time($(date_time))",
                        tokens => new DateTimeVersion(DateTime.Parse(tokens["date_time"], CultureInfo.InvariantCulture)));

                /// <summary>
                /// Label version file spec arg type.
                /// </summary>
                private static FileSpecArgParser LabelVersionFileSpecArgParser { get; } =
                    new FileSpecArgParser(
                        "LabelVersion",
                        @"@label\(.*\)$",
                        "@label($(label_name))",
                        tokens => new LabelNameVersion(tokens["label_name"].Trim()));

                /// <summary>
                /// Revision version file spec arg type.
                /// </summary>
                private static FileSpecArgParser RevisionVersionFileSpecArgParser { get; } =
                    new FileSpecArgParser(
                        "RevisionVersion",
                        @"@revision\(.*\)$",
                        "@revision($(revision))",
                        tokens => new Revision(Int32.Parse(tokens["revision"])));

                /// <summary>
                /// Client version file spec arg type.
                /// </summary>
                private static FileSpecArgParser ClientVersionFileSpecArgParser { get; } =
                    new FileSpecArgParser(
                        "ClientVersion",
                        @"@client\(.*\)$",
                        "@client($(client_name))",
                        tokens => new ClientNameVersion(tokens["client_name"].Trim()));

                #endregion // Static Properties

                #region Constructor(s)

                /// <summary>
                /// Initialises the FileSpecArgParser with the specified name,
                /// </summary>
                /// <param name="name"></param>
                /// <param name="regex"></param>
                /// <param name="tokenMask"></param>
                /// <param name="conversionFunc"></param>
                private FileSpecArgParser(String name, String regex, String tokenMask, Func<Dictionary<String, String>, VersionSpec> conversionFunc)
                {
                    // Each pattern ends with "$", so an annotation is only recognised at the very
                    // end of the argument. The TokenMask uses $(name) placeholders whose names are
                    // the dictionary keys that ConversionFunc reads back.
                    this.Regex = new Regex(regex);
                    this.Name = name;
                    this.TokenMask = tokenMask;
                    this.ConversionFunc = conversionFunc;
                }

                #endregion // Constructor(s)

                #region Static Member Function(s)

                /// <summary>
                /// Extract version from unparsed file spec arg.
                /// </summary>
                /// <param name="unparsedFileSpecArg"></param>
                /// <returns></returns>
                public static (String, VersionSpec) Process(String unparsedFileSpecArg)
                {
                    // Parsers are tried in this fixed order and the first match wins. Each pattern
                    // needs "(" straight after its keyword, so "@date_time_range(" is never taken
                    // by the "@date_time(" parser, whose keyword is followed by "_" there.
                    FileSpecArgParser[] parsers =
                    {
                        LabelVersionFileSpecArgParser,
                        DateTimeVersionFileSpecArgParser,
                        DateTimeRangeVersionFileSpecArgParser,
                        RevisionVersionFileSpecArgParser,
                        ChangelistVersionFileSpecArgParser,
                        ClientVersionFileSpecArgParser,
                    };

                    foreach (FileSpecArgParser parser in parsers)
                    {
                        if (parser.IsMatch(unparsedFileSpecArg))
                        {
                            return parser.ProcessInternal(unparsedFileSpecArg);
                        }
                    }

                    // No recognised annotation: the whole input becomes the path and the version
                    // is null, so text such as "#3" or "@123" stays part of the path string.
                    return (unparsedFileSpecArg, null);
                }

                #endregion // Static Member Function(s)

                #region Member Function(s)

                /// <summary>
                /// Check to see if the argument is valid for this parser.
                /// </summary>
                private bool IsMatch(String input)
                {
                    return this.Regex.IsMatch(input);
                }

                /// <summary>
                /// Extract version from unparsed file spec arg.
                /// </summary>
                /// <param name="unparsedFileSpecArg"></param>
                /// <returns></returns>
                private (String, VersionSpec) ProcessInternal(String unparsedFileSpecArg)
                {
                    // Match takes the leftmost place where the keyword starts and the greedy ".*"
                    // runs to the end; for "T:/ws/...@label(Build_1)" the version text is
                    // "@label(Build_1)".
                    String versionStr = this.Regex.Match(unparsedFileSpecArg).Value;
                    VersionSpec versionSpec;

                    try
                    {
                        // The mask "@label($(label_name))" applied to "@label(Build_1)" gives
                        // label_name = "Build_1". The label and client conversions trim the token,
                        // so "@client( ws )" gives "ws", while the integer and date conversions
                        // parse it as given.
                        Dictionary<String, String> tokens = TokenUtilities.ExtractTokens(versionStr, this.TokenMask);
                        versionSpec = this.ConversionFunc(tokens);
                    }
                    catch
                    {
                        // Any failure, such as "@revision(abc)" or a date that DateTime.Parse
                        // rejects, is replaced by an InvalidOperationException naming the parser;
                        // the caught exception is not attached as the inner exception.
                        throw new InvalidOperationException($"Failed to parse [{versionStr}] as a [{this.Name}]. Check formatting of annotation.");
                    }

                    // The annotation is cut off the end of the input, so
                    // "//depot/a/...@changelist(123)" returns the path "//depot/a/..." with a
                    // ChangelistIdVersion of 123.
                    return (unparsedFileSpecArg.RemoveFromEnd(versionStr), versionSpec);
                }

                #endregion // Member Function(s)
            }
            #endregion Types

            #region Properties

            /// <summary>
            /// Gets whether or not the file path is wildcarded.
            /// </summary>
            public bool IsWildCarded
            {
                get
                {
                    // Every alternative in the pattern contains "*", so the result is true exactly
                    // when the path contains an asterisk anywhere; a path using only "..." is not
                    // reported as wildcarded. Exists, FilePathsOpened and
                    // SyncAndEditOrCreateAndAdd reject specs for which this is true.
                    return Regex.Match(this.Path, @"(\\\*|\/\*|\*).*$").Success;
                }
            }

            /// <summary>
            /// Parsed file path.
            /// </summary>
            public String Path { get; }

            /// <summary>
            /// Parsed version.
            /// </summary>
            public VersionSpec VersionSpec { get; }

            #endregion // Properties

            #region Constructor(s)

            /// <summary>
            /// Initialize an instance of a file spec arg.
            /// </summary>
            /// <param name="unparsedFileSpecArg"></param>
            public FileSpecArg(String unparsedFileSpecArg)
            {
                (String path, VersionSpec versionSpec) = FileSpecArgParser.Process(unparsedFileSpecArg);
                // The parser splits the string, so this constructor, and each implicit conversion
                // from a string, can throw InvalidOperationException for a malformed annotation.
                this.Path = path;
                this.VersionSpec = versionSpec;
            }

            /// <summary>
            /// Initialize an instance of a file spec arg.
            /// </summary>
            /// <param name="path"></param>
            /// <param name="versionSpec"></param>
            public FileSpecArg(String path, VersionSpec versionSpec)
            {
                // No parsing is done: the path is stored as given and a null version means no
                // annotation.
                this.Path = path;
                this.VersionSpec = versionSpec;
            }

            /// <summary>
            /// Initialize an instance of a file spec arg.
            /// </summary>
            /// <param name="fileSpec"></param>
            public FileSpecArg(global::Perforce.P4.FileSpec fileSpec)
                : this(new[]
                       {
                           fileSpec.DepotPath?.Path,
                           fileSpec.LocalPath?.Path,
                           fileSpec.ClientPath?.Path,
                       }.FirstOrDefault(path => !String.IsNullOrEmpty(path)),
                       fileSpec.Version)
            {
            }

            /// <summary>
            /// Initialize an instance of a file spec arg.
            /// </summary>
            /// <param name="fileMetaData"></param>
            public FileSpecArg(FileMetaData fileMetaData)
                : this(new[]
                       {
                           fileMetaData.DepotPath?.Path,
                           fileMetaData.LocalPath?.Path,
                           fileMetaData.ClientPath?.Path,
                       }.FirstOrDefault(path => !String.IsNullOrEmpty(path)),
                       null)
            {
            }
            #endregion // Constructor(s)

            #region Public Function(s)

            /// <summary>
            /// 
            /// </summary>
            /// <returns></returns>
            public override int GetHashCode()
            {
                // The hash is taken from ToString, so two args with the same path and annotation
                // text give the same hash code.
                return this.ToString().GetHashCode();
            }

            /// <summary>
            /// 
            /// </summary>
            /// <returns></returns>
            public override string ToString()
            {
                // Writes the path followed by the annotation in the same syntax the parsers read;
                // for example Path "//depot/a.txt" with Revision 3 gives
                // "//depot/a.txt@revision(3)", and a null or unhandled version adds nothing.
                return $"{this.Path}{GetAnnotation(this.VersionSpec)}";
            }
            #endregion // Public Function(s)

            #region Static Public Function(s)

            /// <summary>
            /// Implicitly converts the specified string into a FileSpecArg instance.
            /// </summary>
            public static implicit operator FileSpecArg(String unparsedFileSpecArg)
            {
                // Lets any method that takes a FileSpecArg accept a raw string; the string is
                // parsed here, so annotation errors surface at the call site.
                return new FileSpecArg(unparsedFileSpecArg);
            }

            /// <summary>
            /// Implicitly converts the specified string into a FileSpecArg instance.
            /// </summary>
            public static implicit operator FileSpecArg(global::Perforce.P4.FileSpec fileSpec)
            {
                // Takes the native spec's depot path, else its local path, else its client path,
                // whichever is the first non-empty one, and keeps its Version; a spec with all
                // three empty gives a null path.
                return new FileSpecArg(fileSpec);
            }

            /// <summary>
            /// Implicitly converts the specified string into a FileSpecArg instance.
            /// </summary>
            /// <param name="fileMetaData"></param>
            public static implicit operator FileSpecArg(FileMetaData fileMetaData)
            {
                // Uses the same depot, local, client order as the FileSpec conversion, but the
                // version is always null.
                return new FileSpecArg(fileMetaData);
            }
            #endregion // Static Public Function(s)

            #region Member Function(s)

            /// <summary>
            /// Converts the file spec argument to a valid Perforce.P4.FileSpec object.
            /// </summary>
            public FileSpec ToFileSpec(LORVIVIO.Interop.Perforce.P4 p4)
            {
                // The P4 key must already be in the static dictionaries filled by Initialize, or
                // the indexers throw KeyNotFoundException; the session's ConvertToFileSpec and
                // ConvertToFileSpecs call Initialize before calling this.
                String localPath;
                String serverPath;
                String clientPath;

                // A null or empty path is copied into all three paths unchanged, with no regex
                // check.
                if (String.IsNullOrEmpty(this.Path))
                {
                    localPath = this.Path;
                    serverPath = this.Path;
                    clientPath = this.Path;
                }
                else
                {
                    // The local root is tested first, case-insensitively and with either slash
                    // style. With root "T:\ws\", the path "t:/ws/art/a.txt" has the root swapped
                    // for "//" and its backslashes turned into slashes, giving the server path
                    // "//art/a.txt".
                    if (P4LocalPathRegex[p4].IsMatch(this.Path))
                    {
                        localPath = this.Path;
                        serverPath = P4LocalPathRegex[p4].Replace(localPath, "//");
                        serverPath = serverPath.Replace("\\", "/");
                    }
                    else if (P4DepotPathRegex[p4].IsMatch(this.Path))
                    {
                        // A path starting with "//" is taken as a depot path; the "//" is replaced
                        // by the client root and slashes become backslashes, so "//art/a.txt" with
                        // root "T:\ws\" gives "T:\ws\art\a.txt".
                        serverPath = this.Path;
                        localPath = P4DepotPathRegex[p4].Replace(serverPath, P4ClientRoot[p4]);
                        localPath = localPath.Replace("/", "\\");
                    }
                    else
                    {
                        // Anything else, such as a relative path or a path on a drive outside the
                        // client root, throws.
                        throw new P4Exception(global::Perforce.P4.ErrorSeverity.E_FATAL,
                            "Could not parse the passed path component into a file spec [" + this.Path + "].");
                    }

                    // The client path is made from the server path by replacing the leading "//"
                    // with "//" plus the cached client name, so "//art/a.txt" with client
                    // "ws_build" becomes "//ws_build/art/a.txt".
                    clientPath = P4DepotPathRegex[p4].Replace(serverPath, "//" + P4ClientName[p4] + "/");
                }

                // The version is carried over unchanged; callers that need it removed strip it
                // through CommandArgs.
                return new FileSpec
                {
                    ClientPath = new ClientPath(clientPath),
                    DepotPath = new DepotPath(serverPath),
                    LocalPath = new LocalPath(localPath),
                    Version = VersionSpec,
                };
            }

            /// <summary>
            /// Does the reverse of the parsers. A VersionRange whose bounds are not both
            /// DateTimeVersion, and any other VersionSpec type, yields an empty string. Dates are
            /// written with the invariant culture, matching the invariant-culture DateTime.Parse
            /// used by the date parsers.
            /// </summary>
            public static String GetAnnotation(VersionSpec versionSpec)
            {
                if (versionSpec is LabelNameVersion labelNameVersion)
                {
                    return $"@label({labelNameVersion})";
                }
                else if (versionSpec is DateTimeVersion dateTimeVersion)
                {
                    return $"@date_time({dateTimeVersion.Version.ToString(CultureInfo.InvariantCulture)})";
                }
                else if (versionSpec is VersionRange versionRange
                         && versionRange.Lower is DateTimeVersion lowerDateTimeVersion
                         && versionRange.Upper is DateTimeVersion upperDateTimeVersion)
                {
                    return $"@date_time_range({lowerDateTimeVersion.Version.ToString(CultureInfo.InvariantCulture)},{upperDateTimeVersion.Version.ToString(CultureInfo.InvariantCulture)})";
                }
                else if (versionSpec is ChangelistIdVersion changelistIdVersion)
                {
                    return $"@changelist({changelistIdVersion.ChangelistId})";
                }
                else if (versionSpec is Revision revision)
                {
                    return $"@revision({revision.Rev})";
                }
                else if (versionSpec is ClientNameVersion clientNameVersion)
                {
                    return $"@client({clientNameVersion.ClientName})";
                }

                return String.Empty;
            }

            #endregion // Member Function(s)
        }

        /// <summary>
        /// Represents a list of individual perforce file spec arguments to various commands.
        /// </summary>
        public sealed class FileSpecArgs : HashSet<FileSpecArg>
        {
            #region Constructor(s)

            /// <summary>
            /// A HashSet of FileSpecArg whose constructors and implicit operators let public
            /// methods accept strings, lists and arrays of strings, native specs, metadata or
            /// FileSpecArg values; every element goes through the matching FileSpecArg implicit
            /// operator.
            /// </summary>
            public FileSpecArgs()
            {
            }

            public FileSpecArgs(global::Perforce.P4.FileSpec fileSpec)
            {
                this.Add(fileSpec);
            }

            public FileSpecArgs(IReadOnlyCollection<global::Perforce.P4.FileSpec> fileSpecs)
            {
                // Each native spec is turned into a FileSpecArg by the implicit operator, so its
                // depot path is preferred and its version kept.
                fileSpecs.ForEach(fileSpec => this.Add(fileSpec));
            }

            public FileSpecArgs(String unparsedFileArg)
            {
                this.Add(unparsedFileArg);
            }

            public FileSpecArgs(IReadOnlyCollection<String> unparsedFileArgs)
            {
                // Each string is parsed as it is added, so one malformed annotation makes the
                // whole construction throw.
                unparsedFileArgs.ForEach(fileSpec => this.Add(fileSpec));
            }

            public FileSpecArgs(FileMetaData fileMetaData)
            {
                this.Add(fileMetaData);
            }

            public FileSpecArgs(IReadOnlyCollection<FileMetaData> fileMetaDatas)
            {
                fileMetaDatas.ForEach(fileSpec => this.Add(fileSpec));
            }

            public FileSpecArgs(FileSpecArg[] fileSpecArgs)
            {
                // Elements are added as given, without conversion.
                this.AddRange(fileSpecArgs);
            }

            public FileSpecArgs(FileSpecArg fileSpecArgs)
            {
                this.Add(fileSpecArgs);
            }
            #endregion Constructor(s)

            #region Static Public Function(s)

            /// <summary>
            /// Passing a single string such as "//depot/a.txt" to a method that takes FileSpecArgs
            /// produces a set holding one parsed element.
            /// </summary>
            public static implicit operator FileSpecArgs(String state)
            {
                return new FileSpecArgs(state);
            }

            /// <summary>
            /// A List&lt;String&gt; binds to the IReadOnlyCollection&lt;String&gt; constructor,
            /// since List implements that interface.
            /// </summary>
            public static implicit operator FileSpecArgs(List<String> state)
            {
                return new FileSpecArgs(state);
            }

            public static implicit operator FileSpecArgs(LockableList<String> state)
            {
                return new FileSpecArgs(state);
            }

            public static implicit operator FileSpecArgs(String[] state)
            {
                return new FileSpecArgs(state);
            }

            public static implicit operator FileSpecArgs(global::Perforce.P4.FileSpec state)
            {
                return new FileSpecArgs(state);
            }

            /// <summary>
            /// Arrays also implement IReadOnlyCollection, so this and the List overload share one
            /// constructor.
            /// </summary>
            public static implicit operator FileSpecArgs(global::Perforce.P4.FileSpec[] state)
            {
                return new FileSpecArgs(state);
            }

            public static implicit operator FileSpecArgs(List<global::Perforce.P4.FileSpec> state)
            {
                return new FileSpecArgs(state);
            }

            public static implicit operator FileSpecArgs(LockableList<global::Perforce.P4.FileSpec> state)
            {
                return new FileSpecArgs(state);
            }

            public static implicit operator FileSpecArgs(FileMetaData state)
            {
                return new FileSpecArgs(state);
            }

            public static implicit operator FileSpecArgs(FileMetaData[] state)
            {
                return new FileSpecArgs(state);
            }

            public static implicit operator FileSpecArgs(List<FileMetaData> state)
            {
                return new FileSpecArgs(state);
            }

            public static implicit operator FileSpecArgs(FileSpecArg[] state)
            {
                return new FileSpecArgs(state);
            }

            public static implicit operator FileSpecArgs(FileSpecArg state)
            {
                return new FileSpecArgs(state);
            }
            #endregion // Static Public Function(s)

            #region Member Function(s)
            /// <summary>
            /// Convert collection to native collection.
            /// </summary>
            /// <returns></returns>
            public global::Perforce.P4.FileSpec[] ToFileSpecs(LORVIVIO.Interop.Perforce.P4 p4)
            {
                // Converts each element with ToFileSpec but does not call Initialize itself; the
                // session's ConvertToFileSpecs calls Initialize first and then this.
                return this.Select(fileSpecArg => fileSpecArg.ToFileSpec(p4)).ToArray();
            }
            #endregion Member Function(s)
        }

        /// <summary>
        /// Internal command class.
        /// </summary>
        private class Command
        {
            #region Fields

            /// <summary>
            /// 
            /// </summary>
            private readonly CommandArgs _args;

            /// <summary>
            /// Error messages for this command.
            /// </summary>
            private readonly HashSet<string> _errorMessages = new HashSet<string>();

            /// <summary>
            /// 
            /// </summary>
            private readonly string _dataSet;

            /// <summary>
            /// 
            /// </summary>
            private readonly string _logContext;

            /// <summary>
            /// Maximum number of errors allowed to log before ignoring the errors.
            /// </summary>
            private readonly uint? _maximumNumberOfErrors;

            /// <summary>
            /// 
            /// </summary>
            private readonly uint? _maximumNumberOfMessages;

            /// <summary>
            /// Maximum number of warnings allowed to log before ignoring the warnings.
            /// </summary>
            private readonly uint? _maximumNumberOfWarnings;

            /// <summary>
            /// 
            /// </summary>
            private readonly LORVIVIO.Interop.Perforce.P4CommandOp _op;

            /// <summary>
            /// 
            /// </summary>
            private readonly ILog _sessionLog;

            /// <summary>
            /// 
            /// </summary>
            private readonly TimeSpan _timeout;

            /// <summary>
            /// Number of errors logged for this command.
            /// </summary>
            private int _errorCount;

            /// <summary>
            /// 
            /// </summary>
            private ILog _log;

            /// <summary>
            /// 
            /// </summary>
            private int _messageCount;

            /// <summary>
            /// Number of warnings logged for this command.
            /// </summary>
            private int _warningCount;

            #endregion // Fields

            #region Constructor(s)

            /// <summary>
            /// 
            /// </summary>
            /// <param name="sessionLog"></param>
            /// <param name="baseLogContext"></param>
            /// <param name="op"></param>
            /// <param name="args"></param>
            /// <param name="dataSet"></param>
            /// <param name="timeout"></param>
            /// <param name="maximumNumberOfMessages"></param>
            /// <param name="maximumNumberOfWarnings"></param>
            /// <param name="maximumNumberOfErrors"></param>
            public Command(ILog sessionLog, string baseLogContext, LORVIVIO.Interop.Perforce.P4CommandOp op, CommandArgs args, string dataSet, TimeSpan timeout,
                uint? maximumNumberOfMessages, uint? maximumNumberOfWarnings, uint? maximumNumberOfErrors)
            {
                // One Command holds the settings for one op. ProcessCommand creates it once and
                // reuses it on every retry attempt, which is why Run resets its own counters. A
                // null limit means that kind of output is not counted or capped.
                this._sessionLog = sessionLog;
                this._op = op;
                this._args = args;
                this._dataSet = dataSet;
                this._timeout = timeout;
                this._maximumNumberOfMessages = maximumNumberOfMessages;
                this._maximumNumberOfWarnings = maximumNumberOfWarnings;
                this._maximumNumberOfErrors = maximumNumberOfErrors;

                // The log context is the session's context, " - ", and the op's ToUpperString
                // form, or the op form alone when there is no session context.
                if (!String.IsNullOrEmpty(baseLogContext))
                {
                    this._logContext = baseLogContext + " - " + op.ToUpperString();
                }
                else
                {
                    this._logContext = op.ToUpperString();
                }
            }

            #endregion // Constructor(s)

            #region Internal Function(s)

            /// <summary>
            /// 
            /// </summary>
            /// <param name="p4"></param>
            /// <param name="cancellationToken"></param>
            /// <returns></returns>
            internal P4CommandResult Run(LORVIVIO.Interop.Perforce.P4 p4, CancellationToken cancellationToken)
            {
                // Reset at the start of each run because the same Command object is run again on a
                // retry; without it, the counts from a failed attempt would truncate the next
                // attempt's output early.
                this._errorMessages.Clear();
                this._messageCount = 0;
                this._warningCount = 0;
                this._errorCount = 0;

                // A new Log with its own memory target is made for every run, so only errors from
                // this run are found by the check after the finally block; errors logged to the
                // session log by other commands do not count.
                this._log = new Log();
                MemoryTarget memoryTarget = new MemoryTarget(10000);
                this._log.AttachTarget(memoryTarget);

                Task<P4CommandResult> task = null;
                Stopwatch timer = Stopwatch.StartNew();

                try
                {
                    // The timeout and the three handlers are applied to the shared connection for
                    // this run only; the finally block detaches the handlers so later commands on
                    // the same connection do not send output to this object.
                    p4.Connection.CommandTimeout = this._timeout;
                    p4.Connection.TaggedOutputReceived +=
                        this.OnTaggedOutputReceived;
                    p4.Connection.ErrorReceived +=
                        this.OnErrorReceived;
                    p4.Connection.InfoResultsReceived +=
                        this.OnInfoResultsReceived;

                    // Process builds the argument array here, with flags first and distinct file
                    // specs after them.
                    String[] processedArgs = this._args.Process();
                    // The true flag asks the library for tagged output, which the handlers and the
                    // callers of ProcessCommand read.
                    P4Command command = new P4Command(p4.Connection, this._op.ToLowerString(), true, processedArgs);
                    // The data set is text fed to the command as input, as CreatePendingChangelist
                    // does for "change -i"; an empty one is not set.
                    if (!String.IsNullOrEmpty(this._dataSet))
                    {
                        command.DataSet = this._dataSet;
                    }

                    // Passing true bypasses the message limit, so the start, argument and end
                    // lines are always logged and never counted.
                    this.LogMessage($"Starting command [{this._op.ToUpperString()}].", true);
                    if (processedArgs.Any())
                    {
                        StringBuilder sb = new StringBuilder($"Arguments [{processedArgs.Length}]:\n");

                        // Arguments are numbered from 1 for the log, so ["-c", "12"] appears as
                        // entries 1 and 2.
                        Dictionary<Int32, String> argFormat = new Dictionary<Int32, String>();
                        Int32 i = 1;
                        foreach (String arg in processedArgs)
                        {
                            argFormat[i++] = arg;
                        }
                        sb.AppendLine(argFormat.Format(" : ", 3, 100));

                        this.LogMessage(sb.ToString(), true);
                    }

                    // The command runs on a worker task so this thread can wait on the
                    // cancellation token; an exception thrown by the command reaches the catch
                    // blocks below as an AggregateException from Wait.
                    task = Task.Run(() => command.Run());
                    try
                    {
                        task.Wait(cancellationToken);
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancelled: the command is cancelled on the server and waited for below.
                    }

                    // When cancellation was requested, the command is cancelled on the server by
                    // its id and the task is then awaited, so the finally block does not detach
                    // the handlers or free the connection while the command is still running.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        this.LogWarning($"Cancelling command [{this._op.ToUpperString()}]", true);
                        p4.Connection.CancelCommand(command.CommandId);
                        task.Wait();
                    }
                }
                catch (AggregateException aggregateException)
                {
                    // Walks the P4Exception chain through NextError; texts already seen by
                    // OnErrorReceived are skipped so each error is logged once.
                    for (P4Exception error = aggregateException.InnerException as P4Exception; error != null; error = error.NextError)
                    {
                        if (!this._errorMessages.Contains(error.Message))
                        {
                            this.LogError(error.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Same duplicate check for any other exception, such as a failure before the
                    // task started.
                    if (!this._errorMessages.Contains(ex.Message))
                    {
                        this.LogError(ex.Message);
                    }
                }
                finally
                {
                    timer.Stop();

                    // Summaries are logged past the limits: with a limit of 50 and 80 counted
                    // messages, "[30] message(s) truncated." is logged.
                    if (this._maximumNumberOfMessages != null && this._messageCount > this._maximumNumberOfMessages)
                    {
                        this.LogMessage($"[{(this._messageCount - this._maximumNumberOfMessages)}] message(s) truncated.", true);
                    }

                    if (this._maximumNumberOfWarnings != null && this._warningCount > this._maximumNumberOfWarnings)
                    {
                        this.LogWarning($"[{(this._warningCount - this._maximumNumberOfWarnings)}] warning(s) truncated.", true);
                    }

                    if (this._maximumNumberOfErrors != null && this._errorCount > this._maximumNumberOfErrors)
                    {
                        // This summary is logged as an error, so it also becomes one of the
                        // exceptions thrown below.
                        this.LogError($"[{(this._errorCount - this._maximumNumberOfErrors)}] error(s) truncated.", true);
                    }

                    this.LogMessage($"Command [{this._op.ToUpperString()}] ended in [{timer.Elapsed.TotalSeconds:0.00}] seconds.",
                        true);

                    p4.Connection.TaggedOutputReceived -=
                        this.OnTaggedOutputReceived;
                    p4.Connection.ErrorReceived -=
                        this.OnErrorReceived;
                    p4.Connection.InfoResultsReceived -=
                        this.OnInfoResultsReceived;
                    this._log.DetachTarget(memoryTarget);
                    this._log.Shutdown();
                }

                // Any error that reached the memory target during the run, whether from a handler,
                // a caught exception or an output line promoted to an error, is thrown as one
                // E_FATAL P4Exception inside an AggregateException; ProcessCommand reads these
                // messages to decide on a retry.
                if (memoryTarget.GetErrors().Any())
                {
                    throw new AggregateException(
                        memoryTarget.GetErrors().Select(error => new P4Exception(global::Perforce.P4.ErrorSeverity.E_FATAL, error.Message)));
                }

                // The task is null only when the failure came before Task.Run and no error reached
                // the memory target.
                return task?.Result;
            }
            #endregion Internal Function(s)

            #region Member Function(s)

            /// <summary>
            /// Log custom error message.
            /// </summary>
            private void LogError(string message, bool overrideCountLogic = false)
            {
                // With a limit of 2, the first two errors are logged, the third is replaced by the
                // "limit reached" notice and the rest are dropped while still being counted. A
                // limit of 0 drops every counted error, so such errors never reach the memory
                // target and never make Run throw.
                message = message.TrimEnd();

                if (!overrideCountLogic && this._maximumNumberOfErrors != null)
                {
                    if (this._maximumNumberOfErrors == 0)
                    {
                        return;
                    }

                    if (this._errorCount++ == this._maximumNumberOfErrors)
                    {
                        message = $"Error output limit of [{this._maximumNumberOfErrors}] reached. Further errors will be truncated.";
                    }
                    else if (this._errorCount > this._maximumNumberOfErrors)
                    {
                        return;
                    }
                }

                // Each kept error goes to both the per-run log, which decides whether Run throws,
                // and the session log when one is set.
                this._log.ErrorCtx(this._logContext, message);
                this._sessionLog?.ErrorCtx(this._logContext, message);
            }

            /// <summary>
            /// Log custom message
            /// </summary>
            private void LogMessage(string message, bool overrideCountLogic = false)
            {
                // Same counting rules as LogError; a message limit of 0, as Sync passes for its
                // preview and have lookups, silences per-file output without affecting errors.
                message = message.TrimEnd();

                if (!overrideCountLogic && this._maximumNumberOfMessages != null)
                {
                    if (this._maximumNumberOfMessages == 0)
                    {
                        return;
                    }

                    if (this._messageCount++ == this._maximumNumberOfMessages)
                    {
                        message = $"Message output limit of [{this._maximumNumberOfMessages}] reached. Further messages will be truncated.";
                    }
                    else if (this._messageCount > this._maximumNumberOfMessages)
                    {
                        return;
                    }
                }

                this._log.MessageCtx(this._logContext, message);
                this._sessionLog?.MessageCtx(this._logContext, message);
            }

            /// <summary>
            /// Log custom warning message.
            /// </summary>
            private void LogWarning(string message, bool overrideCountLogic = false)
            {
                // Same counting rules again; warnings are written to the per-run log too, but only
                // errors make Run throw.
                message = message.TrimEnd();

                if (!overrideCountLogic && this._maximumNumberOfWarnings != null)
                {
                    if (this._maximumNumberOfWarnings == 0)
                    {
                        return;
                    }

                    if (this._warningCount++ == this._maximumNumberOfWarnings)
                    {
                        message = $"Warning output limit of [{this._maximumNumberOfWarnings}] reached. Further warnings will be truncated.";
                    }
                    else if (this._warningCount > this._maximumNumberOfWarnings)
                    {
                        return;
                    }
                }

                this._log.WarningCtx(this._logContext, message);
                this._sessionLog?.WarningCtx(this._logContext, message);
            }

            /// <summary>
            /// 
            /// </summary>
            /// <param name="commandId"></param>
            /// <param name="severity"></param>
            /// <param name="errorNumber"></param>
            /// <param name="data"></param>
            private void OnErrorReceived(uint commandId, Int32 severity, Int32 errorNumber, string data)
            {
                // Every error text is recorded before any filtering, even if the limits drop it,
                // so the catch blocks in Run do not log it a second time.
                this._errorMessages.Add(data);

                // Severities of 2 or less are logged as messages unless the op-specific text
                // checks below promote them; anything higher is logged as an error and so makes
                // the command fail.
                if (severity <= 2)
                {
                    // Editing a file that is not on the client is promoted to an error so Edit
                    // fails instead of passing quietly.
                    if (this._op == LORVIVIO.Interop.Perforce.P4CommandOp.Edit && data.Contains("not on client"))
                    {
                        this.LogError(data);
                        return;
                    }

                    if (this._op == LORVIVIO.Interop.Perforce.P4CommandOp.Sync)
                    {
                        // For sync, a path outside the client view is promoted to an error, while
                        // "no such file(s)" is only a warning, so syncing a path with no files
                        // does not fail.
                        if (data.Contains("file(s) not in client view"))
                        {
                            this.LogError(data);
                            return;
                        }

                        if (data.Contains("no such file(s)"))
                        {
                            this.LogWarning(data);
                            return;
                        }
                    }

                    this.LogMessage(data);
                }
                else
                {
                    this.LogError(data);
                }
            }

            private void OnInfoResultsReceived(uint commandId, Int32 messageId, Int32 level, string data)
            {
                // For edit and add, an exclusive-lock conflict becomes an error and fails the
                // command; "must sync/resolve", "can't change from" and "also opened by" lines
                // become warnings; other lines stay messages.
                if (this._op == LORVIVIO.Interop.Perforce.P4CommandOp.Edit || this._op == LORVIVIO.Interop.Perforce.P4CommandOp.Add)
                {
                    if (data.Contains("exclusive file already opened"))
                    {
                        this.LogError(data);
                    }
                    else if (data.Contains("must sync/resolve") || data.Contains("can't change from") || data.Contains("also opened by")
                    )
                    {
                        this.LogWarning(data);
                    }
                    else
                    {
                        this.LogMessage(data);
                    }
                }
                else
                {
                    this.LogMessage(data);
                }
            }

            /// <summary>
            /// 
            /// </summary>
            /// <param name="commandId"></param>
            /// <param name="objectId"></param>
            /// <param name="taggedObject"></param>
            private void OnTaggedOutputReceived(uint commandId, Int32 objectId, TaggedObject taggedObject)
            {
                // Each tagged record is logged as one summary line chosen by op; GetValueOrDefault
                // is used so a missing field prints as blank rather than throwing.
                switch (this._op)
                {
                    case LORVIVIO.Interop.Perforce.P4CommandOp.Info:
                    {
                        this.LogMessage("Server and client information received");
                        break;
                    }
                    case LORVIVIO.Interop.Perforce.P4CommandOp.Fstat:
                    {
                        String depotFile = taggedObject.GetValueOrDefault("depotFile");
                        this.LogMessage($"{depotFile} - detailed information recieved");
                        break;
                    }
                    case LORVIVIO.Interop.Perforce.P4CommandOp.Edit:
                    case LORVIVIO.Interop.Perforce.P4CommandOp.Merge:
                    case LORVIVIO.Interop.Perforce.P4CommandOp.Sync:
                    {
                        String action = taggedObject.GetValueOrDefault("action");
                        String depotFile = taggedObject.GetValueOrDefault("depotFile");
                        this.LogMessage($"{depotFile} - {action}");
                        break;
                    }
                    case LORVIVIO.Interop.Perforce.P4CommandOp.Copy:
                    case LORVIVIO.Interop.Perforce.P4CommandOp.Resolve:
                    {
                        String fromFile = taggedObject.GetValueOrDefault("fromFile");
                        String clientFile = taggedObject.GetValueOrDefault("clientFile");

                        String action = this._op == LORVIVIO.Interop.Perforce.P4CommandOp.Resolve ? "resolved" : "copied";

                        this.LogMessage($"{action} - {clientFile} - {fromFile}");
                        break;
                    }
                    case LORVIVIO.Interop.Perforce.P4CommandOp.Reopen:
                    {
                        String depotFile = taggedObject.GetValueOrDefault("depotFile");
                        String change = taggedObject.GetValueOrDefault("change");
                        String type = taggedObject.GetValueOrDefault("type");

                        if (depotFile == null)
                        {
                            depotFile = "";
                        }

                        // With depotFile "//depot/a.txt", change "12" and no type, the line is
                        // "//depot/a.txt - moved to 12"; with neither change nor type it is
                        // "//depot/a.txt - unchanged".
                        string message = depotFile;
                        if (change == null && type == null)
                        {
                            message += $" - unchanged";
                        }
                        else
                        {
                            message += " - ";
                            if (change != null)
                            {
                                message += $"moved to {change}";
                            }

                            if (type != null)
                            {
                                message += $"changed filetype to {type}";
                            }
                        }

                        this.LogMessage(message);
                        break;
                    }
                    case LORVIVIO.Interop.Perforce.P4CommandOp.Changelists:
                    {
                        String changelistNumber = taggedObject.GetValueOrDefault("change");
                        this.LogMessage($"{changelistNumber} - summary information received");
                        break;
                    }
                    case LORVIVIO.Interop.Perforce.P4CommandOp.Describe:
                    {
                        String changelistNumber = taggedObject.GetValueOrDefault("change");
                        this.LogMessage($"{changelistNumber} - detailed information received");
                        break;
                    }

                    // Any other op logs the whole record, formatted as key and value pairs.
                    default:
                        this.LogMessage($"{taggedObject.Format(" : ", 5, int.MaxValue)}");
                        break;
                }
            }
            #endregion // Member Function(s)
        }
        #endregion // Types

        #region Constants

        /// <summary>
        /// Regex used to determine if a fatal error is occurring with the Perforce server.
        /// </summary>
        private static Regex ConnectionAuthenticationServerMessageRegex { get; } =
            new Regex(
                String.Join("|", new[]
                                 {
                                     "TCP",
                                     "SSL",
                                     "server",
                                     "authentication",
                                     "password",
                                     "socket",
                                     "proxy",
                                     "port",
                                     "command time out",
                                     "connect",
                                     "connection",
                                     "connecting",
                                     "maxlocktime",
                                     "partner exited",
                                 }.Select(term => $"(^|\\.|\\s){term}(\\.|\\s|$)")
                                  .ToArray()),
                RegexOptions.IgnoreCase);
        #endregion // Constants

        #region Static Fields

        /// <summary>
        /// 
        /// </summary>
        private static Dictionary<LORVIVIO.Interop.Perforce.P4, String> P4ClientName { get; } =
            new Dictionary<LORVIVIO.Interop.Perforce.P4, String>();

        /// <summary>
        /// 
        /// </summary>
        private static Dictionary<LORVIVIO.Interop.Perforce.P4, String> P4ClientRoot { get; } =
            new Dictionary<LORVIVIO.Interop.Perforce.P4, String>();

        /// <summary>
        /// Regex used to convert/filter depot path file specs.
        /// </summary>
        private static Dictionary<LORVIVIO.Interop.Perforce.P4, Regex> P4DepotPathRegex { get; } =
            new Dictionary<LORVIVIO.Interop.Perforce.P4, Regex>();

        /// <summary>
        /// Automatic disconnection task triggered after a period of time with no active connection.
        /// </summary>
        private static Dictionary<LORVIVIO.Interop.Perforce.P4, Task> P4IdleDisconnectTask { get; } =
            new Dictionary<LORVIVIO.Interop.Perforce.P4, Task>();

        /// <summary>
        /// Cancellation class for the idle disconnect task.
        /// </summary>
        private static Dictionary<LORVIVIO.Interop.Perforce.P4, CancellationTokenSource> P4IdleDisconnectTaskCancellation { get; } =
            new Dictionary<LORVIVIO.Interop.Perforce.P4, CancellationTokenSource>();

        /// <summary>
        /// Collection of perforce connections that have been initialized.
        /// </summary>
        private static HashSet<LORVIVIO.Interop.Perforce.P4> P4Initialized { get; } = new HashSet<LORVIVIO.Interop.Perforce.P4>();

        /// <summary>
        /// Regex used to convert/filter local path file specs.
        /// </summary>
        private static Dictionary<LORVIVIO.Interop.Perforce.P4, Regex> P4LocalPathRegex { get; } =
            new Dictionary<LORVIVIO.Interop.Perforce.P4, Regex>();

        /// <summary>
        /// 
        /// </summary>
        private static Dictionary<LORVIVIO.Interop.Perforce.P4, TimeZoneInfo> P4ServerTimeZoneInfo { get; } =
            new Dictionary<LORVIVIO.Interop.Perforce.P4, TimeZoneInfo>();
        #endregion // Static Fields

        #region Properties

        /// <summary>
        ///
        /// </summary>
        public string ApplicationName { get; }

        /// <summary>
        ///
        /// </summary>
        public string ClientName
        {
            // Read live on each call, whereas ToFileSpec uses the client name cached by
            // Initialize.
            get { return this.P4.ClientName; }
        }

        /// <summary>
        /// Maximum number of retries for a command before giving up.
        ///
        /// If this value is null then the command will retry infinitely.
        ///
        /// Default value is null.
        /// </summary>
        public uint? CommandMaximumNumberOfAttempts { get; set; }

        /// <summary>
        /// Maximum number of error messages before ignoring additional errors.
        ///
        /// If this value is null then the number of errors logged are unrestricted.
        /// </summary>
        public uint? CommandMaximumNumberOfErrors { get; set; }

        /// <summary>
        /// Maximum number of messages before ignoring additional messages.
        ///
        /// If this value is null then the number of messages logged are unrestricted.
        /// </summary>
        public uint? CommandMaximumNumberOfMessages { get; set; }

        /// <summary>
        /// Maximum number of warning messages before ignoring additional warnings.
        ///
        /// If this value is null then the number of warnings logged are unrestricted.
        /// </summary>
        public uint? CommandMaximumNumberOfWarnings { get; set; }

        /// <summary>
        /// Amount of time between command retries.
        /// </summary>
        public TimeSpan CommandTimeBetweenAttempts { get; set; }

        /// <summary>
        /// Timeout setting for executing perforce commands. This timeout value can be overwritten
        /// when calling the individual command.
        /// </summary>
        public TimeSpan CommandTimeout { get; set; }

        /// <summary>
        /// Controls when to perform the automatic disconnection of the connection after having not made a request to the server.
        /// </summary>
        public TimeSpan IdleDisconnectTimeout { get; set; }

        /// <summary>
        /// Reference to the log.
        /// </summary>
        public ILog Log { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public string LogContext { get; set; }

        /// <summary>
        /// 
        /// </summary>
        protected LORVIVIO.Interop.Perforce.P4 P4 { get; }
        #endregion // Properties

        #region Constructor(s)

        /// <summary>
        /// Initialise a new instance of the session.
        /// </summary>
        internal PerforceSession(LORVIVIO.Interop.Perforce.P4 p4, ILog log, string applicationName)
        {
            // Nothing is sent to the server here; Initialize runs lazily on the first file spec
            // conversion or version range request.
            this.ApplicationName = applicationName;
            this.Log = log;
            this.P4 = p4;
        }

        /// <summary>
        /// Initialise a new instance of the session.
        /// </summary>
        internal PerforceSession(PerforceSession perforceSession)
        {
            // The copy shares the P4 object, and with it the command lock, the cached path data
            // and the idle disconnect task. Only ApplicationName, Log and P4 are copied, so
            // limits, attempts, timeouts and LogContext start at their defaults, and a zero
            // IdleDisconnectTimeout means a disconnect after each command.
            this.ApplicationName = perforceSession.ApplicationName;
            this.Log = perforceSession.Log;
            this.P4 = perforceSession.P4;
        }
        #endregion // Constructor(s)

        #region Controller Method(s)

        /// <summary>
        /// Adds the specified files to perforce.
        /// </summary>
        /// <param name="fileSpecArgs">the files to add to perforce.</param>
        /// <param name="pendingChangelistNumber">changelist to add the files to if specified, pass null for default changelist.</param>
        /// <param name="reopen">pass true to reopen files after the add.</param>
        /// <param name="fileType">specify the filetype that the files should be opened for add as. This only applies if the reopen flag is set.</param>
        /// <param name="cancellationToken">command cancellation token.</param>
        public void Add(FileSpecArgs fileSpecArgs, int? pendingChangelistNumber = null, bool reopen = false, FileType fileType = null,
            CancellationToken cancellationToken = new CancellationToken())
        {
            // Flags are added before the specs only for readability, since Process puts flags
            // first anyway; the file type is passed both as "-t" on the add and again to Reopen.
            CommandArgs commandArgs = this.CreateCommandArgs();
            if (pendingChangelistNumber != null)
            {
                commandArgs.Add("-c", $"{pendingChangelistNumber}");
            }

            if (fileType != null)
            {
                commandArgs.Add("-t", $"{fileType}");
            }

            commandArgs.AddFileSpecs(fileSpecArgs);

            // One add command covers all the specs, with their versions kept.
            this.ProcessCommand(LORVIVIO.Interop.Perforce.P4CommandOp.Add, commandArgs, cancellationToken);

            if (reopen)
            {
                // Reopen throws InvalidOperationException when both the changelist number and the
                // file type are null, and by then the add has already run.
                this.Reopen(fileSpecArgs, pendingChangelistNumber, fileType, cancellationToken);
            }
        }

        /// <summary>
        /// Converts the specified file spec arg to the native FileSpec format.
        /// </summary>
        /// <param name="fileSpecArg"></param>
        /// <returns></returns>
        public FileSpec ConvertToFileSpec(FileSpecArg fileSpecArg)
        {
            // Initialize must run before ToFileSpec, which reads the cached client root, client
            // name and regexes for this P4.
            this.Initialize();
            return fileSpecArg.ToFileSpec(this.P4);
        }

        /// <summary>
        /// Converts the specified file spec args to the native FileSpec format.
        /// </summary>
        /// <param name="fileSpecArgs"></param>
        /// <returns></returns>
        public FileSpec[] ConvertToFileSpecs(FileSpecArgs fileSpecArgs)
        {
            this.Initialize();
            return fileSpecArgs.ToFileSpecs(this.P4);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="fileTypeSpec"></param>
        /// <returns></returns>
        public FileType ConvertToFileType(String fileTypeSpec)
        {
            // Null or empty input returns null, and an invalid spec logs a warning and returns
            // null instead of throwing, so callers then pass no "-t".
            if (String.IsNullOrEmpty(fileTypeSpec))
            {
                return null;
            }

            try
            {
                return new FileType(fileTypeSpec);
            }
            catch
            {
                this.Log.Warning($"Failed to parse [{fileTypeSpec}] as a file type.");
                return null;
            }
        }
        /// <summary>
        /// Copies a single file specified as a pair of args.
        /// </summary>
        /// <param name="sourceFileSpecArg"></param>
        /// <param name="targetFileSpecArg"></param>
        /// <param name="pendingChangelistNumber"></param>
        /// <param name="cancellationToken"></param>
        public void Copy(FileSpecArg sourceFileSpecArg, FileSpecArg targetFileSpecArg, int? pendingChangelistNumber = null,
                       CancellationToken cancellationToken = new CancellationToken())
        {
            // The source keeps its version and the target is stripped, so
            // "//depot/a.txt@changelist(100)" to "//depot/b.txt" copies from that change onto the
            // target file.
            CommandArgs commandArgs = this.CreateCommandArgs();
            if (pendingChangelistNumber != null)
            {
                commandArgs.Add("-c", $"{pendingChangelistNumber}");
            }

            commandArgs.AddFileSpec(sourceFileSpecArg);
            commandArgs.AddFileSpecVersionStripped(targetFileSpecArg);

            this.ProcessCommand(LORVIVIO.Interop.Perforce.P4CommandOp.Copy, commandArgs, cancellationToken);
        }

        /// <summary>
        /// Submits specified changes to source control with the specified description.
        /// </summary>
        /// <param name="description"></param>
        /// <param name="cancellationToken"></param>
        public int CreateOrGetPendingChangelist(String description, CancellationToken cancellationToken = new CancellationToken())
        {
            // Lists the pending changelists of this workspace client, fetching each with describe,
            // and returns the first whose description equals the text exactly, case included; if
            // none matches, a new changelist is created.
            IReadOnlyCollection<Changelist> changelists = this.GetChangelists(null, this.ClientName, null, null, ChangeListStatus.Pending, cancellationToken);

            int? changelistNumber = changelists.FirstOrDefault(cl => cl.Description == description)?.Id;
            if (changelistNumber != null)
            {
                return changelistNumber.Value;
            }

            return this.CreatePendingChangelist(description, cancellationToken);
        }

        /// <summary>
        /// Submits specified changes to source control with the specified description.
        /// </summary>
        /// <param name="description"></param>
        /// <param name="cancellationToken"></param>
        public int CreatePendingChangelist(String description, CancellationToken cancellationToken = new CancellationToken())
        {
            // The changelist's ToString text is fed as input to "change -i", and the first info
            // line is read with the mask "Change $(changelist_number) created.", so "Change 4567
            // created." returns 4567.
            Changelist changelist = new Changelist { Description = description };

            P4ClientInfoMessage infoOutput =
                this.ProcessCommand(LORVIVIO.Interop.Perforce.P4CommandOp.Change, this.CreateCommandArgs("-i"), cancellationToken, changelist.ToString()).InfoOutput.First();

            String message = infoOutput.Message;
            var tokens = TokenUtilities.ExtractTokens(message, "Change $(changelist_number) created.");

            return Int32.Parse(tokens["changelist_number"]);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="fileSpecArgs"></param>
        /// <param name="description"></param>
        /// <param name="submitBehaviour"></param>
        /// <param name="fileType"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public int CreatePendingChangelistReopenAndSubmit(FileSpecArgs fileSpecArgs, String description, SubmitBehaviour? submitBehaviour = null,
            FileType fileType = null, CancellationToken cancellationToken = new CancellationToken())
        {
            // Creates the changelist, moves the given opened files into it through Reopen, then
            // submits it, returning the number reported by SubmitInternal.
            int pendingChangelistNumber = this.CreatePendingChangelist(description);
            this.Reopen(fileSpecArgs, pendingChangelistNumber, fileType, cancellationToken);

            return this.SubmitPendingChangelist(pendingChangelistNumber, submitBehaviour, cancellationToken);
        }

        /// <summary>Creates a version object that can be used to retrieve assets by time from the server.</summary>
        /// <param name="timeRange"></param>
        /// <param name="cancellationToken"></param>
        public VersionRange CreateVersionRange(TimeRange timeRange, CancellationToken cancellationToken = new CancellationToken())
        {
            // Initialize fills in the server time zone; both UTC bounds are moved into it, so with
            // a server offset of -8 hours, 20:00 UTC becomes 12:00.
            this.Initialize();

            DateTimeVersion lowerVersion =
                new DateTimeVersion(TimeZoneInfo.ConvertTimeFromUtc(timeRange.Lower, P4ServerTimeZoneInfo[this.P4]));
            DateTimeVersion upperVersion =
                new DateTimeVersion(TimeZoneInfo.ConvertTimeFromUtc(timeRange.Upper, P4ServerTimeZoneInfo[this.P4]));

            return new VersionRange(lowerVersion, upperVersion);
        }

        /// <summary>Delete an existing file in source control.</summary>
        /// <param name="fileSpecArgs">Specification of where to find the files to delete.</param>
        /// <param name="pendingChangelistNumber">changelist to delete the files from if specified, pass null for default changelist.</param>
        /// <param name="cancellationToken">command cancellation token.</param>
        public void Delete(FileSpecArgs fileSpecArgs, int? pendingChangelistNumber = null,
                         CancellationToken cancellationToken = new CancellationToken())
        {
            // The specs are converted to native specs and then back to FileSpecArg by the implicit
            // conversions, so the rebuilt args use the depot path first; versions are stripped
            // before the delete.
            CommandArgs commandArgs = new CommandArgs(this);
            if (pendingChangelistNumber != null)
            {
                commandArgs.Add("-c", $"{pendingChangelistNumber}");
            }

            commandArgs.AddFileSpecsVersionStripped(this.ConvertToFileSpecs(fileSpecArgs));

            this.ProcessCommand(LORVIVIO.Interop.Perforce.P4CommandOp.Delete, commandArgs, cancellationToken);
        }

        /// <summary>Deletes an existing pending changelist from perforce.</summary>
        /// <param name="pendingChangelistNumber">The pending changelist id to delete.</param>
        /// <param name="cancellationToken">command cancellation token.</param>
        public void DeletePendingChangelist(int pendingChangelistNumber, CancellationToken cancellationToken = new CancellationToken())
        {
            // Sends "change -d" with the number to delete the pending changelist.
            CommandArgs commandArgs = this.CreateCommandArgs("-d", $"{pendingChangelistNumber}");
            this.ProcessCommand(LORVIVIO.Interop.Perforce.P4CommandOp.Change, commandArgs, cancellationToken);
        }

        /// <summary>Edit an existing file in source control.</summary>
        /// <param name="fileSpecArgs">Specification of where to find the files to edit.</param>
        /// <param name="pendingChangelistNumber">Pending changelist to edit the files in if specified, pass null for default changelist.</param>
        /// <param name="reopen">pass true to reopen files after the edit.</param>
        /// <param name="fileType">specify the filetype that the files should be opened for edit as. This only applies if the reopen flag is set.</param>
        /// <param name="obtainLock">Whether lock should be acquired on file for exclusive checkout.</param>
        /// <param name="cancellationToken">command cancellation token.</param>
        public void Edit(FileSpecArgs fileSpecArgs, int? pendingChangelistNumber = null, bool reopen = false, FileType fileType = null, bool obtainLock = false,
                       CancellationToken cancellationToken = new CancellationToken())
        {
            // Runs edit, then lock with the same arguments object, so the lock uses the same "-c"
            // and files, then reopen; each step is a separate command and a failure stops the
            // later ones.
            CommandArgs commandArgs = this.CreateCommandArgs();

            if (pendingChangelistNumber != null)
            {
                commandArgs.Add("-c", $"{pendingChangelistNumber}");
            }

            commandArgs.AddFileSpecsVersionStripped(fileSpecArgs);

            this.ProcessCommand(LORVIVIO.Interop.Perforce.P4CommandOp.Edit, commandArgs, cancellationToken);

            if (obtainLock)
            {
                this.ProcessCommand(LORVIVIO.Interop.Perforce.P4CommandOp.Lock, commandArgs, cancellationToken);
            }

            if (reopen)
            {
                this.Reopen(fileSpecArgs, pendingChangelistNumber, fileType, cancellationToken);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="fileSpecArgs"></param>
        /// <param name="cancellationToken"></param>
        public bool Exists(FileSpecArgs fileSpecArgs, CancellationToken cancellationToken = new CancellationToken())
        {
            // Wildcards are rejected because the answer is decided from the returned records, one
            // per file.
            if (fileSpecArgs.Any(fileSpecArg => fileSpecArg.IsWildCarded))
            {
                throw new NotSupportedException("Exists doesn't support wild card file specs.");
            }

            P4CommandResult p4CommandResult =
                this.ProcessCommand(LORVIVIO.Interop.Perforce.P4CommandOp.Fstat, this.CreateCommandArgsFromFileSpecsVersionStripped(fileSpecArgs),
                    cancellationToken);
            // A null TaggedOutput returns false; otherwise the result is true only when every
            // record has a headAction other than exactly "delete", so a non-null list with no
            // records gives true.
            if (p4CommandResult.TaggedOutput == null)
            {
                return false;
            }

            return p4CommandResult.TaggedOutput.All(taggedObject => taggedObject.ContainsKey("headAction") && taggedObject["headAction"] != "delete");
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="directoryPaths"></param>
        /// <param name="cancellationToken"></param>
        public List<bool> DirectoriesExist(List<String> directoryPaths, CancellationToken cancellationToken = new CancellationToken())
        {
            List<String> fileSpecArgsList = new List<String>();
            List<String> directoryList = new List<String>();
            foreach (String directoryPath in directoryPaths)
            {
                String normalisedPath = directoryPath.Replace("\\", "/");
                if (normalisedPath.EndsWith("/"))
                {
                    normalisedPath = normalisedPath.TrimEnd('/');
                }
                directoryList.Add(normalisedPath);
                Int32 lastSlashIndex = normalisedPath.LastIndexOf('/');
                String parentPath = normalisedPath.Substring(0, lastSlashIndex);
                fileSpecArgsList.Add(parentPath + "/*");
                
            }
            // The trimmed directory strings are converted to native specs for the comparison,
            // while the parent wildcards are sent to a single dirs command.
            FileSpec[] fileSpecs = this.ConvertToFileSpecs(directoryList);
            List<bool> resultList = new List<bool>();
            List<FileSpec> foundFileSpecs = new List<FileSpec>();
            CommandArgs commandArgs = this.CreateCommandArgsFromFileSpecsVersionStripped(fileSpecArgsList);
            P4CommandResult p4CommandResult = this.ProcessCommand(LORVIVIO.Interop.Perforce.P4CommandOp.Dirs, commandArgs, cancellationToken);
            foreach (FileSpec fileSpec in fileSpecs)
            {
                Boolean isFound = false;
                if (p4CommandResult.TaggedOutput != null)
                {
                    foreach (TaggedObject taggedObject in p4CommandResult.TaggedOutput)
                    {
                        foreach(KeyValuePair<String, String> taggedField in taggedObject)
                        {
                            if(taggedField.Key == "dir")
                            {
                                // A directory counts as found when a returned "dir" value equals
                                // its local or depot path text, lower-cased and with trailing "*"
                                // removed; the first match ends the search for that directory.
                                if(taggedField.Value.ToLower() == fileSpec.LocalPath.ToString().ToLower().TrimEnd('*') || taggedField.Value.ToLower() == fileSpec.DepotPath.ToString().ToLower().TrimEnd('*'))
                                {
                                    foundFileSpecs.Add(fileSpec);
                                    isFound = true;
                                    break;
                                }
                            }
                        }
                        if (isFound) { break; }
                    }
                }
                // One bool is added per converted spec, in the enumeration order of the converted
                // set.
                resultList.Add(isFound);
            }
            return resultList;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="filePaths"></param>
        public String GetFirstAvailableValidFile(List<String> filePaths)
        {
            // The local disk is checked before the server, so the server is queried only for paths
            // not found on disk; a wildcard path not on disk makes Exists throw
            // NotSupportedException.
            foreach(String filePath in filePaths)
            {
                if (File.Exists(filePath) || this.Exists(filePath))
                { return filePath; }
            }
            return null;
        }

        /// <summary>
        /// Gets the specified changelist from perforce.
        /// </summary>
        /// <param name="changelistNumber"></param>
        /// <param name="cancellationToken"></param>
        public Changelist GetChangelist(int changelistNumber, CancellationToken cancellationToken = new CancellationToken())
        {
            // Runs "describe -s" for the number and fills a Changelist from the first tagged
            // record using the server time info; a null TaggedOutput returns null.
            this.Initialize();
            CommandArgs commandArgs = this.CreateCommandArgs();
            commandArgs.Add("-s");
            commandArgs.Add($"{changelistNumber}");

            P4CommandResult result = this.ProcessCommand(LORVIVIO.Interop.Perforce.P4CommandOp.Describe, commandArgs, cancellationToken);
            if (result.TaggedOutput == null)
            {
                return null;
            }

            Changelist changelist = new Changelist();
            changelist.FromChangeCmdTaggedOutput(result.TaggedOutput.First(), this.P4.Connection.Server.Metadata.ServerTimeInfo);
            return changelist;
        }

        /// <summary>Gets changelist Ids based on input file specs</summary>
        /// <param name="fileSpecArgs">Specification of where to find the files to make changelist<c>s</c> for.</param>
        /// <param name="clientName">client Name</param>
        /// <param name="userName">user Name</param>
        /// <param name="maxItems">Max items to be reported in the results. Pass null if no limit needs to be applied</param>
        /// <param name="changeListStatus">status of the change list</param>
        /// <param name="cancellationToken">command cancellation token.</param>
        public IReadOnlyCollection<int> GetChangelistNumbers(FileSpecArgs fileSpecArgs = null, string clientName = null, string userName = null, int? maxItems = null,
            ChangeListStatus changeListStatus = ChangeListStatus.None, CancellationToken cancellationToken = new CancellationToken())
        {
            // Each filter is added only when set, so calling with all defaults lists changelists
            // without any filter.
            CommandArgs commandArgs = this.CreateCommandArgs();

            if (!String.IsNullOrEmpty(userName))
            {
                commandArgs.Add("-u", userName);
            }

            if (!String.IsNullOrEmpty(clientName))
            {
                commandArgs.Add("-c", clientName);
            }

            if (maxItems != null)
            {
                commandArgs.Add("-m", $"{maxItems.Value}");
            }

            if (changeListStatus != ChangeListStatus.None)
            {
                commandArgs.Add("-s", $"{changeListStatus.ToLowerString()}");
            }

            if (fileSpecArgs != null)
            {
                commandArgs.AddFileSpecs(fileSpecArgs);
            }

            P4CommandResult result = this.ProcessCommand(LORVIVIO.Interop.Perforce.P4CommandOp.Changelists, commandArgs, cancellationToken);
            if (result.TaggedOutput == null)
            {
                return new List<int>();
            }

            List<int> changeList = new List<int>();
            // Records whose "change" value does not parse as an integer are skipped.
            foreach (TaggedObject taggedObject in result.TaggedOutput)
            {
                if (Int32.TryParse(taggedObject["change"], out int changelistNumber))
                {
                    changeList.Add(changelistNumber);
                }
            }

            return changeList;
        }

        /// <summary>Gets changelist based on input file specs</summary>
        /// <param name="fileSpecArgs">Specification of where to find the files to make changelist<c>s</c> for.</param>
        /// <param name="clientName">client Name</param>
        /// <param name="userName">user Name</param>
        /// <param name="maxItems">Max items to be reported in the results. Pass null if no limit needs to be applied</param>
        /// <param name="changeListStatus">status of the change list</param>
        /// <param name="cancellationToken">command cancellation token.</param>
        public IReadOnlyCollection<Changelist> GetChangelists(FileSpecArgs fileSpecArgs = null, string clientName = null, string userName = null,
            int? maxItems = null, ChangeListStatus changeListStatus = ChangeListStatus.None, CancellationToken cancellationToken = new CancellationToken())
        {
            // Two stages: the numbers come from one changes command and each changelist from its
            // own describe, so N changelists cost N + 1 commands.
            IReadOnlyCollection<int> changelistNumbers = this.GetChangelistNumbers(fileSpecArgs, clientName, userName, maxItems, changeListStatus, cancellationToken);
            return this.GetChangelists(changelistNumbers);
        }

        /// <summary>Gets changelist based on input file specs</summary>
        /// <param name="changelistNumbers">The changelist ids that should be retrieved.</param>
        /// <param name="cancellationToken">command cancellation token.</param>
        public IReadOnlyCollection<Changelist> GetChangelists(IReadOnlyCollection<Int32> changelistNumbers,
                                                              CancellationToken cancellationToken = new CancellationToken())
        {
            this.Initialize();

            List<Changelist> changeLists = new List<Changelist>();
            foreach (int changelistNumber in changelistNumbers)
            {
                changeLists.Add(this.GetChangelist(changelistNumber, cancellationToken));
            }

            // Nulls from GetChangelist are dropped and the rest keep the order of the numbers.
            return changeLists.Where(changelist => changelist != null).ToArray();
        }

        /// <summary>
        /// Gets metadata for the specified file specs from perforce.
        /// </summary>
        /// <param name="fileSpecArgs"></param>
        /// <param name="filterFieldNames"></param>
        /// <param name="cancellationToken"></param>
        public IReadOnlyCollection<FileMetaData> GetFileMetaData(FileSpecArgs fileSpecArgs, String[] filterFieldNames = null,
                                                                 CancellationToken cancellationToken = new CancellationToken())
        {
            // Versions are stripped so fstat reports the current state of each file rather than a
            // past revision.
            CommandArgs args = this.CreateCommandArgsFromFileSpecsVersionStripped(fileSpecArgs);

            if ((filterFieldNames != null) && filterFieldNames.Any())
            {
                // fstat includes digest and fileSize only with "-Ol", so it is added when either
                // field is requested.
                if ((filterFieldNames.Contains("digest")) || (filterFieldNames.Contains("fileSize")))
                {
                    args.Add("-Ol");
                }

                args.Add("-T");

                // Both branches give the same argument for one name; ["depotFile", "headRev"]
                // becomes "depotFile,headRev".
                if (filterFieldNames.Length > 1)
                {
                    args.Add(String.Join(",", filterFieldNames));
                }
                else
                {
                    args.Add(filterFieldNames.Single());
                }
            }

            P4CommandResult result = this.ProcessCommand(LORVIVIO.Interop.Perforce.P4CommandOp.Fstat, args, cancellationToken);
            // A null TaggedOutput gives an empty array.
            return this.TaggedOutputToFileMetaData(result.TaggedOutput);
        }

        /// <summary>Gets the revision when at head in source control</summary>
        /// <param name="cancellationToken">command cancellation token.</param>
        public int GetHeadRevisionNumber(CancellationToken cancellationToken = new CancellationToken())
        {
            CommandArgs commandArgs = this.CreateCommandArgs();
            // Asks for the newest submitted change and returns its number, throwing when no record
            // comes back or its "change" value does not parse.
            commandArgs.Add("-s", ChangeListStatus.Submitted.ToLowerString(), "-m 1");

            P4CommandResult result = this.ProcessCommand(LORVIVIO.Interop.Perforce.P4CommandOp.Changelists, commandArgs, cancellationToken);
            if (result?.TaggedOutput == null || result.TaggedOutput.None())
            {
                throw new P4Exception(global::Perforce.P4.ErrorSeverity.E_FATAL,
                    "No Head revision changelist was returned by Perforce.");
            }

            if (!Int32.TryParse(result.TaggedOutput.First()["change"], out Int32 changeList))
            {
                throw new P4Exception(global::Perforce.P4.ErrorSeverity.E_FATAL,
                    "Failed to get changelist number of Head revision.");
            }

            return changeList;
        }

        /// <summary>
        /// Gets latest head revision time from perforce metadata.
        /// </summary>
        /// <param name="fileSpecArgs"></param>
        /// <param name="cancellationToken"></param>
        public DateTime GetLatestHeadRevisionTime(FileSpecArgs fileSpecArgs, CancellationToken cancellationToken = new CancellationToken())
        {
            IReadOnlyCollection<FileMetaData> fileMetaDatas =
                this.GetFileMetaData(fileSpecArgs, null, cancellationToken);

            if ((fileMetaDatas == null) || fileMetaDatas.None())
            {
                throw new P4Exception(global::Perforce.P4.ErrorSeverity.E_FATAL,
                    "No files to compare head revision times on. Bad file specs or no such files on Peforce.");
            }

            // Starts from DateTime.MinValue and keeps the largest HeadTime; an empty result throws
            // before the loop.
            DateTime latestHeadRevisionTime = DateTime.MinValue;

            foreach (FileMetaData fileMetaData in fileMetaDatas)
            {
                if (fileMetaData.HeadTime > latestHeadRevisionTime)
                {
                    latestHeadRevisionTime = fileMetaData.HeadTime;
                }
            }

            return latestHeadRevisionTime;
        }

        /// <summary>
        /// Merges a source file to a target file specified as a pair of args.
        /// </summary>
        /// <param name="sourceFileSpecArg"></param>
        /// <param name="targetFileSpecArg"></param>
        /// <param name="pendingChangelistNumber"></param>
        /// <param name="cancellationToken"></param>
        public global::Perforce.P4.FileSpec[] Merge(FileSpecArg sourceFileSpecArg, FileSpecArg targetFileSpecArg, int? pendingChangelistNumber = null,
                                            CancellationToken cancellationToken = new CancellationToken())
        {
            CommandArgs commandArgs = this.CreateCommandArgs();
            if (pendingChangelistNumber != null)
            {
                commandArgs.Add("-c", $"{pendingChangelistNumber}");
            }

            // Same pattern as Copy; the returned specs come from the merge's tagged records
            // through their path, depotFile or clientFile fields.
            commandArgs.AddFileSpec(sourceFileSpecArg);
            commandArgs.AddFileSpecVersionStripped(targetFileSpecArg);

            P4CommandResult p4CommandResult = this.ProcessCommand(LORVIVIO.Interop.Perforce.P4CommandOp.Merge, commandArgs, cancellationToken);
            return this.TaggedOutputToFileSpecs(p4CommandResult.TaggedOutput);
        }

        /// <summary>Checks to see if the specified file specs are at the head revision in source control</summary>
        /// <param name="fileSpecArgs">Specification of where to find the files to check.</param>
        /// <param name="cancellationToken">command cancellation token.</param>
        public bool OnLatest(FileSpecArgs fileSpecArgs, CancellationToken cancellationToken = new CancellationToken())
        {
            // Versions are kept here, so the check is against the revisions given; per-file
            // messages are capped at 50.
            P4CommandResult result = this.ProcessCommand(LORVIVIO.Interop.Perforce.P4CommandOp.Fstat,
                this.CreateCommandArgsFromFileSpecs(fileSpecArgs), cancellationToken, commandMaximumNumberOfMessages: 50);
            if ((result.TaggedOutput == null) || result.TaggedOutput.None())
            {
                this.LogMessage("No files to verify.");
                return true;
            }

            this.LogMessage($"[{result.TaggedOutput.Count}] file(s) to verify.");
            foreach (TaggedObject taggedObject in result.TaggedOutput)
            {
                // Files deleted or moved away at head that are not in the workspace are skipped,
                // as are files opened for add.
                if (taggedObject.ContainsKey("headAction") && !taggedObject.ContainsKey("haveRev") &&
                    ((taggedObject["headAction"] == "delete") || (taggedObject["headAction"] == "move/delete")))
                {
                    continue;
                }

                if (taggedObject.ContainsKey("action") && (taggedObject["action"] == "add"))
                {
                    continue;
                }

                // Revisions are compared as strings; a missing headRev or haveRev, or headRev "5"
                // against haveRev "4", returns false at once.
                if (!taggedObject.ContainsKey("headRev") || !taggedObject.ContainsKey("haveRev") ||
                    (taggedObject["headRev"] != taggedObject["haveRev"]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="fileSpecArgs"></param>
        /// <param name="cancellationToken"></param>
        public bool OpenedForEdit(FileSpecArgs fileSpecArgs, CancellationToken cancellationToken = new CancellationToken())
        {
            // "files -e" counts the matching files and opened counts the open ones; only the two
            // counts are compared, so 3 files with 2 opened returns false.
            var args = this.CreateCommandArgs("-e");
            args.AddFileSpecsVersionStripped(fileSpecArgs);
            var filesResult = this.ProcessCommand(LORVIVIO.Interop.Perforce.P4CommandOp.Files, args, cancellationToken);

            var commandArgs = this.CreateCommandArgs();
            commandArgs.AddFileSpecsVersionStripped(fileSpecArgs);
            P4CommandResult openedResult = this.ProcessCommand(LORVIVIO.Interop.Perforce.P4CommandOp.Opened, commandArgs, cancellationToken);
            if ((filesResult.TaggedOutput?.Count ?? 0) > (openedResult.TaggedOutput?.Count ?? 0))
            {
                return false;
            }

            return true;

        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="fileSpecArgs"></param>
        /// <param name="cancellationToken"></param>
        public bool FilePathsOpened(FileSpecArgs fileSpecArgs, CancellationToken cancellationToken = new CancellationToken())
        {
            // Wildcards are rejected because the result compares record counts against the number
            // of args.
            if (fileSpecArgs.Any(fileSpecArg => fileSpecArg.IsWildCarded))
            {
                throw new NotSupportedException("Exists doesn't support wild card file specs.");
            }

            CommandArgs commandArgs = this.CreateCommandArgs();
            commandArgs.AddFileSpecsVersionStripped(fileSpecArgs);
            P4CommandResult result = this.ProcessCommand(LORVIVIO.Interop.Perforce.P4CommandOp.Opened, commandArgs, cancellationToken);
            // True only when the number of opened records equals the number of specs, so 3 specs
            // with 2 opened records returns false, as does a null output.
            if ((result.TaggedOutput?.Count != fileSpecArgs.Count) || (result.TaggedOutput == null))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="pendingChangelistNumber"></param>
        public bool PendingChangelistExists(int pendingChangelistNumber)
        {
            // Only failures whose every inner message contains "no such changelist" give false;
            // any other exception propagates, and a known but submitted changelist returns false
            // through Pending.
            Changelist changelist;
            try
            {
                changelist = this.GetChangelist(pendingChangelistNumber);
            }
            catch (AggregateException ex) when (ex.Flatten().InnerExceptions.All(error => error.Message.Contains("no such changelist")))
            {
                // The server answers a number it does not know with this error.
                return false;
            }
            return (changelist != null) && changelist.Pending;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="pendingChangelistNumber"></param>
        /// <param name="cancellationToken"></param>
        public Int32 PendingChangelistFileCount(int pendingChangelistNumber, CancellationToken cancellationToken = new CancellationToken())
        {
            // Counts the records returned by opened for that changelist; a null output gives 0.
            CommandArgs args = this.CreateCommandArgs("-c", $"{pendingChangelistNumber}");
            P4CommandResult p4CommandResult = this.ProcessCommand(LORVIVIO.Interop.Perforce.P4CommandOp.Opened, args, cancellationToken);

            if (p4CommandResult.TaggedOutput == null)
            {
                return 0;
            }

            return p4CommandResult.TaggedOutput.Count();
        }

        /// <summary>
        /// Reconciles offline changes with the Perforce server
        /// </summary>
        /// <param name="fileSpecArgs">The file specs that identify the files to reconcile with the content in Perforce</param>
        /// <param name="editFiles">Whether or not files are opened for edit if required</param>
        /// <param name="addFiles">Whether or not files are opened for add if required</param>
        /// <param name="deleteFiles">Whether or not files are opened for delete if required</param>
        /// <param name="pendingChangelistNumber">changelist to reconcile the files to if specified, pass null for default changelist.</param>
        /// <param name="reopen">Require CL to be passed in</param>
        /// <param name="cancellationToken">command cancellation token.</param>
        public void Reconcile(FileSpecArgs fileSpecArgs, bool editFiles = true, bool addFiles = true,
                            bool deleteFiles = true, int? pendingChangelistNumber = null, bool reopen = false,
                            CancellationToken cancellationToken = new CancellationToken())
        {
            // The flags are added after the specs, but Process still puts them first.
            CommandArgs commandArgs = this.CreateCommandArgsFromFileSpecsVersionStripped(fileSpecArgs);

            if (editFiles)
            {
                commandArgs.Add("-e");
            }

            if (addFiles)
            {
                commandArgs.Add("-a");
            }

            if (deleteFiles)
            {
                commandArgs.Add("-d");
            }

            if (pendingChangelistNumber != null)
            {
                commandArgs.Add("-c", $"{pendingChangelistNumber.Value}");
            }

            this.ProcessCommand(LORVIVIO.Interop.Perforce.P4CommandOp.Reconcile, commandArgs, cancellationToken);

            // Reopen runs only when a changelist number is given, so reopen without one is ignored
            // rather than throwing.
            if (reopen && pendingChangelistNumber != null)
            {
                this.Reopen(fileSpecArgs, pendingChangelistNumber, null, cancellationToken);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="fileSpecArgs"></param>
        /// <param name="cancellationToken"></param>
        public void Remove(FileSpecArgs fileSpecArgs, CancellationToken cancellationToken = new CancellationToken())
        {
            // fstat runs with the given versions, and the matching records are turned back into
            // native specs from their depot paths.
            P4CommandResult result = this.ProcessCommand(LORVIVIO.Interop.Perforce.P4CommandOp.Fstat,
                this.CreateCommandArgsFromFileSpecs(fileSpecArgs), cancellationToken);
            FileSpec[] fileSpecs = this.TaggedOutputToFileSpecs(result.TaggedOutput);
            foreach (FileSpec fileSpec in fileSpecs)
            {
                // The version is set to VersionSpec.None so the clobber sync below takes these
                // files out of the workspace.
                fileSpec.Version = VersionSpec.None;
            }

            // Returns before syncing because Sync throws on an empty set.
            if (fileSpecs.None())
            {
                return;
            }
            // Clobber first marks writable workspace copies read-only so the sync can remove them.
            this.Sync(fileSpecs, SyncBehaviour.Clobber, cancellationToken: cancellationToken);

            List<String> files = new List<string>();
            // A second fstat finds records with HaveRev of -1 whose client file still exists on
            // disk, and those files are deleted directly.
            foreach (FileMetaData fileMetaData in this.GetFileMetaData(fileSpecs))
            {
                if (fileMetaData.HaveRev == -1 && File.Exists(fileMetaData.ClientPath.Path))
                {
                    files.Add(fileMetaData.ClientPath.Path);
                }
            }

            if (files.Any())
            {
                this.Log.Message(
                    $"Some files are remaining on workspace even though they have been removed.");
                PathUtilities.DeleteFiles(files, true, true, this.Log);
            } 
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="fileSpecArgs"></param>
        /// <param name="pendingChangelistNumber"></param>
        /// <param name="fileType"></param>
        /// <param name="cancellationToken"></param>
        public void Reopen(FileSpecArgs fileSpecArgs, int? pendingChangelistNumber = null, FileType fileType = null,
                         CancellationToken cancellationToken = new CancellationToken())
        {
            // At least one of the changelist number and the file type is required; both null
            // throws before any command is sent.
            if (pendingChangelistNumber == null && fileType == null)
            {
                throw new InvalidOperationException(
                    "No changelist or filetype was passed into the reopen operation.");
            }

            CommandArgs commandArgs = this.CreateCommandArgs();

            if (pendingChangelistNumber != null)
            {
                commandArgs.Add("-c", $"{pendingChangelistNumber}");
            }

            if (fileType != null)
            {
                commandArgs.Add("-t", $"{fileType}");
            }

            commandArgs.AddFileSpecsVersionStripped(fileSpecArgs);

            this.ProcessCommand(LORVIVIO.Interop.Perforce.P4CommandOp.Reopen, commandArgs, cancellationToken);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="fileSpecArgs"></param>
        /// <param name="resolveBehaviour"></param>
        /// <param name="cancellationToken"></param>
        public void Resolve(FileSpecArgs fileSpecArgs, ResolveBehaviour resolveBehaviour = ResolveBehaviour.AcceptSource,
                          CancellationToken cancellationToken = new CancellationToken())
        {
            CommandArgs commandArgs = this.CreateCommandArgs();

            // Exactly one resolve flag is added, from the mapping on ResolveBehaviour.
            if (resolveBehaviour == ResolveBehaviour.AcceptSource)
            {
                commandArgs.Add("-at");
            }
            else if (resolveBehaviour == ResolveBehaviour.AcceptTarget)
            {
                commandArgs.Add("-ay");
            }
            else if (resolveBehaviour == ResolveBehaviour.Merge)
            {
                commandArgs.Add("-af");
            }
            else if (resolveBehaviour == ResolveBehaviour.Auto)
            {
                commandArgs.Add("-am");
            }

            commandArgs.AddFileSpecsVersionStripped(fileSpecArgs);

            this.ProcessCommand(LORVIVIO.Interop.Perforce.P4CommandOp.Resolve, commandArgs, cancellationToken);
        }

        /// <summary>Revert any changes associated with the specified file specs</summary>
        /// <param name="fileSpecArgs">Specification of where to find the files to revert.</param>
        /// <param name="pendingChangelistNumber">The pending changelist number</param>
        /// <param name="unchangedOnly">Whether or not to revert unchanged only</param>
        /// <param name="deleteMarkedForAdd">Whether or not to revert and delete standard file specs even if it was marked for add</param>
        /// <param name="cancellationToken">command cancellation token.</param>
        public void Revert(FileSpecArgs fileSpecArgs = null, int? pendingChangelistNumber = null, bool unchangedOnly = false,
                           bool deleteMarkedForAdd = false, CancellationToken cancellationToken = new CancellationToken())
        {
            // With no specs, "//..." is reverted, covering every file in the client view, limited
            // to the changelist when "-c" is given.
            CommandArgs commandArgs = this.CreateCommandArgs();

            if (unchangedOnly)
            {
                commandArgs.Add("-a");
            }

            if (deleteMarkedForAdd)
            {
                commandArgs.Add("-w");
            }

            if (pendingChangelistNumber != null)
            {
                commandArgs.Add("-c");
                commandArgs.Add(pendingChangelistNumber.Value.ToString());
            }

            if (fileSpecArgs != null)
            {
                commandArgs.AddFileSpecs(fileSpecArgs);
            }
            else
            {
                commandArgs.AddFileSpec("//...");
            }

            this.ProcessCommand(LORVIVIO.Interop.Perforce.P4CommandOp.Revert, commandArgs, cancellationToken);
        }

        /// <summary>
        /// Submits the default changelist to source control with the specified description.
        /// </summary>
        /// <param name="description"></param>
        /// <param name="submitBehaviour"></param>
        /// <param name="cancellationToken"></param>
        public Int32 SubmitDefaultChangelist(String description, SubmitBehaviour? submitBehaviour = null,
                                                 CancellationToken cancellationToken = new CancellationToken())
        {
            // The description is one argument, so spaces in it are kept.
            CommandArgs submitCommandArgs = this.CreateCommandArgs();
            submitCommandArgs.Add("-d");
            submitCommandArgs.Add(description);

            return this.SubmitInternal(submitCommandArgs, submitBehaviour, cancellationToken);
        }

        /// <summary>
        /// Submits specified changelist to source control with the specified description.
        /// </summary>
        /// <param name="pendingChangelistNumber"></param>
        /// <param name="submitBehaviour"></param>
        /// <param name="cancellationToken"></param>
        public Int32 SubmitPendingChangelist(int pendingChangelistNumber, SubmitBehaviour? submitBehaviour = null,
                                                 CancellationToken cancellationToken = new CancellationToken())
        {
            // The changelist number goes after "-c" as its own argument.
            CommandArgs submitCommandArgs = this.CreateCommandArgs();
            submitCommandArgs.Add("-c");
            submitCommandArgs.Add(pendingChangelistNumber.ToString());

            return this.SubmitInternal(submitCommandArgs, submitBehaviour, cancellationToken);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="fileSpecArgs"></param>
        /// <param name="syncBehaviour"></param>
        /// <param name="maxItems"></param>
        /// <param name="cancellationToken"></param>
        public virtual void Sync(FileSpecArgs fileSpecArgs, SyncBehaviour syncBehaviour = SyncBehaviour.Normal, int? maxItems = null,
                              CancellationToken cancellationToken = new CancellationToken())
        {
            // An empty set throws a P4Exception, which is why Remove returns early when it finds
            // no files.
            if (fileSpecArgs.None())
            {
                throw new P4Exception(global::Perforce.P4.ErrorSeverity.E_FATAL,
                    "No file specs to sync.");
            }

            if (syncBehaviour == SyncBehaviour.Clobber)
            {
                // Clobber only prepares the workspace here; the sync itself runs below with no
                // extra flag.
                this.LogMessage("Verifying file attributes to circumvent clobber issues.");
                ISet<String> filesToCheck = new HashSet<string>();

                FileSpecArgs headRevNegFileSpecArgs = new FileSpecArgs();
                FileSpecArgs headRevFileSpecArgs = new FileSpecArgs();
                foreach (FileSpecArg fileSpecArg in fileSpecArgs)
                {
                    // Specs asking for no revision, VersionSpec.None or revision 0, go to a have
                    // lookup, since those files would be removed; the rest go to a preview sync.
                    // The rebuilt FileSpecArg keeps only the path.
                    if ((fileSpecArg.VersionSpec != null) && ((fileSpecArg.VersionSpec.Equals(VersionSpec.None)) || (fileSpecArg.VersionSpec.Equals(new Revision(0)))))
                    {
                        headRevFileSpecArgs.Add(new FileSpecArg(fileSpecArg.Path));
                        continue;
                    }

                    headRevNegFileSpecArgs.Add(fileSpecArg);
                }

                if (headRevFileSpecArgs.Any())
                {
                    CommandArgs syncHaveCommandArgs = this.CreateCommandArgs();
                    syncHaveCommandArgs.AddFileSpecs(headRevFileSpecArgs);
                    // have returns the local "path" of each file in the workspace; per-file
                    // messages are silenced with a limit of 0.
                    P4CommandResult syncHaveCommandResult = this.ProcessCommand(LORVIVIO.Interop.Perforce.P4CommandOp.Have, syncHaveCommandArgs, cancellationToken,
                        commandMaximumNumberOfMessages: 0);
                    if (syncHaveCommandResult.TaggedOutput != null)
                    {
                        foreach (TaggedObject result in syncHaveCommandResult.TaggedOutput)
                        {
                            filesToCheck.Add(result["path"]);
                        }
                    }
                }

                if (headRevNegFileSpecArgs.Any())
                {
                    // "sync -n" lists the files a real sync would touch without changing them, and
                    // their local "clientFile" paths are collected.
                    CommandArgs syncPreviewCommandArgs = this.CreateCommandArgs("-n");
                    syncPreviewCommandArgs.AddFileSpecs(headRevNegFileSpecArgs);
                    P4CommandResult syncPreviewCommandResult =
                        this.ProcessCommand(LORVIVIO.Interop.Perforce.P4CommandOp.Sync, syncPreviewCommandArgs, cancellationToken,
                            commandMaximumNumberOfMessages: 0);
                    if (syncPreviewCommandResult.TaggedOutput != null)
                    {
                        foreach (TaggedObject result in syncPreviewCommandResult.TaggedOutput)
                        {
                            filesToCheck.Add(result["clientFile"]);
                        }
                    }
                }

                // Nothing to check means the workspace already matches, so the method returns
                // without running the sync.
                if (filesToCheck.None())
                {
                    this.LogMessage("No files to verify - workspace is upto date against file specs.");
                    return;
                }

                this.LogMessage($"[{filesToCheck.Count}] file(s) to verify.");
                foreach (String fileToCheck in filesToCheck)
                {
                    // Missing files and files already read-only are skipped; every other listed
                    // file is set read-only, since, as the warning text says, sync cannot clobber
                    // a writable file. File.SetAttributes replaces all attributes, so flags such
                    // as Hidden are cleared too.
                    if (!File.Exists(fileToCheck) || File.GetAttributes(fileToCheck).HasFlag(FileAttributes.ReadOnly))
                    {
                        continue;
                    }

                    try
                    {
                        File.SetAttributes(fileToCheck, FileAttributes.ReadOnly);
                        this.LogMessage($"Fixed file attributes on file [{fileToCheck}].");
                    }
                    catch
                    {
                        this.LogWarning($"Failed to push ReadOnly file attribute to file [{fileToCheck}]. Perforce will not be able to clobber file.");
                    }
                }
            }

            // The real sync; Force adds "-f" and the other behaviours add nothing.
            CommandArgs commandArgs = this.CreateCommandArgs();

            if (syncBehaviour == SyncBehaviour.Force)
            {
                commandArgs.Add("-f");
            }

            commandArgs.AddFileSpecs(fileSpecArgs);
            this.ProcessCommand(LORVIVIO.Interop.Perforce.P4CommandOp.Sync, commandArgs, cancellationToken);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="fileSpecArgs"></param>
        /// <param name="syncBehaviour"></param>
        /// <param name="pendingChangelistNumber"></param>
        /// <param name="reopen"></param>
        /// <param name="fileType"></param>
        /// <param name="cancellationToken"></param>
        public void SyncAndEdit(FileSpecArgs fileSpecArgs, SyncBehaviour syncBehaviour = SyncBehaviour.Normal, int? pendingChangelistNumber = null, bool reopen = false, FileType fileType = null, bool obtainLock = false,
            CancellationToken cancellationToken = new CancellationToken())
        {
            // Sync runs before edit with the same specs, so the files are opened at the revision
            // just synced; the sync throws on an empty set.
            this.Sync(fileSpecArgs, syncBehaviour, cancellationToken: cancellationToken);
            this.Edit(fileSpecArgs, pendingChangelistNumber, reopen, fileType, obtainLock, cancellationToken);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="fileSpecArgs"></param>
        /// <param name="syncBehaviour"></param>
        /// <param name="pendingChangelistNumber"></param>
        /// <param name="reopen"></param>
        /// <param name="fileType"></param>
        /// <param name="cancellationToken"></param>
        public void SyncAndEditOrCreateAndAdd(FileSpecArgs fileSpecArgs,
            SyncBehaviour syncBehaviour = SyncBehaviour.Normal,
            int? pendingChangelistNumber = null, bool reopen = false, FileType fileType = null, bool obtainLock = false,
            CancellationToken cancellationToken = new CancellationToken())
        {
            // Wildcards are rejected because each input spec is matched one to one against fstat
            // records by depot path.
            if (fileSpecArgs.Any(fileSpecArg => fileSpecArg.IsWildCarded))
            {
                throw new NotSupportedException("SyncAndEditOrCreateAndAdd doesn't support wild card file specs.");
            }

            FileSpec[] fileSpecs = this.ConvertToFileSpecs(fileSpecArgs);
            CommandArgs fstatCommandArgs = this.CreateCommandArgsFromFileSpecs(fileSpecArgs);

            P4CommandResult p4CommandResult =
                this.ProcessCommand(LORVIVIO.Interop.Perforce.P4CommandOp.Fstat, fstatCommandArgs, cancellationToken);

            TaggedObjectList filesToSync = new TaggedObjectList();
            List<FileSpec> filesToAdd = new List<FileSpec>();

            if (p4CommandResult.TaggedOutput != null)
            {
                foreach (TaggedObject taggedObject in p4CommandResult.TaggedOutput)
                {
                    // Files present at head with any action other than "delete" are synced and
                    // edited; deleted or never-submitted files are added.
                    if (taggedObject.ContainsKey("headAction") && (taggedObject["headAction"] != "delete"))
                    {
                        filesToSync.Add(taggedObject);
                    }
                }

                FileSpec[] filesToSyncFileSpecs = this.TaggedOutputToFileSpecs(filesToSync);

                // Depot paths are compared as exact strings, case included.
                List<String> filesToSyncClientFilePaths = filesToSyncFileSpecs.Select(fileSpec => fileSpec.DepotPath.Path).ToList();
                foreach (FileSpec fileSpec in fileSpecs)
                {
                    if (!filesToSyncClientFilePaths.Contains(fileSpec.DepotPath.Path))
                    {
                        filesToAdd.Add(fileSpec);
                    }
                }

                // The specs rebuilt from the records go through SyncAndEdit, so they are synced
                // with the chosen behaviour and then opened for edit.
                if (filesToSyncFileSpecs.Any())
                {
                    this.SyncAndEdit(filesToSyncFileSpecs, syncBehaviour, pendingChangelistNumber,
                        reopen, fileType, obtainLock, cancellationToken);
                }
            }
            else
            {
                // With no tagged output, every input spec is added.
                filesToAdd.AddRange(fileSpecs);
            }

            if (filesToAdd.Any())
            {
                foreach (FileSpec fileSpec in filesToAdd)
                {
                    // A missing local file gets its folder created and an empty file made;
                    // Path.GetDirectoryName returns null for a root path, which throws
                    // DirectoryNotFoundException.
                    if (!File.Exists(fileSpec.LocalPath.Path))
                    {
                        String localFolder = Path.GetDirectoryName(fileSpec.LocalPath.Path);
                        if (localFolder == null)
                        {
                            throw new DirectoryNotFoundException("Failed to get directory from " + fileSpec.LocalPath.Path);
                        }

                        Directory.CreateDirectory(localFolder);

                        // Touch the file.
                        File.Create(fileSpec.LocalPath.Path).Close();
                    }
                    // Normal clears ReadOnly, so the file is writable when it is opened for add.
                    File.SetAttributes(fileSpec.LocalPath.Path, FileAttributes.Normal);
                }

                // The list converts to FileSpecArgs implicitly, and the add also reopens when
                // asked.
                this.Add(filesToAdd, pendingChangelistNumber, reopen, fileType, cancellationToken);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sourceFileSpecArgs"></param>
        /// <param name="destinationFileSpecArgs"></param>
        /// <param name="pendingChangelistNumber"></param>
        /// <param name="cancellationToken"></param>
        public void SyncAndEditOrCreateAndAddThenMove(FileSpecArgs sourceFileSpecArgs, FileSpecArgs destinationFileSpecArgs,
           int? pendingChangelistNumber = null, CancellationToken cancellationToken = new CancellationToken())
        {
            // The source is first synced and opened for edit, or created and added, because move
            // needs the source file opened.
            this.SyncAndEditOrCreateAndAdd(sourceFileSpecArgs, pendingChangelistNumber: pendingChangelistNumber, cancellationToken: cancellationToken);

            CommandArgs commandArgs = new CommandArgs(this);
            // All sources are added before all destinations, and Process puts "-c" first, so one
            // pair gives "move -c 12 //depot/a.txt //depot/b.txt".
            commandArgs.AddFileSpecs(this.ConvertToFileSpecs(sourceFileSpecArgs));
            commandArgs.AddFileSpecs(this.ConvertToFileSpecs(destinationFileSpecArgs));

            if (pendingChangelistNumber != null)
            {
                commandArgs.Add("-c", $"{pendingChangelistNumber}");
            }

            this.ProcessCommand(LORVIVIO.Interop.Perforce.P4CommandOp.Move, commandArgs, cancellationToken);
        }
        #endregion // Controller Method(s)

        #region Methods

        /// <summary>
        /// 
        /// </summary>
        /// <param name="args"></param>
        private CommandArgs CreateCommandArgs(params string[] args)
        {
            // Starts an argument list with plain flags; file specs are added afterwards by the
            // caller.
            CommandArgs commandArgs = new CommandArgs(this);
            commandArgs.Add(args);
            return commandArgs;
        }

        private CommandArgs CreateCommandArgsFromFileSpec(FileSpecArg fileSpecArg)
        {
            CommandArgs commandArgs = new CommandArgs(this);
            commandArgs.AddFileSpec(fileSpecArg);
            return commandArgs;
        }

        private CommandArgs CreateCommandArgsFromFileSpecs(FileSpecArgs fileSpecArgs)
        {
            CommandArgs commandArgs = new CommandArgs(this);
            commandArgs.AddFileSpecs(fileSpecArgs);
            return commandArgs;
        }

        private CommandArgs CreateCommandArgsFromFileSpecsVersionStripped(FileSpecArgs fileSpecArgs)
        {
            CommandArgs commandArgs = new CommandArgs(this);
            commandArgs.AddFileSpecsVersionStripped(fileSpecArgs);
            return commandArgs;
        }

        /// <summary />
        private void Initialize()
        {
            // Runs once per P4 object across all sessions; the lock on the set serialises
            // first-time setup. The info command is sent through ProcessCommand, which also takes
            // the P4 lock, and its args hold no file specs, so it does not come back into
            // Initialize.
            lock (P4Initialized)
            {
                if (P4Initialized.Contains(this.P4))
                {
                    return;
                }

                // Determines the offset between local time and server time.
                P4CommandResult infoResult = this.ProcessCommand(LORVIVIO.Interop.Perforce.P4CommandOp.Info,
                    this.CreateCommandArgs(), CancellationToken.None);
                try
                {
                    // Single throws unless exactly one record is returned; any failure is wrapped
                    // in InvalidDataException and the P4 is not marked initialised, so the next
                    // call tries again.
                    var dateString = infoResult.TaggedOutput.Single()["serverDate"];

                    double serverDateOffset = 0;

                    // The server date string is read by fixed character positions: a sign at index
                    // 20, two hour digits at 21 and two minute digits at 23. For example, "+0530"
                    // gives +5.5 hours. Any other character at index 20 leaves the offset at 0,
                    // which is UTC.
                    if (dateString[20] == '-')
                    {
                        serverDateOffset = -(double.Parse(dateString.Substring(21, 2)) + double.Parse(dateString.Substring(23, 2)) / 60);
                    }
                    else if (dateString[20] == '+')
                    {
                        serverDateOffset = double.Parse(dateString.Substring(21, 2)) + double.Parse(dateString.Substring(23, 2)) / 60;
                    }

                    // A custom zone with a fixed offset and no daylight-saving rules, used by
                    // CreateVersionRange.
                    P4ServerTimeZoneInfo[this.P4] = TimeZoneInfo.CreateCustomTimeZone("Perforce Server TimeZone",
                        TimeSpan.FromHours(serverDateOffset), String.Empty,
                        String.Empty);
                }
                catch (Exception ex)
                {
                    throw new InvalidDataException("Failed to obtain Perforce server DateTime information.", ex);
                }

                // Setup some static path conversion stuff for performance.
                P4ClientRoot[this.P4] = this.P4.Client.Root;
                // A root without a trailing separator, such as "T:" or "T:\ws", gets one ("T:\").
                // Without it, replacing the root in a depot path would produce "T:depot\...", and
                // a local path under "T:\ws" would become "///depot/...".
                if (!P4ClientRoot[this.P4].EndsWith("\\") && !P4ClientRoot[this.P4].EndsWith("/"))
                {
                    P4ClientRoot[this.P4] += "\\";
                }

                // The client name is cached, so later changes to the P4's client name are not
                // reflected in path conversions.
                P4ClientName[this.P4] = this.P4.ClientName;

                // Matches the root at the start of a path in either slash style, ignoring case;
                // root "T:\ws\" matches both "T:\ws\..." and "t:/ws/...".
                P4LocalPathRegex[this.P4] =
                new Regex(
                    "^" + Regex.Escape(P4ClientRoot[this.P4].Replace('/', '\\')) + "|^" +
                    Regex.Escape(P4ClientRoot[this.P4].Replace('\\', '/')),
                    RegexOptions.IgnoreCase | RegexOptions.Compiled);
                // Matches a leading "//", which marks a depot path.
                P4DepotPathRegex[this.P4] = new Regex("^" + Regex.Escape("//"), RegexOptions.IgnoreCase | RegexOptions.Compiled);
                // The P4 is marked only after every step succeeds.
                P4Initialized.Add(this.P4);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="message"></param>
        private void LogMessage(string message)
        {
            // Session-level logging: nothing is written when Log is null, and LogContext is used
            // when set.
            if (this.Log == null)
            {
                return;
            }

            if (!String.IsNullOrEmpty(this.LogContext))
            {
                this.Log.MessageCtx(this.LogContext, message);
            }
            else
            {
                this.Log.Message(message);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="message"></param>
        private void LogWarning(string message)
        {
            if (this.Log == null)
            {
                return;
            }

            if (!String.IsNullOrEmpty(this.LogContext))
            {
                this.Log.WarningCtx(this.LogContext, message);
            }
            else
            {
                this.Log.Warning(message);
            }
        }

        /// <summary>Process an internal Perforce command.</summary>
        private P4CommandResult ProcessCommand(LORVIVIO.Interop.Perforce.P4CommandOp op, CommandArgs args, CancellationToken cancellationToken, String dataSet = null,
                                                    TimeSpan? commandTimeout = null, uint? commandMaximumNumberOfMessages = null,
                                                    uint? commandMaximumNumberOfWarnings = null, uint? commandMaximumNumberOfErrors = null)
        {
            // Locking on the P4 object serialises every command through it, across all sessions
            // that share it; the idle disconnect task takes the same lock.
            lock (this.P4)
            {
                try
                {
                    // Cancel idle disconnect task.
                    if (P4IdleDisconnectTaskCancellation.ContainsKey(this.P4))
                    {
                        // Any pending idle disconnect is cancelled before the command runs.
                        P4IdleDisconnectTaskCancellation[this.P4].Cancel();
                    }

                    // See if we need to wait for it to finish. Not sure which order things will execute here in case
                    // a task was created before hand. It should be fine since we have a lock around that.
                    if (P4IdleDisconnectTask.ContainsKey(this.P4))
                    {
                        // The idle task may already have passed its cancellation check and be
                        // trying for this lock to disconnect; it then sees the cancellation and
                        // ends without disconnecting. Waiting for it here lets it finish first, so
                        // the connection state is settled before ValidateConnection checks it.
                        P4IdleDisconnectTask[this.P4].WaitIgnoreCancellation();
                    }

                    // Per-call overrides fall back to the session properties; OnLatest, for
                    // example, passes a message limit of 50.
                    Command command = new Command(this.Log, this.LogContext, op, args, dataSet,
                        commandTimeout ?? this.CommandTimeout, commandMaximumNumberOfMessages ?? this.CommandMaximumNumberOfMessages,
                        commandMaximumNumberOfWarnings ?? this.CommandMaximumNumberOfWarnings, commandMaximumNumberOfErrors ?? this.CommandMaximumNumberOfErrors);

                    // With a null limit the loop has no end condition; with 3, attempts 1 and 2
                    // may retry and attempt 3 rethrows; with 0 the loop never runs.
                    for (int attempt = 1; (this.CommandMaximumNumberOfAttempts == null) || (attempt <= this.CommandMaximumNumberOfAttempts); ++attempt)
                    {
                        // Cancellation is checked before each attempt and throws
                        // OperationCanceledException.
                        cancellationToken.ThrowIfCancellationRequested();

                        try
                        {
                            // The connection and login are checked on every attempt, so a dropped
                            // connection or expired login is restored before a retry.
                            this.ValidateConnection();
                            return command.Run(this.P4, cancellationToken);
                        }
                        catch (Exception ex)
                        {
                            if ((this.CommandMaximumNumberOfAttempts != null) && (attempt >= this.CommandMaximumNumberOfAttempts))
                            {
                                throw;
                            }

                            // Command.Run throws an AggregateException; flattening exposes its
                            // P4Exceptions for the test below.
                            Exception[] exceptions = new[] { ex };
                            if (ex is AggregateException)
                            {
                                exceptions = (ex as AggregateException).Flatten().InnerExceptions.ToArray();
                            }
                            
                            // Retries only when a P4Exception message contains a listed term
                            // bounded by the start or end, a period or whitespace, ignoring case:
                            // "TCP receive failed." matches, "port," and "serverless" do not.
                            // ValidateConnection's own failures contain "password" or "server"
                            // between spaces, so they are retried as well.
                            var connectionErrors = exceptions.Where(exception => exception is P4Exception)
                                                                    .Where(exception => ConnectionAuthenticationServerMessageRegex.IsMatch(
                                                                        exception.Message))
                                                                    .Select(exception => exception as P4Exception)
                                                                    .ToArray();

                            if (!connectionErrors.Any())
                            {
                                // Any other failure is rethrown at once with no retry.
                                throw;
                            }

                            this.LogWarning("A connection/server/authentication based failure occurred (see previous errors).");

                            if (this.CommandMaximumNumberOfAttempts != null)
                            {
                                this.LogWarning(
                                    $"Attempt [{attempt}/{this.CommandMaximumNumberOfAttempts}] of running command.");
                            }

                            this.LogWarning($"Waiting [{this.CommandTimeBetweenAttempts.ToReadableStringShort()}] to attempt the command again.");
                            // The wait ends early on cancellation, and the next pass then throws;
                            // with the default zero interval the retry is immediate.
                            cancellationToken.WaitHandle.WaitOne(this.CommandTimeBetweenAttempts);
                        }
                    }
                    // Reached only when the loop never runs, that is when the attempt limit is 0.
                    throw new InvalidOperationException("P4 Command didn't execute correctly");
                }
                finally
                {
                    // Setup the disconnection task now.
                    if (this.IdleDisconnectTimeout <= TimeSpan.Zero)
                    {
                        // A zero or negative idle timeout disconnects right after each command,
                        // whether it succeeded or failed.
                        this.P4.Disconnect();
                    }
                    else
                    {
                        // Each command sets up a new token source and task; the previous pair was
                        // cancelled and awaited at the start of the command.
                        P4IdleDisconnectTaskCancellation[this.P4] = new CancellationTokenSource();
                        CancellationToken cancelToken = P4IdleDisconnectTaskCancellation[this.P4].Token;
                        P4IdleDisconnectTask[this.P4] = Task.Run(() =>
                                                                 {
                                                                     // The wait returns early when a later command
                                                                     // cancels the token.
                                                                     cancelToken.WaitHandle.WaitOne(this.IdleDisconnectTimeout);

                                                                     if (!cancelToken.IsCancellationRequested)
                                                                     {
                                                                         // The same lock as ProcessCommand is taken, so the
                                                                         // disconnect waits for any command already running
                                                                         // on this connection. It is tried in short waits that
                                                                         // end once a command cancels the token: that command
                                                                         // holds the lock and waits for this task.
                                                                         while (!Monitor.TryEnter(this.P4, 10))
                                                                         {
                                                                             if (cancelToken.IsCancellationRequested)
                                                                             {
                                                                                 return;
                                                                             }
                                                                         }
                                                                         try
                                                                         {
                                                                             this.P4.Disconnect();
                                                                         }
                                                                         finally
                                                                         {
                                                                             Monitor.Exit(this.P4);
                                                                         }
                                                                     }
                                                                 }, cancelToken);
                    }
                }
            }
        }

        /// <summary>
        ///
        /// </summary>
        private Int32 SubmitInternal(CommandArgs submitCommandArgs, SubmitBehaviour? submitBehaviour,
                                           CancellationToken cancellationToken)
        {
            if (submitBehaviour != null)
            {
                // "-f" is added only when a behaviour is given; the option word follows it as a
                // separate argument.
                submitCommandArgs.Add("-f");

                if (submitBehaviour == SubmitBehaviour.LeaveUnchanged)
                {
                    submitCommandArgs.Add("leaveunchanged");
                }
                else if (submitBehaviour == SubmitBehaviour.LeaveUnchangedAndReopen)
                {
                    submitCommandArgs.Add("leaveunchanged+reopen");
                }
                else if (submitBehaviour == SubmitBehaviour.RevertUnchanged)
                {
                    submitCommandArgs.Add("revertunchanged");
                }
                else if (submitBehaviour == SubmitBehaviour.RevertUnchangedAndReopen)
                {
                    submitCommandArgs.Add("revertunchanged+reopen");
                }
                else if (submitBehaviour == SubmitBehaviour.SubmitUnchanged)
                {
                    submitCommandArgs.Add("submitunchanged");
                }
                else if (submitBehaviour == SubmitBehaviour.SubmitUnchangedAndReopen)
                {
                    submitCommandArgs.Add("submitunchanged+reopen");
                }
            }

            P4CommandResult submitCommandResult =
                this.ProcessCommand(LORVIVIO.Interop.Perforce.P4CommandOp.Submit, submitCommandArgs, cancellationToken);

            // Returns the number from the first record that has "submittedChange", or 0 when none
            // has one.
            return submitCommandResult.TaggedOutput.Where(record => record.ContainsKey("submittedChange"))
                   .Select(record => Int32.Parse(record["submittedChange"])).FirstOrDefault();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="taggedObjectList"></param>
        private FileMetaData[] TaggedOutputToFileMetaData(TaggedObjectList taggedObjectList)
        {
            List<FileMetaData> fileMetaDatas = new List<FileMetaData>();

            // A null list gives an empty array.
            if (taggedObjectList == null) {return fileMetaDatas.ToArray();}

            foreach (TaggedObject taggedObject in taggedObjectList)
            {
                FileMetaData fileMetaData = new FileMetaData();
                // Each record is parsed with the server's time info.
                fileMetaData.FromFstatCmdTaggedData(taggedObject, this.P4.Connection.Server.Metadata.ServerTimeInfo);
                fileMetaDatas.Add(fileMetaData);
            }

            return fileMetaDatas.ToArray();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="taggedObjectList"></param>
        /// <returns></returns>
        private FileSpec[] TaggedOutputToFileSpecs(TaggedObjectList taggedObjectList)
        {
            if (taggedObjectList == null)
            {
                return new FileSpec[0];
            }

            List<string> filePaths = new List<string>();
            foreach (TaggedObject taggedObject in taggedObjectList)
            {
                // The path field of have records is preferred, then depotFile, then clientFile; a
                // record with none throws. The strings then go through the FileSpecArg parser and
                // ToFileSpec, so a local path outside the client root throws there.
                if (taggedObject.ContainsKey("path"))
                {
                    filePaths.Add(taggedObject["path"]);
                }
                else if (taggedObject.ContainsKey("depotFile"))
                {
                    filePaths.Add(taggedObject["depotFile"]);
                }
                else if (taggedObject.ContainsKey("clientFile"))
                {
                    filePaths.Add(taggedObject["clientFile"]);
                }
                else
                {
                    throw new P4Exception(global::Perforce.P4.ErrorSeverity.E_FATAL, "Cannot parse TaggedOutput as FileSpec.");
                }
            }

            return this.ConvertToFileSpecs(filePaths);
        }

        /// <summary>
        /// 
        /// </summary>
        private void ValidateConnection()
        {
            // Connects when not connected, sending ApplicationName as the program name.
            if (!this.P4.Connected)
            {
                this.LogMessage("No connection with Perforce server. Attempting to establish a " +
                                              $"connection with [{this.P4.Connection.Server.Address}].");
                this.P4.Connection.Connect(new Options
                {
                    {"ProgramName", this.ApplicationName},
                });
                this.LogMessage("Connection established successfully.");
            }

            bool connected;
            try
            {
                // "login -s" checks the login state; any exception is treated as not logged in.
                connected = this.P4.Connection.CreateCommand(LORVIVIO.Interop.Perforce.P4CommandOp.Login.ToLowerString(), false, "-s")
                                        .Run().Success;
            }
            catch
            {
                connected = false;
            }
            
            if (!connected)
            {
                this.LogWarning("Authentication failure with Perforce server. Will attempt to reauthenticate.");

                // The stored password is read from CurrentUserUtilities; a null password or a
                // failed extraction throws an E_FAILED P4Exception.
                SecureString currPassword = CurrentUserUtilities.RetrievePassword();
                if (currPassword == null)
                {
                    throw new P4Exception(global::Perforce.P4.ErrorSeverity.E_FAILED, "No password stored so cannot login.");
                }

                String password = currPassword.Extract();
                if (password == null)
                {
                    throw new P4Exception(global::Perforce.P4.ErrorSeverity.E_FAILED,
                        "Failed to extract password stored so cannot reauthenticate with the server.");
                }

                try
                {
                    // A login failure is wrapped in a P4Exception carrying the caught message
                    // text.
                    this.P4.Connection.Login(password);
                    this.LogMessage("Reauthentication successful.");
                }
                catch (Exception ex)
                {
                    throw new P4Exception(global::Perforce.P4.ErrorSeverity.E_FAILED,
                        $"Issue authenticating with the server - {ex.Message}.");
                }
            }
        }
        #endregion // Methods

        #region Additions

        /// <summary></summary>
        /// <param name="folderPath">Folder path to get the file count for (includes subdirectories)</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public int GetFileCount(string folderPath, CancellationToken cancellationToken = new CancellationToken())
        {
            // The folder path is passed as a plain argument, not through FileSpecArg, so no
            // annotation parsing or client root check takes place; the count is the number of
            // returned records, and a null output gives 0.
            CommandArgs args = this.CreateCommandArgs(folderPath);

            P4CommandResult result = this.ProcessCommand(LORVIVIO.Interop.Perforce.P4CommandOp.Files, args, cancellationToken);
            if (result.TaggedOutput == null)
            {
                return 0;
            }
            return result.TaggedOutput.Count();
        }

        #endregion
    }
} // LORVIVIO.TechArt.Interop.Perforce namespace
