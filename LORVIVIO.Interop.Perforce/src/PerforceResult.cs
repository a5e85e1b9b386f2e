using System;
using System.Collections.Generic;
using System.Linq;

using Perforce.P4;

using LORVIVIO.Base.Extensions;

namespace LORVIVIO.Interop.Perforce
{
    /// <summary>
    /// Represents the base Perforce result that does not pertain to any return type.
    /// </summary>
    public class PerforceResult : IPerforceResult
    {
        /// <summary>
        /// Info output with these message codes counts as failure. Such messages are moved into the
        /// error set and make Success false, even when the command itself reports success.
        /// </summary>
        private static IEnumerable<int> _failureConditionMessageCodes = new[]
        {
            301996318,
            301996520,
            318773535
        };

        #region Properties

        /// <summary>
        /// Gets whether or not the command was successful.
        /// </summary>
        public bool Success { get; protected set; }

        /// <summary>
        /// The command that was ran. This is a string representation of the <see cref="P4CommandOp"/> enumeration.
        /// </summary>
        public string Command { get; protected set; }

        /// <summary>
        /// The arguments for the command that was ran.
        /// </summary>
        public IEnumerable<string> CommandArguments { get; protected set; }

        /// <summary>
        /// The timestamp for when the command was ran.
        /// </summary>
        public DateTime TimeStamp { get; protected set; }
        
        /// <summary>
        /// String array of filenames (i.e. //a/b/c#5) to run the command on.
        /// </summary>
        public FileSpec[] Files { get; protected set; }

        /// <summary>
        /// String array of filenames (i.e. //a/b/c#5) that have errored
        /// </summary>
        public FileSpec[] ErroredFiles { get; protected set; }

        /// <summary>
        /// Array of related messages
        /// </summary>
        public PerforceMessage[] Messages { get; protected set; }

        #endregion

        #region Constructors

