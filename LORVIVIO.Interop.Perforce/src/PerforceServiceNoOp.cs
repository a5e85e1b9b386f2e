/*
 * Provides an IPerforceService2 that contacts no server: every command overload builds and returns
 * a new empty, zero or -1 result without reading its arguments, while the raw connection and
 * connection context factories throw NotSupportedException. The options object given to the
 * constructor is the only state, and CommandTimeout and WorkingDirectory read it on every access.
 * Each CreateSession overload builds a fresh instance over the same or the supplied options, with
 * no reference counting. Timeout contexts can wrap this instance, but they change timeouts only on
 * a PerforceServiceBase, so here they leave CommandTimeout as the options give it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Perforce.P4;
using LORVIVIO.Interop.Perforce.Extensions;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.Interop.Perforce
{
    /// <summary>
    /// Null Object Perforce Service.
    /// </summary>
    public class PerforceServiceNoOp : IPerforceService2
    {
        #region Member Data
        /// <summary>
        /// Non-null for the object's lifetime because the constructor rejects null, so the property
        /// getters below dereference it without checks.
        /// </summary>
        private readonly PerforceServiceOptionsBase _options;
        /// <summary>
        /// Copied from options.Log at construction; the options constructors throw on a null log,
        /// so this holds a non-null log.
        /// </summary>
        private readonly ILog _log;
        #endregion // Member Data

        #region Ctor
        public PerforceServiceNoOp(PerforceServiceOptionsBase options)
        {
            // Checked first, before any field is set, so a failed construction never leaves an
            // instance holding a null options.
            if (options == null)
                throw new ArgumentNullException("options");

            _options = options;
            _log = options.Log;
        }
        #endregion Ctor

        #region Public Properties
        /// <summary>
        /// Upper-level command timeout (any command invoked by the Service).
        /// This is overridden by any timeout supplied as an argument.
        /// </summary>
        public TimeSpan CommandTimeout
        {
            // Reads straight through to the options. The options expose no setter for this value,
            // and PerforceTimeoutContext skips this class because it is not a PerforceServiceBase,
            // so the value stays fixed for the instance's life.
            get { return (_options.CommandTimeout); }
        }

        /// <summary>
        /// Workspace working directory.
        /// </summary>
        public String WorkingDirectory
        {
            // May be null. The public options constructors reject a null or empty directory, but
            // the protected ones never assign the working directory field.
            get { return (_options.WorkingDirectory); }
        }

        /// <summary>
        /// Perforce connection port (used to form IPerforceConnectionContext).
        /// </summary>
        public String PerforceConnectionPort
        {
            // A fixed string returned on every call. The session class instead returns null when
            // it has no valid live connection, so callers comparing ports get a non-null value
            // here even though nothing is connected.
            get { return ("null:1666"); }
        }
        #endregion // Public Properties

        #region IDisposable Interface
        /// <summary>
        /// Interop Managed Release Mechanism.
        /// </summary>
        public void Dispose()
        {
        }
        #endregion // IDisposable Interface

        #region P4API.NET Raw Connection
        /// <summary>
        /// Throws on every call; code that needs a real P4 object must check which service it holds
        /// before calling this.
        /// </summary>
        public P4 CreateRawConnection()
        {
            throw (new NotSupportedException("PerforceServiceNull cannot support Raw Connections."));
        }
        #endregion // P4API.NET Raw Connection

        #region Connection Context
        /// <summary>
        /// Throws on every call, as CreateRawConnection does, so any command path that opens a
        /// connection context cannot run against this service.
        /// </summary>
        public IPerforceConnectionContext CreateConnection()
        {
            throw (new NotSupportedException("PerforceServiceNull cannot support Raw Connections."));
        }
        #endregion // Connection Context

        #region Shared Connections
        /// <summary>
        /// Returns a new, independent instance sharing this instance's options. Nothing is counted,
        /// so disposing either object has no effect on the other.
        /// </summary>
        public IPerforceService2 CreateSession()
        {
            return (new PerforceServiceNoOp(_options));
        }

        /// <summary>
        /// workingDir is ignored. For example, CreateSession(@"D:\other") returns an instance whose
        /// WorkingDirectory is still the options' directory, unlike the session class, which builds
        /// a new connection when the directory differs.
        /// </summary>
        public IPerforceService2 CreateSession(string workingDir)
        {
            return (new PerforceServiceNoOp(_options));
        }

        /// <summary>
        /// p4Config is ignored; the result is configured only by this instance's options.
        /// </summary>
        public IPerforceService2 CreateSession(P4Config p4Config)
        {
            return (new PerforceServiceNoOp(_options));
        }

        /// <summary>
        /// Uses the supplied options rather than this instance's. Passing null makes the
        /// constructor throw ArgumentNullException.
        /// </summary>
        public IPerforceService2 CreateSession(PerforceServiceOptionsBase options)
        {
            return (new PerforceServiceNoOp(options));
        }
        #endregion // Shared Connections

        #region Timeout Scoping
        /// <summary>
        /// The context records CommandTimeout as its previous value and sets or restores the
        /// timeout only on a PerforceServiceBase, so neither its constructor nor its Dispose has
        /// any effect here. With options at 120s, CreateTimeoutContext(10s) gives a context whose
        /// Timeout is 10s while this service's CommandTimeout stays 120s.
        /// </summary>
        public IPerforceTimeoutContext CreateTimeoutContext(TimeSpan timeout)
        {
            return (new PerforceTimeoutContext(this, timeout));
        }
        #endregion // Timeout Scoping

        #region Add Methods
        /// <summary>
        /// Every Add overload ignores its arguments, including null or empty arrays, and returns a
        /// new default result.
        /// </summary>
        public PerforceResult Add(params string[] filenames)
        {
            return (new PerforceResult());
        }
        public PerforceResult Add(params FileSpec[] fileSpecs)
        {
            return (new PerforceResult());
        }
        public PerforceResult Add(int pendingChangelistId, params string[] filenames)
        {
            return (new PerforceResult());
        }
        public PerforceResult Add(int pendingChangelistId, params FileSpec[] fileSpecs)
        {
            return (new PerforceResult());
        }
        public PerforceResult Add(AddFilesCmdOptions options, params string[] filenames)
        {
            return (new PerforceResult());
        }
        public PerforceResult Add(AddFilesCmdOptions options, params FileSpec[] fileSpecs)
        {
            return (new PerforceResult());
        }
        #endregion // Add Methods

        #region Changelist Methods
        /// <summary>
        /// Reports changelist 0 for every description. Passing that id to Submit, Reopen or
        /// DeleteEmptyChangelist on this service is accepted and returns without action.
        /// </summary>
        public PerforceResult<int> CreatePendingChangelist(string description)
        {
            return (new PerforceResult<int>(0));
        }
        /// <summary>
        /// Returns an empty sequence rather than null, so callers can enumerate the result without
        /// a null check.
        /// </summary>
        public PerforceResult<IEnumerable<Changelist>> Changes(ChangesCmdOptions options, params FileSpec[] paths)
        {
            return (new PerforceResult<IEnumerable<Changelist>>(Enumerable.Empty<Changelist>()));
        }
        #endregion // Changelist Methods

        #region Delete Methods
        public PerforceResult Delete(params string[] filenames)
        {
            return (new PerforceResult());
        }
        public PerforceResult Delete(params FileSpec[] fileSpecs)
        {
            return (new PerforceResult());
        }
        public PerforceResult Delete(int pendingChangelistId, params string[] filenames)
        {
            return (new PerforceResult());
        }
        public PerforceResult Delete(int pendingChangelistId, params FileSpec[] fileSpecs)
        {
            return (new PerforceResult());
        }
        public PerforceResult Delete(DeleteFilesCmdOptions options, params string[] filenames)
        {
            return (new PerforceResult());
        }
        public PerforceResult Delete(DeleteFilesCmdOptions options, params FileSpec[] fileSpecs)
        {
            return (new PerforceResult());
        }
        /// <summary>
        /// Succeeds for any id, including ids that were never created.
        /// </summary>
        public PerforceResult DeleteEmptyChangelist(int changelistId)
        {
            return (new PerforceResult());
        }
        #endregion // Delete Methods

        #region Describe Methods
        /// <summary>
        /// Both Describe overloads return an empty sequence regardless of how many changelists or
        /// numbers were requested.
        /// </summary>
        public PerforceResult<IEnumerable<Changelist>> Describe(DescribeCmdOptions describeOptions, IEnumerable<Changelist> changelists)
        {
            return (new PerforceResult<IEnumerable<Changelist>>(Enumerable.Empty<Changelist>()));
        }
        public PerforceResult<IEnumerable<Changelist>> Describe(DescribeCmdOptions describeOptions, IEnumerable<int> changelistNumbers)
        {
            return (new PerforceResult<IEnumerable<Changelist>>(Enumerable.Empty<Changelist>()));
        }
        #endregion // Describe Methods

        #region Directories Methods

        #region Dirs Methods

		/// <summary>
		/// Patterns are ignored; the result carries no directories.
		/// </summary>
		public PerforceResult Dirs(params String[] patterns)
		{
			return new PerforceResult();
		}
        #endregion // Dirs Methods

        #endregion // Directories Methods

        #region Get Methods

        #region Have
        /// <summary>
        /// Builds a new empty list on each call, so a caller that adds to it does not affect later
        /// calls.
        /// </summary>
        public IList<FileSpec> Have(params string[] filenames)
        {
            return new List<FileSpec>();
        }
        public IList<FileSpec> Have(params FileSpec[] fileSpecs)
        {
            return new List<FileSpec>();
        }
        #endregion // Have
        #endregion // Get Methods

        #region Open Methods
        public PerforceResult Opened(GetOpenedFilesOptions options, params FileSpec[] fileSpecs)
        {
            return (new PerforceResult<IDictionary<FileSpec, System.IO.Stream>>(new Dictionary<FileSpec, System.IO.Stream>()));
        }
        #endregion // Open Methods

        #region Print Methods
        /// <summary>
        /// The dictionary is empty, so there are no streams for the caller to read or dispose.
        /// </summary>
        public PerforceResult<IDictionary<FileSpec, System.IO.Stream>> Print(FileSpec[] filespecs)
        {
            return (new PerforceResult<IDictionary<FileSpec, System.IO.Stream>>(new Dictionary<FileSpec, System.IO.Stream>()));
        }

        public PerforceResult<IDictionary<FileSpec, System.IO.Stream>> Print(String[] fileNames)
        {
            return (new PerforceResult<IDictionary<FileSpec, System.IO.Stream>>(new Dictionary<FileSpec, System.IO.Stream>()));
        }
        #endregion // Print Methods

        #region Reload Methods
        /// <summary>
        /// Reload and Unload accept any specification type and name, including null or empty names,
        /// and return a default result.
        /// </summary>
        public PerforceResult Reload(UnloadSpecificationType specType, String specName)
        {
            return (new PerforceResult());
        }
        #endregion // Reload Methods

        #region Reopen Methods
        /// <summary>
        /// Succeeds without moving anything, whatever the target changelist id.
        /// </summary>
        public PerforceResult Reopen(int pendingChangelistId, params String[] filenames)
        {
            return (new PerforceResult());
        }
        public PerforceResult Reopen(int pendingChangelistId, params FileSpec[] fileSpecs)
        {
            return (new PerforceResult());
        }
        public PerforceResult Reopen(ReopenCmdOptions options, params String[] filenames)
        {
            return (new PerforceResult());
        }
        public PerforceResult Reopen(ReopenCmdOptions options, params FileSpec[] fileSpecs)
        {
            return (new PerforceResult());
        }
        #endregion // Reopen Methods

        #region Reconcile Methods
        /// <summary>
        /// Reports nothing added, edited or deleted, because no workspace is examined.
        /// </summary>
        public PerforceResult Reconcile(params String[] filenames)
        {
            return (new PerforceResult());
        }
        public PerforceResult Reconcile(params FileSpec[] fileSpecs)
        {
            return (new PerforceResult());
        }
        public PerforceResult Reconcile(ReconcileCmdOptions options, params String[] filenames)
        {
            return (new PerforceResult());
        }
        public PerforceResult Reconcile(ReconcileCmdOptions options, params FileSpec[] fileSpecs)
        {
            return (new PerforceResult());
        }
        #endregion // Reconcile Methods

        #region Resolve Methods
        /// <summary>
        /// Every Resolve overload returns an empty record list, so callers see no files needing
        /// resolution.
        /// </summary>
        public PerforceResult<IList<FileResolveRecord>> Resolve(params String[] filenames)
        {
            return (new PerforceResult<IList<FileResolveRecord>>(new List<FileResolveRecord>()));
        }
        public PerforceResult<IList<FileResolveRecord>> Resolve(params FileSpec[] fileSpecs)
        {
            return (new PerforceResult<IList<FileResolveRecord>>(new List<FileResolveRecord>()));
        }
        public PerforceResult<IList<FileResolveRecord>> Resolve(ResolveCmdOptions options, params String[] filenames)
        {
            return (new PerforceResult<IList<FileResolveRecord>>(new List<FileResolveRecord>()));
        }
        public PerforceResult<IList<FileResolveRecord>> Resolve(ResolveCmdOptions options, params FileSpec[] fileSpecs)
        {
            return (new PerforceResult<IList<FileResolveRecord>>(new List<FileResolveRecord>()));
        }
        public PerforceResult<IList<FileResolveRecord>> Resolve(ResolveCmdOptions options)
        {
            return (new PerforceResult<IList<FileResolveRecord>>(new List<FileResolveRecord>()));
        }
        #endregion // Resolve Methods

        #region Revert Methods
        /// <summary>
        /// Every Revert overload, including RevertUnchangedLocal, returns a default result and
        /// touches no files.
        /// </summary>
        public PerforceResult Revert(params String[] filenames)
        {
            return (new PerforceResult());
        }
        public PerforceResult Revert(params FileSpec[] fileSpecs)
        {
            return (new PerforceResult());
        }
        public PerforceResult Revert(RevertCmdOptions options, params String[] filenames)
        {
            return (new PerforceResult());
        }
        public PerforceResult Revert(RevertCmdOptions options, params FileSpec[] fileSpecs)
        {
            return (new PerforceResult());
        }
        public PerforceResult Revert(RevertCmdOptions options)
        {
            return (new PerforceResult());
        }
        public PerforceResult RevertUnchangedLocal(params String[] filenames)
        {
            return (new PerforceResult());
        }
        #endregion // Revert Methods

        #region Submit Methods
        /// <summary>
        /// opts defaults to null and is ignored. The returned 0 matches the id
        /// CreatePendingChangelist hands out.
        /// </summary>
        public PerforceResult<int> Submit(int pendingChangelistId, Options opts = null)
        {
            return (new PerforceResult<int>(0));
        }
        #endregion // Submit Methods

        #region Sync/Update Methods
        /// <summary>
        /// Every Sync overload, including those taking IPerforceServiceSyncOptions, returns without
        /// transferring files.
        /// </summary>
        public PerforceResult Sync(params String[] filenames)
        {
            return (new PerforceResult());
        }
        public PerforceResult Sync(params FileSpec[] fileSpecs)
        {
            return (new PerforceResult());
        }
        public PerforceResult Sync(SyncFilesCmdOptions options, params String[] filenames)
        {
            return (new PerforceResult());
        }
        public PerforceResult Sync(SyncFilesCmdOptions options, params FileSpec[] fileSpecs)
        {
            return (new PerforceResult());
        }
        public PerforceResult Sync(IPerforceServiceSyncOptions options, params String[] filenames)
        {
            return (new PerforceResult());
        }
        public PerforceResult Sync(IPerforceServiceSyncOptions options, params FileSpec[] fileSpecs)
        {
            return (new PerforceResult());
        }
        #endregion // Sync/Update Methods

        #region Unload Methods
        public PerforceResult Unload(UnloadSpecificationType specType, String specName)
        {
            return (new PerforceResult());
        }
        #endregion // Unload Methods

        #region Unshelve Methods
        /// <summary>
        /// Unshelve and Shelve ignore their options and file specs and return a default result.
        /// </summary>
        public PerforceResult Unshelve(UnshelveFilesCmdOptions options, params FileSpec[] fileSpecs)
        {
            return (new PerforceResult());
        }
        #endregion // Unshelve Methods

        #region Shelve Methods
        public PerforceResult Shelve(ShelveFilesCmdOptions options, params FileSpec[] fileSpecs)
        {
            return (new PerforceResult());
        }
        #endregion // Shelve Methods

        #region Where Methods
        /// <summary>
        /// Where returns a default result, while WhereWithMappings below returns an empty list, so
        /// mapping lookups yield no entries rather than null.
        /// </summary>
        public PerforceResult Where(params String[] filenames)
        {
            return (new PerforceResult());
        }
        public PerforceResult Where(params FileSpec[] fileSpecs)
        {
            return (new PerforceResult());
        }
        public PerforceResult<IList<MapAwareFileSpec>> WhereWithMappings(params String[] filenames)
        {
            return (new PerforceResult<IList<MapAwareFileSpec>>(new List<MapAwareFileSpec>()));
        }

        public PerforceResult<IList<MapAwareFileSpec>> WhereWithMappings(params FileSpec[] fileSpecs)
        {
            return (new PerforceResult<IList<MapAwareFileSpec>>(new List<MapAwareFileSpec>()));
        }
        #endregion // Where Methods

        #region Locking Methods

        /// <summary>
        /// Lock the specified files.
        /// </summary>
        /// <param name="filenames">Array of input file paths.</param>
        /// <returns>PerforceResult (character set internally defined).</returns>
        public PerforceResult Lock(params String[] filenames)
        {
            // Files are never locked, so a matching Unlock is not required.
            return (new PerforceResult());
        }

        /// <summary>
        /// Lock the specified files (P4.NET FileSpec).
        /// </summary>
        /// <param name="fileSpecs">Array of P4.NET FileSpecs</param>
        /// <returns>PerforceResult (character set internally defined).</returns>
        public PerforceResult Lock(params FileSpec[] fileSpecs)
        {
            return (new PerforceResult());
        }

        /// <summary>
        /// Lock the specified files (P4.NET Options)
        /// </summary>
        /// <param name="options">P4.NET Options</param>
        /// <param name="filenames">Array of input paths.</param>
        /// <returns>PerforceResult (character set internally defined).</returns>
        public PerforceResult Lock(LockCmdOptions options, params String[] filenames)
        {
            return (new PerforceResult());
        }

        /// <summary>
        /// Lock the specified files (P4.NET Options and FileSpecs).
        /// </summary>
        /// <param name="options">P4.NET Options</param>
        /// <param name="fileSpecs">Array of P4.NET FileSpec</param>
        /// <returns>PerforceResult (character set internally defined).</returns>
        public PerforceResult Lock(LockCmdOptions options, params FileSpec[] fileSpecs)
        {
            return (new PerforceResult());
        }
        #endregion // Locking Methods

        #region Submit Revert Methods

        /// <summary>
        /// Undo the specified changelist.
        /// </summary>
        public PerforceResult<int> Undo(int submittedChangelistId, bool createNewChangelist)
        {
            // Returns -1, unlike CreatePendingChangelist and Submit, which return 0. Callers that
            // branch on the returned id see different values depending on which call they made.
            return (new PerforceResult<int>(-1));
        }

        /// <summary>
        /// Undo the specified changelist (FileSpec).
        /// </summary>
        public PerforceResult<int> Undo(FileSpec fileSpec, bool createNewChangelist)
        {
            // Same -1 result as the id-based overload; fileSpec and createNewChangelist are
            // ignored.
            return (new PerforceResult<int>(-1));
        }
        #endregion // Submit Revert Methods

        #region Unlocking Methods

        /// <summary>
        /// Unlock the specified files (P4.NET Options).
        /// </summary>
        /// <param name="options">P4.NET Options.</param>
        /// <param name="filenames">Array of input paths.</param>
        /// <returns>PerforceResult (character set internally defined).</returns>
        public PerforceResult Unlock(UnlockFilesCmdOptions options, params String[] filenames)
        {
            // Every Unlock overload returns a default result whether or not Lock was called first.
            return (new PerforceResult());
        }

        /// <summary>
        /// Unlock the specified files (P4.NET Options and FileSpecs).
        /// </summary>
        /// <param name="options">P4.NET Options.</param>
        /// <param name="fileSpecs">Array of P4.NET FileSpecs</param>
        /// <returns>PerforceResult (character set internally defined).</returns>
        public PerforceResult Unlock(UnlockFilesCmdOptions options, params FileSpec[] fileSpecs)
        {
            return (new PerforceResult());
        }

        /// <summary>
        /// Unlock the specified files (P4.NET Options).
        /// </summary>
        public PerforceResult Unlock(UnlockFilesCmdOptions options)
        {
            return (new PerforceResult());
        }
        #endregion // Unlocking Methods
    }
}
