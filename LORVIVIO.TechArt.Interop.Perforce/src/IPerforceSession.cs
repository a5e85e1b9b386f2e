/*
 * Declares the Perforce operations a session offers. Paths come in as PerforceSession.FileSpecArg
 * or FileSpecArgs values, and ConvertToFileSpec and ConvertToFileSpecs map these to P4 FileSpec
 * objects. The members that create or submit changelists return an int changelist number. That
 * type fits the optional pendingChangelistNumber parameter of Add, Edit, Copy, Merge, Delete,
 * Reconcile, Reopen, Revert and the SyncAndEdit variants. Every member except the three Convert
 * methods and PendingChangelistExists takes a CancellationToken, which defaults to
 * CancellationToken.None.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Perforce.P4;
using LORVIVIO.TechArt.Interop.Perforce.Extensions;

namespace LORVIVIO.TechArt.Interop.Perforce
{
	public interface IPerforceSession
	{

		/// <summary>
		/// reopen and fileType are optional here; Edit, Reopen and the SyncAndEdit variants take
		/// the same FileType? parameter, and Edit also adds obtainLock.
		/// </summary>
		public void Add(PerforceSession.FileSpecArgs fileSpecArgs, int? pendingChangelistNumber = null, bool reopen = false, FileType? fileType = null, CancellationToken cancellationToken = default);

		public FileSpec ConvertToFileSpec(PerforceSession.FileSpecArg fileSpecArg);

		public FileSpec[] ConvertToFileSpecs(PerforceSession.FileSpecArgs fileSpecArgs);

		public FileType ConvertToFileType(string fileTypeSpec);

		/// <summary>
		/// Copy and Merge take a single source FileSpecArg and a single target FileSpecArg rather
		/// than FileSpecArgs; only Merge returns FileSpec objects.
		/// </summary>
		public void Copy(PerforceSession.FileSpecArg sourceFileSpecArg, PerforceSession.FileSpecArg targetFileSpecArg, int? pendingChangelistNumber = null, CancellationToken cancellationToken = default);

		public int CreateOrGetPendingChangelist(string description, CancellationToken cancellationToken = default);

		public int CreatePendingChangelist(string description, CancellationToken cancellationToken = default);

		/// <summary>
		/// Unlike Add or Edit, this takes no changelist number and returns an int; submitBehaviour
		/// and fileType default to null.
		/// </summary>
		public int CreatePendingChangelistReopenAndSubmit(PerforceSession.FileSpecArgs fileSpecArgs, string description, PerforceSession.SubmitBehaviour? submitBehaviour = null, FileType? fileType = null, CancellationToken cancellationToken = default);

		/// <summary>
		/// Takes a TimeRange and returns a P4 VersionRange, with no file arguments involved.
		/// </summary>
		public VersionRange CreateVersionRange(TimeRange timeRange, CancellationToken cancellationToken = default);

		public void Delete(PerforceSession.FileSpecArgs fileSpecArgs, int? pendingChangelistNumber = null, CancellationToken cancellationToken = default);

		public void DeletePendingChangelist(int pendingChangelistNumber, CancellationToken cancellationToken = default);

		public void Edit(PerforceSession.FileSpecArgs fileSpecArgs, int? pendingChangelistNumber = null, bool reopen = false, FileType? fileType = null, bool obtainLock = false, CancellationToken cancellationToken = default);

		/// <summary>
		/// Exists, OnLatest and OpenedForEdit each reduce a whole FileSpecArgs to one bool, so the
		/// result does not say which individual file differed.
		/// </summary>
		public bool Exists(PerforceSession.FileSpecArgs fileSpecArgs, CancellationToken cancellationToken = default);

		public Changelist GetChangelist(int changelistNumber, CancellationToken cancellationToken = default);

		/// <summary>
		/// Shares its filter parameters with the first GetChangelists overload, and every filter is
		/// optional; the returned numbers fit the overload that takes
		/// IReadOnlyCollection&lt;int&gt;.
		/// </summary>
		public IReadOnlyCollection<int> GetChangelistNumbers(PerforceSession.FileSpecArgs? fileSpecArgs = null, string? clientName = null, string? userName = null, int? maxItems = null, ChangeListStatus changeListStatus = default, CancellationToken cancellationToken = default);

		public IReadOnlyCollection<Changelist> GetChangelists(PerforceSession.FileSpecArgs? fileSpecArgs = null, string? clientName = null, string? userName = null, int? maxItems = null, ChangeListStatus changeListStatus = default, CancellationToken cancellationToken = default);

		public IReadOnlyCollection<Changelist> GetChangelists(IReadOnlyCollection<int> changelistNumbers, CancellationToken cancellationToken = default);

		public IReadOnlyCollection<FileMetaData> GetFileMetaData(PerforceSession.FileSpecArgs fileSpecArgs, string[]? filterFieldNames = null, CancellationToken cancellationToken = default);

		public int GetHeadRevisionNumber(CancellationToken cancellationToken = default);

		public DateTime GetLatestHeadRevisionTime(PerforceSession.FileSpecArgs fileSpecArgs, CancellationToken cancellationToken = default);

		public FileSpec[] Merge(PerforceSession.FileSpecArg sourceFileSpecArg, PerforceSession.FileSpecArg targetFileSpecArg, int? pendingChangelistNumber = null, CancellationToken cancellationToken = default);

		public bool OnLatest(PerforceSession.FileSpecArgs fileSpecArgs, CancellationToken cancellationToken = default);

		public bool OpenedForEdit(PerforceSession.FileSpecArgs fileSpecArgs, CancellationToken cancellationToken = default);

		public bool PendingChangelistExists(int pendingChangelistNumber);

		public int PendingChangelistFileCount(int pendingChangelistNumber, CancellationToken cancellationToken = default);

		/// <summary>
		/// editFiles, addFiles and deleteFiles all default to true, so a caller switches off the
		/// kinds it does not want.
		/// </summary>
		public void Reconcile(PerforceSession.FileSpecArgs fileSpecArgs, bool editFiles = true, bool addFiles = true, bool deleteFiles = true, int? pendingChangelistNumber = null, bool reopen = false, CancellationToken cancellationToken = default);

		public void Remove(PerforceSession.FileSpecArgs fileSpecArgs, CancellationToken cancellationToken = default);

		public void Reopen(PerforceSession.FileSpecArgs fileSpecArgs, int? pendingChangelistNumber = null, FileType? fileType = null, CancellationToken cancellationToken = default);

		public void Resolve(PerforceSession.FileSpecArgs fileSpecArgs, PerforceSession.ResolveBehaviour resolveBehaviour = PerforceSession.ResolveBehaviour.AcceptSource, CancellationToken cancellationToken = default);

		/// <summary>
		/// Every parameter is optional, including fileSpecArgs, so Revert() with no arguments is a
		/// valid call.
		/// </summary>
		public void Revert(PerforceSession.FileSpecArgs? fileSpecArgs = null, int? pendingChangelistNumber = null, bool unchangedOnly = false, bool deleteMarkedForAdd = false, CancellationToken cancellationToken = default);

		/// <summary>
		/// SubmitDefaultChangelist takes a description, while SubmitPendingChangelist takes a
		/// changelist number; both return an int.
		/// </summary>
		public int SubmitDefaultChangelist(string description, PerforceSession.SubmitBehaviour? submitBehaviour = null, CancellationToken cancellationToken = default);

		public int SubmitPendingChangelist(int pendingChangelistNumber, PerforceSession.SubmitBehaviour? submitBehaviour = null, CancellationToken cancellationToken = default);

		/// <summary>
		/// syncBehaviour defaults to Normal here and in both SyncAndEdit variants.
		/// </summary>
		public void Sync(PerforceSession.FileSpecArgs fileSpecArgs, PerforceSession.SyncBehaviour syncBehaviour = PerforceSession.SyncBehaviour.Normal, int? maxItems = null, CancellationToken cancellationToken = default);

		public void SyncAndEdit(PerforceSession.FileSpecArgs fileSpecArgs, PerforceSession.SyncBehaviour syncBehaviour = PerforceSession.SyncBehaviour.Normal, int? pendingChangelistNumber = null, bool reopen = false, FileType? fileType = null, bool obtainLock = false, CancellationToken cancellationToken = default);

		public void SyncAndEditOrCreateAndAdd(PerforceSession.FileSpecArgs fileSpecArgs, PerforceSession.SyncBehaviour syncBehaviour = PerforceSession.SyncBehaviour.Normal, int? pendingChangelistNumber = null, bool reopen = false, FileType? fileType = null, bool obtainLock = false, CancellationToken cancellationToken = default);

		/// <summary>
		/// Unlike the other Sync variants, it takes separate source and destination FileSpecArgs
		/// and has no syncBehaviour, reopen, fileType or obtainLock parameters.
		/// </summary>
		public void SyncAndEditOrCreateAndAddThenMove(PerforceSession.FileSpecArgs sourceFileSpecArgs, PerforceSession.FileSpecArgs destinationFileSpecArgs, int? pendingChangelistNumber = null, CancellationToken cancellationToken = default);

	}

}