        /// <summary>
        /// 
        /// </summary>
        public PerforceResult()
        {
            Success = true;
            Command = String.Empty;
            CommandArguments = new string[0];
            TimeStamp = DateTime.UtcNow;
            Files = new FileSpec[0];
            ErroredFiles = new FileSpec[0];
            Messages = new PerforceMessage[0];
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="commandResult">The P4CommandResult object.</param>
        public PerforceResult(P4CommandResult commandResult)
            : this(commandResult, Enumerable.Empty<FileSpec>())
        {
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="commandResult">The P4CommandResult object.</param>
        /// <param name="fileSpecs">An enumerable </param>
        public PerforceResult(P4CommandResult commandResult, IEnumerable<FileSpec> fileSpecs)
        {
            InitFromResult(commandResult, fileSpecs);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PerforceResult"/> based on a perforce exception condition.
        /// </summary>
        /// <param name="exception">The exception that contains the perforce information.</param>
        /// <param name="command">The command that was ran. Useful for deciding whether the exception's last result is relevant.</param>
        /// <param name="commandArguments">The command arguments, if any, that were ran. Useful for deciding whether the exception's last result is relevant.</param>
        public PerforceResult(PerforceException exception, P4CommandOp? command = null, String[] commandArguments = null)
        {
            // The exception's last result is reused only when it came from the same command and
            // arguments. Otherwise the result is built from the exception alone.
            if (DoesResultMatch(exception.LastResult, command, commandArguments))
            {
                IList<MapAwareFileSpec> fileSpecs = new List<MapAwareFileSpec>();
                if (exception.LastResult.TaggedOutput != null)
                {
                    foreach (TaggedObject obj in exception.LastResult.TaggedOutput)
                    {
                        fileSpecs.Add(new MapAwareFileSpec(obj));
                    }
                }
                InitFromResult(exception.LastResult, fileSpecs);
                // Set after InitFromResult, which may have set Success to true from the command
                // result.
                Success = false;
            }
            else
            {
                Success = false;
                // When command is null, ToString on the nullable gives an empty string. The ??
                // operator never applies, because ToLower does not return null.
                Command = command.ToString().ToLower() ?? String.Empty;
                CommandArguments = commandArguments ?? new String[0];
                TimeStamp = DateTime.UtcNow;
                Files = new FileSpec[0];
                ErroredFiles = new FileSpec[0];

                // Each linked P4Exception adds its own message, then its detail lines at the
                // parent's error level.
                if (exception.InnerException is P4Exception)
                {
                    P4Exception p4Exception = exception.InnerException as P4Exception;
                    List<PerforceMessage> messages = new List<PerforceMessage>();
                    while (p4Exception != null)
                    {
                        messages.Add(new PerforceMessage(p4Exception));
                        if (p4Exception.Details != null)
                        {
                            messages.AddRange(p4Exception.Details.Select(d => new PerforceMessage(d, (PerforceErrorSeverity)p4Exception.ErrorLevel)));
                        }
                        p4Exception = p4Exception.NextError;
                    }

                    Messages = messages.ToArray();
                }
                else
                {
                    // Any other exception becomes a single fatal message that holds the whole
                    // exception text.
                    Messages = new[]
                        {
                            new PerforceMessage(new P4ClientError(ErrorSeverity.E_FATAL, exception.ToString())) 
                        };
                }
            }
        }

        #endregion // Constructors

        #region Operator Overrides
        
        /// <summary>
        /// 
        /// </summary>
        /// <param name="result"></param>
        public static implicit operator bool(PerforceResult result)
        {
            // Throws NullReferenceException when result is null.
            return result.Success;
        }

        #endregion // Operator Overrides 

        #region Methods

        /// <summary>
        /// Returns whether the result have any information level messages.
        /// </summary>
        /// <returns></returns>
        /// <remarks>
        /// The Info severity level corresponds to Perforce errors raised at the V_INFO severity level. 
        /// This can refer to the syncing of a file that is already up to date or the adding of a file 
        /// already open for add. Information messages should not be used to indicate errors.
        /// </remarks>
        public bool HasInfoMessages()
        {
            return Messages.Any(m => m.SeverityLevel.Equals(PerforceErrorSeverity.Message));
        }

        /// <summary>
        /// Gets a <see cref="IEnumerable{PerforceMessage}"/> that contains all the info messages of the result.
        /// </summary>
        /// <returns>An enumerable collection containing all the info messages.</returns>
        public IEnumerable<PerforceMessage> GetInfoMessages()
        {
            // Everything that is not a warning, error or fatal counts here, including Unknown.
            // This set is wider than what HasInfoMessages checks.
            return Messages.Where(m => m.SeverityLevel != PerforceErrorSeverity.Warning &&
                                       m.SeverityLevel != PerforceErrorSeverity.Fatal &&
                                       m.SeverityLevel != PerforceErrorSeverity.Error);
        }

        /// <summary>
        /// Returns whether the result have any warning level messages.
        /// </summary>
        /// <returns></returns>
        /// <remarks>
        /// The Warning severity level corresponds to Perforce errors raised at the V_ERROR severity level. 
        /// This level implies an error has occurred, but the command can continue. The results, 
        /// however, may not be what was expected. For example, syncing a locked file generates a Warning 
        /// because the file will not be synced, but the sync command continues through the rest of the file list.
        /// </remarks>
        public bool HasWarnings()
        {
            return Messages.Any(m => m.SeverityLevel.Equals(PerforceErrorSeverity.Warning));
        }

        /// <summary>
        /// Gets a <see cref="IEnumerable{PerforceMessage}"/> that contains all the warning messages of the result.
        /// </summary>
        /// <returns>An enumerable collection containing all the warning messages.</returns>
        public IEnumerable<PerforceMessage> GetWarnings()
        {
            return Messages.Where(m => m.SeverityLevel.Equals(PerforceErrorSeverity.Warning));
        }

        /// <summary>
        /// Returns whether the result have any error or fatal level messages.
        /// </summary>
        /// <returns></returns>
        /// <remarks>
        /// The Error severity level corresponds to Perforce errors raised at the V_FAILED severity level. This level signifies that an error has occurred and the command cannot continue. An example of an error is trying to delete a file that is open in a pending changelist. User actions, file system access, network and configuration problems can all cause errors.
        /// The Fatal severity level corresponds to Perforce errors raised at the V_FATAL severity level. This level signifies that the client must exit. Storage space being used up can cause a condition that results in a Fatal error.
        /// </remarks>
        public bool HasErrors()
        {
            return Messages.Any(m => m.SeverityLevel.Equals(PerforceErrorSeverity.Error) || m.SeverityLevel.Equals(PerforceErrorSeverity.Fatal));
        }

        /// <summary>
        ///  Gets a <see cref="IEnumerable{PerforceMessage}"/> that contains all the error messages of the result.
        /// </summary>
        /// <returns>An enumerable collection containing all the error messages.</returns>
        public IEnumerable<PerforceMessage> GetErrors()
        {
            return Messages.Where(m => m.SeverityLevel.Equals(PerforceErrorSeverity.Error) || m.SeverityLevel.Equals(PerforceErrorSeverity.Fatal));
        } 

        private void InitFromResult(P4CommandResult commandResult, IEnumerable<FileSpec> fileSpecs)
        {
            Command = commandResult.Cmd;
            // The empty list is only a default for when the command result carries no arguments.
            CommandArguments = new List<string>();
            if (commandResult.CmdArgs != null)
            {
                CommandArguments = commandResult.CmdArgs;
            }
            TimeStamp = commandResult.TimeStamp;

            IEnumerable<PerforceMessage> errors = Enumerable.Empty<PerforceMessage>();
            if (commandResult.ErrorList != null)
            {
                errors = commandResult.ErrorList.Select(e => new PerforceMessage(e));
            }

            IEnumerable<PerforceMessage> info = Enumerable.Empty<PerforceMessage>();
            IEnumerable<PerforceMessage> failureConditionMessages = Enumerable.Empty<PerforceMessage>();
            if (commandResult.InfoOutput != null)
            {
                // Deferred query. It runs again for Except and for Select below, so the codes list
                // must not change in between.
                IEnumerable<P4ClientInfoMessage> foundFailureConditionMessages = commandResult.InfoOutput
                    .Where(x => _failureConditionMessageCodes.Contains(x.MessageCode));

                failureConditionMessages =
                    foundFailureConditionMessages.Select(
                        i => new PerforceMessage(i, PerforceErrorSeverity.Unknown) { SeverityLevel = PerforceErrorSeverity.Error });

                info = commandResult.InfoOutput
                    .Except(foundFailureConditionMessages)
                    .Select(i => new PerforceMessage(i));
            }

            // Uses a non-short-circuit AND, so both sides are always evaluated.
            Success = !failureConditionMessages.Any() & commandResult.Success;

            // Message order is server errors, then plain info, then info promoted to errors.
            Messages = errors.Concat(info).Concat(failureConditionMessages).ToArray();

            ICollection<FileSpec> files = new List<FileSpec>();
            ICollection<FileSpec> erroredFiles = new List<FileSpec>();

            if (fileSpecs != null)
            {
                // A file counts as failed if any error or fatal message contains its local, client
                // or depot path, ignoring case. For example, an error mentioning "//a/b/c" fails a
                // spec whose depot path is "//a/b/c".
                IEnumerable<string> errorStrings =
                    Messages.Where(
                        m => (m.SeverityLevel == PerforceErrorSeverity.Error || m.SeverityLevel == PerforceErrorSeverity.Fatal))

                            .Select(m => m.Message);

                // Each spec lands in exactly one of Files or ErroredFiles. A null fileSpecs leaves
                // both empty.
                foreach (FileSpec fileSpec in fileSpecs)
                {
                    if (errorStrings.Any(
                        e =>
                            (fileSpec.LocalPath != null && e.Contains(fileSpec.LocalPath.Path, StringComparison.OrdinalIgnoreCase)) ||
                            (fileSpec.ClientPath != null && e.Contains(fileSpec.ClientPath.Path, StringComparison.OrdinalIgnoreCase)) ||
                            (fileSpec.DepotPath != null && e.Contains(fileSpec.DepotPath.Path, StringComparison.OrdinalIgnoreCase))))
                    {
                        erroredFiles.Add(fileSpec);
                    }
                    else
                    {
                        files.Add(fileSpec);
                    }
                }
            }

            Files = files.ToArray();
            ErroredFiles = erroredFiles.ToArray();
        }

        private bool DoesResultMatch(P4CommandResult result, P4CommandOp? command, String[] commandArguments)
        {
            if (result == null) return false;
            // A null command matches only when the result's Cmd is null.
            if (!string.Equals(result.Cmd, command.HasValue ? command.Value.ToString() : null, StringComparison.OrdinalIgnoreCase)) return false;

            // Reference equality covers the case where both are null or both are the same array.
            if (commandArguments == result.CmdArgs) return true;

            if (commandArguments == null ||
                result.CmdArgs == null ||
                commandArguments.Count() != result.CmdArgs.Count())
            {
                return false;
            }

            // Arguments must match position by position, ignoring case.
            for (int i = 0; i < commandArguments.Count(); i++)
            {
                if (!string.Equals(commandArguments[i], result.CmdArgs[i], StringComparison.OrdinalIgnoreCase))
                    return false;
            }

            return true;
        } 

        #endregion // Methods
    }

    /// <summary>
    /// Represents a perforce result that contains a return type.
    /// </summary>
    public class PerforceResult<T> : PerforceResult, IPerforceResult<T>
    {
        #region Properties

        public T Result { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Relies on the base parameterless constructor, so this result reports success with empty
        /// collections.
        /// </summary>
        public PerforceResult(T result)
        {
            Result = result;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="commandResult"></param>
        /// <param name="result"></param>
        public PerforceResult(P4CommandResult commandResult, T result)
            : this(commandResult, Enumerable.Empty<FileSpec>(), result)
        {
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="commandResult"></param>
        /// <param name="fileSpecs"></param>
        /// <param name="result"></param>
        public PerforceResult(P4CommandResult commandResult, IEnumerable<FileSpec> fileSpecs, T result)
            : base(commandResult, fileSpecs)
        {
            Result = result;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PerforceResult{T}"/> based on a perforce exception condition and a specified return type.
        /// </summary>
        /// <param name="exception">The exception that contains the perforce information.</param>
        /// <param name="command">The command that was ran. Useful for deciding whether the exception's last result is relevant.</param>
        /// <param name="commandArguments">The command arguments, if any, that were ran. Useful for deciding whether the exception's last result is relevant.</param>
        /// <param name="result">The return type of the mehotd</param>
        public PerforceResult(PerforceException exception, T result, P4CommandOp? command = null, String[] commandArguments = null)
            : base(exception, command, commandArguments)
        {
            Result = result;
        }

        #endregion // Constructors
    }
} // LORVIVIO.Interop.Perforce namespace
