using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Perforce.P4;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Interop.Perforce;
using System.Windows;

using TimeSpan = System.TimeSpan;

namespace LORVIVIO.Editor.Controls.Perforce
{
    public class PerforceService : IPerforceService
    {
        #region Fields

        /// <summary>
        /// The amount of time that command are allowed to run before they timeout.
        /// </summary>
        private TimeSpan _commandTimeout;

        /// <summary>
        /// The current suppress exception count. Use to store the number of currently nested
        /// calls that have suspended exceptions; the exceptions are restored when
        /// this reaches 0.
        /// </summary>
        private int _suppressExceptionCount;

        /// <summary>
        /// The connection of the sync that is running, which CancelSync and StopSync disconnect;
        /// null when none is running.
        /// </summary>
        private P4 _syncConnection;

        /// <summary>
        /// What the edit of the last EditFiles into an existing changelist gave back; CheckoutFiles
        /// clears it before its edit and reports it.
        /// </summary>
        private P4CommandResult _editResults;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="PerforceService"/> class using
        /// a standard 30 second timeout of Perforce commands.
        /// </summary>
        public PerforceService()
            : this(TimeSpan.FromSeconds(30))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PerforceService"/> class.
        /// </summary>
        /// <param name="commandTimeout">
        /// The timespan that specifies the amount of time that any perforce command is allowed
        /// to run before they timeout.
        /// </param>
        public PerforceService(TimeSpan commandTimeout)
        {
            _commandTimeout = commandTimeout;
        }

        #region Properties

        /// <summary>
        /// Gets or sets a timespan that specifies the amount of time that any perforce command
        /// is allowed to run before they timeout.
        /// </summary>
        public TimeSpan CommandTimeout
        {
            get { return _commandTimeout; }
            set { _commandTimeout = value; }
        }

        #endregion

        /// <summary>
        /// Adds the files that match the specified paths to source control.
        /// </summary>
        /// <param name="fullPaths">The paths the files to add to source control.</param>
        public void AddFiles(IList<string> fullPaths)
        {
            using (P4 perforce = new P4(PasswordLogin, this.CommandTimeout))
            {
                if (!EnsureConnection(perforce))
                {
                    return;
                }

                IList<FileSpec> fileSpecs = FileSpec.LocalSpecList(fullPaths);
                perforce.Client.AddFiles(fileSpecs, null);
            }
        }
        public void StopSync()
        {
           P4 perforce = _syncConnection;
           if (perforce != null)
            {
                if (!EnsureConnection(perforce))
                {
                    return;
                }
                // Disconnects the connection of the running sync, which stops it.
                perforce.Disconnect();


            }
        }
        /// <summary>
        /// Carries the server errors, info lines and a change number; the number stays -1 when it
        /// is never set.
        /// </summary>
        public class CLAndErrorReportObject
        {
            public List<String> PerforceErrors { get; set; }
            public List<String> PerforceInfo { get; set; }
            public int CLNumber { get; set; }

            public CLAndErrorReportObject()
            {
                this.PerforceErrors = new List<String>();
                this.CLNumber = -1;
                this.PerforceInfo = new List<String>();
            }

            public CLAndErrorReportObject(List<string> _PerforceErrors, int _CLNumber)
            {
                this.PerforceErrors = _PerforceErrors;
                this.CLNumber = _CLNumber;
                this.PerforceInfo = new List<String>();
            }

            public CLAndErrorReportObject(List<string> _PerforceErrors, List<string> _PerforceInfo, int _CLNumber)
            {
                this.PerforceErrors = _PerforceErrors;
                this.CLNumber = _CLNumber;
                this.PerforceInfo = _PerforceInfo;
            }
        }
        public CLAndErrorReportObject CheckoutFiles(IList<string> fullpaths, string CLDescription)
        {
            CLAndErrorReportObject Return = new CLAndErrorReportObject();
            using (P4 perforce = new P4(PasswordLogin))
            {
                if (!EnsureConnection(perforce))
                {
                    return Return;
                }

                _editResults = null;

                try
                {
                    Boolean filesEdited = false;

                    Options opts = new Options();
                    opts.Clear();
                    opts.Add("-l", null);
                    opts.Add("-s", null);
                    opts.Add("pending", null);
                    opts.Add("-u", perforce.Username);
                    opts.Add("-c", perforce.ClientName);
                    // Pending changes of the current user and client, with full descriptions, are
                    // searched for one to reuse.
                    IList<Changelist> pendingChangeLists = perforce.Repository.GetChangelists(opts);


                    if (pendingChangeLists != null)
                    {
                        foreach (Changelist cl in pendingChangeLists)
                        {
                            // Uses a substring match, so the first pending change whose
                            // description contains the text is reused.
                            if (cl.Description.Contains(CLDescription))
                            {
                                this.EditFiles(fullpaths, cl.Id, true);
                                filesEdited = true;
                                break;
                            }
                        }


                        if (filesEdited == false)
                        {
                            int clNumber = this.CreateChangelist(CLDescription);
                            this.EditFiles(fullpaths, clNumber, true);
                            filesEdited = true;
                        }
                    }
                    else
                    {
                        int clNumber = this.CreateChangelist(CLDescription);
                        this.EditFiles(fullpaths, clNumber, true);
                        filesEdited = true;
                    }
                }
                catch (PerforceException e)
                {
        

                    RsMessageBox.Show(
                      e.Message.ToString(), "P4Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    System.Console.WriteLine(e.Message.ToString());

                }
                catch (Exception e)
                {
                    RsMessageBox.Show(
                      e.Message.ToString(), "P4Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    System.Console.WriteLine(e.Message.ToString());
                }
                
                var Errors = new List<P4ClientError>();
                // Reports the results of the edit, which EditFiles runs on its own connection; the
                // change query's results on this connection when no edit ran.
                P4CommandResult results = _editResults ?? perforce.Connection.LastResults;
                if (results.ErrorList != null)
                    Errors = results.ErrorList.ToList<P4ClientError>();
                InfoList Info = null;
                if (results.InfoOutput.Count > 0)
                    Info = results.InfoOutput;

                foreach (P4ClientError Error in Errors)
                {
                    if (!Return.PerforceErrors.Contains(Error.ErrorMessage))
                    {
                        Return.PerforceErrors.Add(Error.ErrorMessage);
                    }

                }
                if (Info != null)
                {
                    foreach (InfoLine Error in Info)
                    {
                        if (!Return.PerforceInfo.Contains(Error.Info))
                            Return.PerforceInfo.Add(Error.Info);
                    }
                }
            }
            return Return;
        }

        /// <summary>
        /// Adds the files that match the specified paths to source control into a
        /// specified change list.
        /// </summary>
        /// <param name="fullPaths">The paths the files to add to the change list.</param>
        /// <param name="changelistId">The changelist identifier.</param>
        public void AddFiles(IList<string> fullPaths, int changelistId)
        {
            using (P4 perforce = new P4(PasswordLogin))
            {
                if (!EnsureConnection(perforce))
                {
                    return;
                }

                Options options = new Options();
                Changelist changelist = perforce.Repository.GetChangelist(changelistId);
                if (changelist == null)
                {
                    string message = "Unable to find changelist with id {0}";
                    throw new PerforceException(message.FormatInvariant(changelistId));
                }

                options.Clear();
                options.Add("-c", changelist.Id.ToString());

                IList<FileSpec> fileSpecs = FileSpec.LocalSpecList(fullPaths);
                perforce.Client.AddFiles(fileSpecs, options);
            }
        }

        /// <summary>
        /// Gets a value indicating whether any of the specified files have any of the
        /// specified states.
        /// </summary>
        /// <param name="fullPaths">The paths of the files to check the state of.</param>
        /// <param name="actions">The actions to check should be set on any of the files.</param>
        /// <returns>
        /// True if any of the specified files have any of the specified states; otherwise,
        /// false.
        /// </returns>
        public bool AnyFilesWithState(IList<string> fullPaths, params PerforceFileAction[] actions)
        {
            using (P4 perforce = new P4(PasswordLogin, this.CommandTimeout))
            {
                EnsureConnection(perforce, true);
                IList<FileSpec> fileSpecs = FileSpec.LocalSpecList(fullPaths);
                IList<FileMetaData> data = perforce.Repository.GetFileMetaData(fileSpecs, (Options)null);
                foreach (FileMetaData fileData in data)
                {
                    foreach (PerforceFileAction action in actions)
                    {
                        // The cast assumes PerforceFileAction values line up with FileAction; an
                        // empty actions array always gives false.
                        if (fileData.Action == (FileAction)action)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Explicitly creates a new changelist.
        /// </summary>
        /// <param name="description">The description for the new changelist.</param>
        /// <returns>
        /// The changelist identifier of the newly created changelist.
        /// <c>0 (zero)</c> if perforce is not connected.
        /// </returns>
        public int CreateChangelist(string description)
        {
            using (P4 perforce = new P4(PasswordLogin, this.CommandTimeout))
            {
                if (!EnsureConnection(perforce))
                {
                    // Zero means no change was created because no connection was made.
                    return 0;
                }

                Changelist changeList = new Changelist();
                changeList.Description = description;
                perforce.InitialiseChangeList(changeList);
                changeList = perforce.Repository.CreateChangelist(changeList);
                return changeList.Id;
            }
        }

        /// <summary>
        /// Opens the files that match the specified paths for edit.
        /// </summary>
        /// <param name="fullPaths">The paths the files to open for edit.</param>
        /// <param name="description">The description that is added to the changelist.</param>
        public void EditFiles(IList<string> fullPaths, string description, bool add)
        {
            using (P4 perforce = new P4(PasswordLogin, this.CommandTimeout))
            {
                if (!EnsureConnection(perforce))
                {
                    return;
                }

                Options options = new Options();

                Changelist changeList = new Changelist();
                changeList.Description = description;
                perforce.InitialiseChangeList(changeList);
                // A new change is always created, even if one with the same description already
                // exists.
                changeList = perforce.Repository.CreateChangelist(changeList, options);

                options.Clear();
                options.Add("-c", changeList.Id.ToString());

                IList<FileSpec> fileSpecs = FileSpec.LocalSpecList(fullPaths);
                // Files are opened for edit and then reopened into the change, so files already
                // open elsewhere are moved into it.
                perforce.Client.EditFiles(fileSpecs, options);
                perforce.Client.ReopenFiles(fileSpecs, options);

                if (add)
                {
                    perforce.Client.AddFiles(fileSpecs, options);
                }

                options.Clear();
                options.Add("-l", null);
                options.Add("-s", null);
                options.Add("pending", null);
                options.Add("-u", perforce.Username);
                options.Add("-c", perforce.ClientName);
                IList<Changelist> pendingChangeLists = perforce.Repository.GetChangelists(options);

                foreach (Changelist cl in pendingChangeLists)
                {
                    // Deletes every pending change of this user and client whose trimmed
                    // description equals the one given. This can include the change created above,
                    // since the files were opened into it.
                    if (!string.Equals(cl.Description.Trim(), description))
                    {
                        continue;
                    }

                    perforce.Repository.DeleteChangelist(cl);
                }
            }
        }
        public IList<Changelist> GetChangesBetweenTwoCLsViaFileorFolder(IList<string> fullPaths,
            int ChangelistOne, int ChangelistTwo)
        {
            IList<Changelist> Output = new List<Changelist>();
            using (P4 perforce = new P4(PasswordLogin))
            {
                if (!EnsureConnection(perforce))
                {
                    return Output;
                }
                VersionSpec CLOne = new ChangelistIdVersion(ChangelistOne);
                VersionSpec CLTwo = new ChangelistIdVersion(ChangelistTwo);
                // All changes between the two numbers are listed for the first path only; an empty
                // list throws.
                ChangesCmdOptions opts = new ChangesCmdOptions(ChangesCmdFlags.IncludeIntegrations, null, 0, ChangeListStatus.Submitted);
                VersionRange range = new VersionRange(CLOne, CLTwo);
                FileSpec fspec = new FileSpec(new DepotPath(fullPaths.First()), null, null, range);
                Output = perforce.Repository.GetChangelists(opts, fspec);

                return Output;
            }
        }
        /// <summary>
        /// Opens the files that match the specified paths for edit into an existing changelist.
        /// </summary>
        /// <param name="fullPaths">The paths the files to open for edit.</param>
        /// <param name="changelistId">The changelist identifier.</param>
        public void EditFiles(IList<string> fullPaths, int changelistId, bool add)
        {
            using (P4 perforce = new P4(PasswordLogin))
            {
                if (!EnsureConnection(perforce))
                {
                    return;
                }

                Options options = new Options();
                Changelist changelist = perforce.Repository.GetChangelist(changelistId);
                if (changelist == null)
                {
                    string message = "Unable to find changelist with id {0}";
                    throw new PerforceException(message.FormatInvariant(changelistId));
                }

                options.Clear();
                options.Add("-c", changelist.Id.ToString());
                IList<FileSpec> fileSpecs = FileSpec.LocalSpecList(fullPaths);
                perforce.Client.EditFiles(fileSpecs, options);
                _editResults = perforce.Connection.LastResults;
                perforce.Client.ReopenFiles(fileSpecs, options);
                // Edit is called again after reopen, for files that were not yet open when the
                // first call was made.
                perforce.Client.EditFiles(fileSpecs, options);

                if (add)
                {
                    perforce.Client.AddFiles(fileSpecs, options);
                }

                options.Clear();
                options.Add("-l", null);
                options.Add("-s", "pending");
                options.Add("-u", perforce.Username);
                options.Add("-c", perforce.ClientName);
                IList<Changelist> pendingChangeLists = perforce.Repository.GetChangelists(options);
                // Changes are matched on the trimmed description against the untrimmed description
                // of the target change.
                String description = changelist.Description;

                foreach (Changelist cl in pendingChangeLists)
                {
                    if (!string.Equals(cl.Description.Trim(), description))
                    {
                        continue;
                    }
                    // This change list shows as being pending but it really isn't just yet
                    // delete it but only if its actually empty.
                    if (cl.Files.Count > 0 || cl.Shelved)
                    {
                        continue;
                    }

                    perforce.Repository.DeleteChangelist(cl);
                }
            }
        }

        /// <summary>
        /// Opens the files that match the specified paths for edit.
        /// </summary>
        /// <param name="fullPaths">The paths the files to open for edit.</param>
        public void EditFiles(IList<string> fullPaths)
        {
            using (P4 perforce = new P4(PasswordLogin, this.CommandTimeout))
            {
                if (!EnsureConnection(perforce))
                {
                    return;
                }

                IList<FileSpec> fileSpecs = FileSpec.LocalSpecList(fullPaths);
                perforce.Client.EditFiles(fileSpecs, null);
            }
        }

        /// <summary>
        /// Gets the list of files that are checked out that match a list of specified files
        /// from source control.
        /// </summary>
        /// <param name="fullPaths">The paths the files to check the status of.</param>
        /// <returns>A list of files that are checked out.</returns>
        public IList<string> GetCheckedOutFiles(IList<string> fullPaths)
        {
            using (P4 perforce = new P4(PasswordLogin, this.CommandTimeout))
            {
                EnsureConnection(perforce, true);
                IList<FileSpec> fileSpecs = FileSpec.LocalSpecList(fullPaths);
                IList<FileMetaData> data = perforce.Repository.GetFileMetaData(fileSpecs, (Options)null);

                IList<string> returnValues = new List<string>();
                foreach (FileMetaData fileData in data)
                {
                    // Only files open for edit are returned; files open for add or delete are left
                    // out.
                    if (fileData.Action == FileAction.Edit)
                    {
                        returnValues.Add(fileData.ClientPath.Path);
                    }
                }

                return returnValues;
            }
        }

        /// <summary>
        /// Retrieves the contents of the specified files at the head revision.
        /// </summary>
        /// <param name="fileSpecs">The specifications of the files to retrieve.</param>
        /// <returns>
        /// A dictionary of streams where the key is the file spec and the value is the
        /// stream that contains the file contents.
        /// </returns>
        public IDictionary<IPerforceFileSpec, Stream> GetFileContents(IList<IPerforceFileSpec> fileSpecs)
        {
            using (P4 perforce = new P4(PasswordLogin))
            {
                EnsureConnection(perforce, true);
                IList<FileSpec> specs = CreateFileSpecs(fileSpecs);
                IList<object> returnedData = perforce.Repository.GetFileContentsEx(specs, (Options)null);

                IDictionary<IPerforceFileSpec, Stream> returnValue =
                    new Dictionary<IPerforceFileSpec, Stream>(specs.Count);
                IPerforceFileSpec currentSpec = null;
                // GetFileContentsEx returns a flat list in which each FileSpec is followed by its
                // content, so the most recent spec is kept until the next one arrives.
                foreach (object data in returnedData)
                {
                    if (data is FileSpec)
                    {
                        FileSpec returnedFileSpec = (FileSpec)data;
                        if (returnedFileSpec.ClientPath != null)
                        {
                            // Matching is an exact string comparison against the caller's specs; a
                            // spec that matches none leaves currentSpec null and its content is
                            // skipped.
                            currentSpec = fileSpecs.FirstOrDefault(
                                item => item.ClientPath == returnedFileSpec.ClientPath.Path);
                        }
                        else if (returnedFileSpec.DepotPath != null)
                        {
                            currentSpec = fileSpecs.FirstOrDefault(
                                item => item.DepotPath == returnedFileSpec.DepotPath.Path);
                        }
                        else if (returnedFileSpec.LocalPath != null)
                        {
                            currentSpec = fileSpecs.FirstOrDefault(
                                item => item.LocalPath == returnedFileSpec.LocalPath.Path);
                        }
                        else
                        {
                            currentSpec = null;
                        }
                    }
                    else
                    {
                        if (currentSpec != null)
                        {
                            MemoryStream stream = new MemoryStream();
                            if (data is byte[])
                            {
                                byte[] byteArray = (byte[])data;
                                stream.Write(byteArray, 0, byteArray.Length);
                            }
                            else if (data is string)
                            {
                                // Text content is written with the StreamWriter's default
                                // encoding; the writer is only flushed and never disposed, so the
                                // stream stays open.
                                StreamWriter writer = new StreamWriter(stream);
                                writer.Write((string)data);
                                writer.Flush();
                            }
                            else
                            {
                                PerforceException ex = new PerforceException(
                                    "Unsupported data returned from the GetFileContentsEx() method.");
                                ex.Data.Add("DataType", data.GetType().FullName);
                                throw ex;
                            }

                            // Rewinds the stream so callers read from the start.
                            stream.Position = 0;
                            // Add throws when the same caller spec is matched twice.
                            returnValue.Add(currentSpec, stream);
                        }
                    }
                }

                return returnValue;
            }
        }

        /// <summary>
        /// Gets the state of specified files from source control.
        /// </summary>
        /// <param name="fullPaths">The paths the files to check the status of.</param>
        /// <returns>
        /// The file metadata for the specified files.
        /// </returns>
        public IList<IPerforceFileMetaData> GetFileMetaData(IList<string> fullPaths)
        {
            return GetFileMetaData(PerforceFileSpec.LocalSpecList(fullPaths));
        }

        /// <summary>
        /// Gets the state of specified files from source control.
        /// </summary>
        /// <param name="fileSpecs">The specifications of the files to get the state for.</param>
        /// <returns>
        /// The file metadata for the specified files.
        /// </returns>
        public IList<IPerforceFileMetaData> GetFileMetaData(IList<IPerforceFileSpec> fileSpecs)
        {
            using (P4 perforce = new P4(PasswordLogin))
            {
                EnsureConnection(perforce, true);
                IList<FileSpec> specs = CreateFileSpecs(fileSpecs);
                IList<FileMetaData> fileMetadata = GetFileMetaData(
                    perforce.Repository, (Options)null, specs.ToArray());

                IList<IPerforceFileMetaData> returnValues = new List<IPerforceFileMetaData>();
                if (fileMetadata != null)
                {
                    foreach (FileMetaData metaData in fileMetadata)
                    {
                        returnValues.Add(new PerforceFileMetadata(metaData));
                    }
                }

                return returnValues;
            }
        }

        /// <summary>
        /// Performs a integrate
        /// </summary>
        /// <param name="sourcePaths">The specifications of the files to integrate from.</param>
        /// <param name="destinationPaths">The specification of the files to integrate into.</param>
        public void integrate(IList<IPerforceFileSpec> sourcePaths, FileSpec destinationPaths)
        {

            using (P4 perforce = new P4(PasswordLogin, this.CommandTimeout))
            {
                EnsureConnection(perforce, true);

                IList<FileSpec> specs = CreateFileSpecs(sourcePaths);
                IntegrateFilesCmdFlags intRev = IntegrateFilesCmdFlags.None;
                intRev |= IntegrateFilesCmdFlags.Propagate;
                intRev |= IntegrateFilesCmdFlags.Replicate;
                // The change number -1 and max count 2000 are passed positionally, along with
                // fixed branch and parent names.
                Options IntegrationOptions = new Options(intRev, -1, 2000, sourcePaths.First().ToString(), "test", "parent");
                perforce.Client.IntegrateFiles(specs, destinationPaths, IntegrationOptions);

            }
        }

        public void Resolve(IList<IPerforceFileSpec> sourcePaths)
        {

            using (P4 perforce = new P4(PasswordLogin, this.CommandTimeout))
            {
                EnsureConnection(perforce, true);
                IList<FileSpec> specs = CreateFileSpecs(sourcePaths);
                Options ResolveOptions = new Options();
                // The force-resolve flag is added as "-f".
                ResolveOptions.Add("-f", null);
                perforce.Client.ResolveFiles(specs, ResolveOptions);

            }
        }
        public void Revert(IList<IPerforceFileSpec> sourcePaths)
        {

            using (P4 perforce = new P4(PasswordLogin, this.CommandTimeout))
            {
                EnsureConnection(perforce, true);
                IList<FileSpec> specs = CreateFileSpecs(sourcePaths);
                Options RevertOptions = new Options();

                perforce.Client.RevertFiles(specs, RevertOptions);

            }
        }
        /// <summary>
        /// Gets the latest revisions of the specified files from source control.
        /// </summary>
        /// <param name="fullPaths">The paths the files to get the latest revision of.</param>
        public void GetLatest(IList<string> fullPaths)
        {
            GetLatest(PerforceFileSpec.LocalSpecList(fullPaths));
        }

        public void CancelSync()
        {
            // Disconnects the connection of the running sync, which stops it; null when no sync
            // is running.
            P4 perforce = _syncConnection;
            if (perforce != null)
            {
                perforce.Disconnect();
            }
        }

        /// <summary>
        /// Gets the latest revisions of the specified files from source control.
        /// </summary>
        /// <param name="fileSpecs">The specifications of the files to get the latest revision of.</param>
        /// <param name="Force">Forces the sync</param>
        public CLAndErrorReportObject GetLatestWithOptionsAndReturnChangelistNumber(IList<IPerforceFileSpec> fileSpecs,
          bool Force = false,
          bool ReturnChangelist = false)
        {

            int ReturnInt = 0;
            var Errors = new List<P4ClientError>();
            var Info = new InfoList();
            var ErrorList = new List<string>();
            var InformationalList = new List<string>();

            
            using (P4 perforce = new P4(PasswordLogin, this.CommandTimeout))
            {
                // Runs with rethrow set, so a failed connect throws out of this method before the
                // try block is entered.
                EnsureConnection(perforce, true);
                if (perforce != null)
                {

                    try
                    {
                        this.EnsureConnection(perforce, true);
                        // A negative timeout is set on this connection only, so a long sync is not
                        // cut off by CommandTimeout.
                        perforce.Connection.CommandTimeout = TimeSpan.FromSeconds(-1);
                        _syncConnection = perforce;
                        SyncFilesCmdFlags flags = SyncFilesCmdFlags.None;
                        
                        
                        if (Force)
                        {
                            flags |= SyncFilesCmdFlags.Force;
                        }
                        
                        Options opts = new Options(flags, 0);
                        IList<FileSpec> specs = CreateFileSpecs(fileSpecs, VersionSpec.Head);
                        
                        perforce.Client.SyncFiles(specs, opts);

                        // A max count of 1 asks for only the newest submitted change touching the
                        // synced specs, which is reported as the changelist number.
                        ChangesCmdOptions ChangeListInformation = new ChangesCmdOptions(
                                ChangesCmdFlags.IncludeIntegrations,
                                null,
                                1,
                                ChangeListStatus.Submitted);
                        IList<Changelist> clOutput = perforce.Repository.GetChangelists(ChangeListInformation, specs.ToArray());
                        // First() throws when no submitted change matches; the catch below
                        // swallows it and the result keeps ReturnInt at 0.
                        ReturnInt = clOutput.First<Changelist>().Id;
                    }
                    catch (PerforceException e)
                    {
   
                        String Message = e.Message.ToString();
                    }
                    catch (Exception e)
                    {
    
                        String Message = e.Message.ToString();
                        // A P4Exception message is added here and may be added again from
                        // LastResults; the Contains checks below drop such duplicates.
                        if (e is P4Exception)
                        {
                            ErrorList.Add(e.Message);
                        }
                    }
                    finally
                    {
                        _syncConnection = null;
                    }

                }
                // Errors and info are read from the last command run on the connection, which is
                // the changes query when the sync succeeded rather than the sync itself.
                if (perforce.Connection.LastResults.ErrorList != null)
                    Errors = perforce.Connection.LastResults.ErrorList.ToList<P4ClientError>();
                if (perforce.Connection.LastResults.InfoOutput.Count > 0)
                    Info = perforce.Connection.LastResults.InfoOutput;
            }
            
            foreach (P4ClientError Error in Errors)
            {
                if (!ErrorList.Contains(Error.ErrorMessage))
                {
                    ErrorList.Add(Error.ErrorMessage);
                }

            }
            foreach (InfoLine Error in Info)
            {
                if (!InformationalList.Contains(Error.Info))
                    InformationalList.Add(Error.Info);
            }
            return new CLAndErrorReportObject(ErrorList, InformationalList, ReturnInt);
        }

        /// <summary>
        /// Gets the latest revisions of the specified files from source control.
        /// </summary>
        /// <param name="fileSpecs">The specifications of the files to get the latest revision of.</param>
        /// <param name="preview">
        /// A value indicating whether to only preview the operation and not actually complete it.
        /// </param>
        /// <returns>
        /// The file metadata for the specified files.
        /// </returns>
        public IList<IPerforceFileMetaData> GetLatest(IList<IPerforceFileSpec> fileSpecs, bool preview = false)
        {
            using (P4 perforce = new P4(PasswordLogin, this.CommandTimeout))
            {
                EnsureConnection(perforce, true);
                SyncFilesCmdFlags flags = SyncFilesCmdFlags.None;
                if (preview)
                {
                    flags |= SyncFilesCmdFlags.Preview;
                }

                Options opts = new Options(flags, 0);

                    IList<FileSpec> specs = CreateFileSpecs(fileSpecs);
                    IList<FileSpec> returnedData = perforce.Client.SyncFiles(specs, opts);

                    IList<IPerforceFileMetaData> returnValues = new List<IPerforceFileMetaData>();
                    // Each returned spec is cast to FileMetaData, and the cast throws if the
                    // library returns plain specs.
                    if (returnedData != null)
                    {
                        foreach (FileSpec fileSpec in returnedData)
                        {
                            FileMetaData data = (FileMetaData)fileSpec;
                            returnValues.Add(new PerforceFileMetadata(data));
                        }
                    }

                    return returnValues;
            }
        }
        public IList<IPerforceFileSpec> ConvertPathsToFilespec(String clientPath, String depothPath, String localPath)
        {
            IList<IPerforceFileSpec> returnPaths = new List<IPerforceFileSpec>();
            using (P4 perforce = new P4(PasswordLogin, this.CommandTimeout))
            {
                if (!EnsureConnection(perforce))
                {
                    return returnPaths;
                }
                returnPaths.Add(new PerforceFileSpec(clientPath, depothPath, localPath));

            }
            return returnPaths;
        }

        public IList<IPerforceFileSpec> GetLocalPathsFromDepotPathsAndReturnFileSpec(IList<string> depotPaths)
        {
            IList<IPerforceFileSpec> returnPaths = new List<IPerforceFileSpec>();
            using (P4 perforce = new P4(PasswordLogin, this.CommandTimeout))
            {
                if (!EnsureConnection(perforce))
                {
                    return returnPaths;
                }
                // Only the first entry is used, as depot, client and local path alike; the call
                // throws when the list is empty.
                returnPaths.Add(new PerforceFileSpec(depotPaths[0].ToString(), depotPaths[0].ToString(), depotPaths[0].ToString()));
            }

            return returnPaths;
        }
        public IList<String> GetLocalPathsFromDepotPaths(IList<string> depotPaths)
        {
            IList<String> returnPaths = new List<string>();
            // A single path containing a drive separator such as "C:\" is treated as already local
            // and returned unchanged; anything else is mapped through fstat.
            bool notWorkspacePath = true;
            if (depotPaths.Count == 1)
            {
                if (depotPaths[0].Contains(":\\") || depotPaths[0].Contains(":/"))
                {
                    notWorkspacePath = false;
                }
                else
                {
                    notWorkspacePath = true;
                }
            }
            else
            {
                notWorkspacePath = true;
            }
            if (notWorkspacePath)
            {
                using (P4 perforce = new P4(PasswordLogin, this.CommandTimeout))
                {
                    if (!EnsureConnection(perforce))
                    {
                        return returnPaths;
                    }
                    String[] DepotArray = new String[depotPaths.Count];
                    depotPaths.CopyTo(DepotArray, 0);
                    IList<FileSpec> specs = FileSpec.DepotSpecList(DepotArray);
                    IList<FileMetaData> fileData = perforce.Repository.GetFileMetaData(specs, new Options());
                    if (fileData != null)
                    {
                        foreach (FileMetaData depotData in fileData)
                        {
                            // LocalPath must be set on each record for this to work.
                            returnPaths.Add(depotData.LocalPath.Path);
                        }
                    }
                }
            }
            else
            {
                returnPaths.Add(depotPaths[0]);
            }
            return returnPaths;
        }
        public String GetClientPathsFromWorkspace(String WorkspacePath)
        {
            String returnPath = "";
            using (P4 perforce = new P4(PasswordLogin, this.CommandTimeout))
            {
                if (!EnsureConnection(perforce))
                {
                    ;
                }
                // This variable is built but never used; only the "/..." form below is mapped.
                PathSpec ps = new LocalPath(WorkspacePath + "\\");
                NoneRevision noneVersion = new NoneRevision();
                IList<FileSpec> withoutRevisions = new List<FileSpec>();
                IList<String> WorkspacePaths = new List<String>();
                WorkspacePaths.Add(WorkspacePath + "/...");
                withoutRevisions = FileSpec.LocalSpecList(WorkspacePaths);
                IList<FileSpec> withRevisions = perforce.Client.GetClientFileMappings(withoutRevisions);
                // Returns the client path of the first mapping; First() throws when nothing maps.
                returnPath = withRevisions.First<FileSpec>().ClientPath.Path;

            }

            return returnPath;
        }
        public IList<String> GetDepotPathsFromLocalPaths(IList<string> localPaths)
        {
            IList<String> returnPaths = new List<string>();
            using (P4 perforce = new P4(PasswordLogin, this.CommandTimeout))
            {
                if (!EnsureConnection(perforce))
                {
                    return returnPaths;
                }
                String[] DepotArray = new String[localPaths.Count];
                localPaths.CopyTo(DepotArray, 0);

                // The local paths are passed to DepotSpecList as they stand, and only one mapped
                // path is ever returned.
                IList<FileSpec> specs = FileSpec.DepotSpecList(DepotArray);
                IList<FileSpec> fileData = perforce.Client.GetClientFileMappings(specs);
                String addPath = "";
                // When the first and last mappings both contain "rage", ignoring case, the last
                // mapping is used; otherwise the first is.
                if (fileData.Last<FileSpec>().DepotPath.Path.ToLower().Contains("rage") && fileData.First<FileSpec>().DepotPath.Path.ToLower().Contains("rage"))
                {
                    addPath = fileData.Last<FileSpec>().DepotPath.Path;
                }
                else
                {
                    addPath = fileData.First<FileSpec>().DepotPath.Path;
                }
                returnPaths.Add(addPath);
            }
            return returnPaths;
        }
        /// <summary>
        /// Marks the specified files as deleted in source control.
        /// </summary>
        /// <param name="fullPaths">The paths the files to mark as deleted.</param>
        public void MarkForDelete(IList<string> fullPaths)
        {
            using (P4 perforce = new P4(PasswordLogin, this.CommandTimeout))
            {
                if (!EnsureConnection(perforce))
                {
                    return;
                }

                IList<FileSpec> fileSpecs = FileSpec.LocalSpecList(fullPaths);
                perforce.Client.DeleteFiles(fileSpecs, new Options());
            }
        }

        /// <summary>
        /// Moves the files that match the specified paths into a specified changelist.
        /// </summary>
        /// <param name="fullPaths">The paths the files to move into the changelist.</param>
        /// <param name="changelistId">The changelist identifier.</param>
        public void MoveFilesIntoChangelist(IList<string> fullPaths, int changelistId)
        {
            using (P4 perforce = new P4(PasswordLogin, this.CommandTimeout))
            {
                if (!EnsureConnection(perforce))
                {
                    return;
                }

                IList<FileSpec> fileSpecs = FileSpec.LocalSpecList(fullPaths);
                Options options = new Options();
                options.Add("-c", changelistId.ToString());
                perforce.Client.ReopenFiles(fileSpecs, options);
            }
        }

        /// <summary>
        /// Reverts the specified files back to their server copies.
        /// </summary>
        /// <param name="fullPaths">The paths the files to be revert.</param>
        public void RevertFiles(IList<string> fullPaths)
        {
            using (P4 perforce = new P4(PasswordLogin, this.CommandTimeout))
            {
                if (!EnsureConnection(perforce))
                {
                    return;
                }

                IList<FileSpec> fileSpecs = FileSpec.LocalSpecList(fullPaths);
                perforce.Client.RevertFiles(fileSpecs, new Options());
            }
        }

        /// <summary>
        /// Reverts the specified files if they are unmodified while leaving modified files
        /// checked out.
        /// </summary>
        /// <param name="fullPaths">The paths the files to be reverted.</param>
        public void RevertUnchangedFiles(IList<string> fullPaths)
        {
            using (P4 perforce = new P4(PasswordLogin, this.CommandTimeout))
            {
                if (!EnsureConnection(perforce))
                {
                    return;
                }

                Options options = new Options();
                // The "-a" option limits the revert to files that are open but unchanged.
                options.Add("-a", null);

                IList<FileSpec> fileSpecs = FileSpec.LocalSpecList(fullPaths);
                perforce.Client.RevertFiles(fileSpecs, options);
            }
        }

        /// <summary>
        /// Explicitly submits the change list with the specified identifier to source control.
        /// </summary>
        /// <param name="changelistId">The changelist identifier.</param>
        public void SubmitChangelist(int changelistId)
        {
            using (P4 perforce = new P4(PasswordLogin, this.CommandTimeout))
            {
                if (!EnsureConnection(perforce))
                {
                    return;
                }

                Changelist changelist = perforce.Repository.GetChangelist(changelistId);
                // GetChangelist may return null for an unknown id, and no check is made before
                // Submit.
                changelist.Submit((Options)null);
            }
        }

        /// <summary>
        /// Returns a disposable object that when disposed ensures that perforce exceptions
        /// are supressed with the scope of the returned object.
        /// </summary>
        /// <returns>
        /// A disposable object that when disposed ensures that perforce exceptions are
        /// supressed with the scope of the returned object.
        /// </returns>
        public IDisposable SuspendExceptionsScope()
        {
            return new SuspendExceptions(this);
        }

        /// <summary>
        /// Tries to delete the specified changelist but does nothing if the change list doesn't
        /// contain any files.
        /// </summary>
        /// <param name="changelistId">The changelist identifier.</param>
        public void TryToDeleteChangelist(int changelistId)
        {
            using (P4 perforce = new P4(PasswordLogin))
            {
                if (!EnsureConnection(perforce))
                {
                    return;
                }

                Changelist changelist = perforce.Repository.GetChangelist(changelistId);
                if (changelist == null)
                {
                    return;
                }

                // This change list shows as being pending but it really isn't just yet
                // delete it but only if its actually empty.
                if (changelist.Files.Count > 0 || changelist.Shelved)
                {
                    return;
                }

                perforce.Repository.DeleteChangelist(changelist);
            }
        }

        /// <summary>
        /// Converts the given file specs into Perforce FileSpec objects.
        /// </summary>
        /// <param name="fileSpecs">The file specs to convert.</param>
        /// <param name="versionSpec">The version spec to associate with the files specs.</param>
        /// <returns>The converted Perforce objects.</returns>
        private IList<FileSpec> CreateFileSpecs(IList<IPerforceFileSpec> fileSpecs, VersionSpec versionSpec)
        {
            if (fileSpecs == null || !fileSpecs.Any())
            {
                throw new PerforceException("No file specifications provided.");
            }

            IPerforceFileSpec spec = fileSpecs[0];
            // Only the first spec decides the kind; when it has all three paths set, every spec in
            // the list is converted.
            if (spec.DepotPath != null && spec.LocalPath != null && spec.ClientPath != null)
            {
                IList<FileSpec> specs = new List<FileSpec>();
                foreach (IPerforceFileSpec item in fileSpecs)
                {
                    spec = item;
                    String perfPath = "";
                    // Without "/...", a depot path containing a dot is treated as a single file and
                    // any other as a folder. For example, "//a/b" becomes "//a/b/..." while
                    // "//a/b.txt" stays as it is.
                    if (!spec.DepotPath.Contains("/..."))
                    {
                        if(spec.DepotPath.Contains("."))
                        {
                            perfPath = spec.DepotPath;
                        }
                        else
                        {
                            perfPath = spec.DepotPath + "/...";
                        }
                    }
                    else
                    {
                        perfPath = spec.DepotPath;
                    }

                    // The client and local paths always get "/..." appended, even when the depot path
                    // names a single file.
                    FileSpec fileSpec = new FileSpec(
                    new DepotPath(perfPath),
                    new ClientPath(spec.ClientPath + "/..."),
                    new LocalPath(spec.LocalPath + "/..."),
                    versionSpec);

                    specs.Add(fileSpec);
                }
                return specs;
            }
            else if (spec.DepotPath != null)
            {
                // The first spec decides which path kind is used for every item, so later items
                // lacking that path pass null.
                return FileSpec.DepotSpecList(fileSpecs.Select(item => item.DepotPath).ToArray());
            }
            else if (spec.LocalPath != null)
            {
                return FileSpec.LocalSpecList(fileSpecs.Select(item => item.LocalPath).ToArray());
            }
            else if (spec.ClientPath != null)
            {
                return FileSpec.ClientSpecList(fileSpecs.Select(item => item.ClientPath).ToArray());
            }
            else
            {
                throw new PerforceException("Depot, local and client paths not set.");
            }
        }

        /// <summary>
        /// Converts the given file specs into Perforce FileSpec objects.
        /// </summary>
        /// <param name="fileSpecs">The file specs to convert.</param>
        /// <returns>The converted Perforce objects.</returns>
        private IList<FileSpec> CreateFileSpecs(IList<IPerforceFileSpec> fileSpecs)
        {
            if (fileSpecs == null || !fileSpecs.Any())
            {
                throw new PerforceException("No file specifications provided.");
            }

            IPerforceFileSpec spec = fileSpecs[0];
            // As in the overload above, the first spec decides the kind; when it has all three
            // paths set, every spec in the list becomes a head-revision spec.
            if (spec.DepotPath != null && spec.LocalPath != null && spec.ClientPath != null)
            {
                IList<FileSpec> specs = new List<FileSpec>();
                foreach (IPerforceFileSpec item in fileSpecs)
                {
                    FileSpec fileSpec = new FileSpec(
                    new DepotPath(item.DepotPath),
                    new ClientPath(item.ClientPath),
                    new LocalPath(item.LocalPath),
                    VersionSpec.Head);

                    specs.Add(fileSpec);
                }
                return specs;
            }
            else if (spec.DepotPath != null)
            {
                return FileSpec.DepotSpecList(fileSpecs.Select(item => item.DepotPath).ToArray());
            }
            else if (spec.LocalPath != null)
            {
                return FileSpec.LocalSpecList(fileSpecs.Select(item => item.LocalPath).ToArray());
            }
            else if (spec.ClientPath != null)
            {
                return FileSpec.ClientSpecList(fileSpecs.Select(item => item.ClientPath).ToArray());
            }
            else
            {
                throw new PerforceException("Depot, local and client paths not set.");
            }
        }

        /// <summary>
        /// Ensure that we have a connection to the specified
        /// perforce server before doing anything.
        /// </summary>
        /// <param name="perforceObject">The P4 object to connect.</param>
        /// <param name="rethrow">A value indicating whether connection errors are rethrown.</param>
        /// <returns>True if connected; otherwise, false.</returns>
        private bool EnsureConnection(P4 perforceObject, bool rethrow = false)
        {
            // An already connected object is not reconnected, and a false from Connect is returned
            // as is without throwing.
            bool connectresult = perforceObject.Connected;
            if (!connectresult)
            {
                try
                {
                    connectresult = perforceObject.Connect();
                }
                catch (PerforceException e)
                {
                    if (rethrow)
                    {
                        // "throw e" resets the stack trace to this frame.
                        throw e;
                    }
                    return false;
                }
                catch (Exception ex)
                {
                    if (rethrow)
                    {
                        throw ex;
                    }
                    return false;
                }

            }
            return connectresult;

        }

        /// <summary>
        /// Helper method that gets the file meta data for a combination of path
        /// types (local, depot, client).
        /// </summary>
        /// <param name="repository">The Perforce repository to get the meta data from.</param>
        /// <param name="options">The options that relate with this perforce operation.</param>
        /// <param name="filespecs">The files paths to get the meta data for.</param>
        /// <returns>The file meta data.</returns>
        private IList<FileMetaData> GetFileMetaData(
            Repository repository, Options options, params FileSpec[] filespecs)
        {
            // Runs fstat directly so depot, local and client specs can be mixed in one call; the
            // specs are escaped before being handed to the command.
            string[] fsarray = FileSpec.ToEscapedStrings(filespecs);
            P4Command cmd = new P4Command(repository, "fstat", true, fsarray);
            P4CommandResult results = cmd.Run(options);
            if (!results.Success)
            {
                foreach (P4ClientError error in results.ErrorList)
                {
                    // Errors below P4Exception.MinThrowLevel are tolerated, so inside a suspend
                    // scope a failed fstat falls through and returns whatever tagged output was
                    // produced.
                    if (error.SeverityLevel >= P4Exception.MinThrowLevel)
                    {
                        throw new P4Exception(results.ErrorList);
                    }
                }
            }

            // Returns null, not an empty list, when fstat yields no records; callers must check
            // for null before iterating.
            if (results.TaggedOutput == null || results.TaggedOutput.Count <= 0)
            {
                return null;
            }

            IList<FileMetaData> metaData = new List<FileMetaData>();
            foreach (TaggedObject record in results.TaggedOutput)
            {
                FileMetaData data = new FileMetaData();
                data.FromFstatCmdTaggedData(record);
                metaData.Add(data);
            }

            return metaData;
        }

        /// <summary>
        /// Does an attempt to login with the specified credentials.
        /// </summary>
        /// <param name="e">The perforce login attempt credentials.</param>
        /// <returns>True if the login is successful; otherwise, false.</returns>
        private bool LoginAttempt(PerforceLoginAttemptData e)
        {
            // Try and login.
            try
            {
                e.PerforceObject.Login(e.Password);

                // Check the login status.
                P4CommandResult result =
                    e.PerforceObject.Run(P4CommandOp.Login, new string[] { "-s" });
                return result.Success;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Asks the user to enter their password and tries to connect with that just
        /// entered password.
        /// </summary>
        /// <param name="p4">The P4 object that we are trying to login to.</param>
        /// <returns>True if the login is successful; otherwise false.</returns>
        private bool PasswordLogin(P4 p4)
        {
            RsPerforceLoginWindow window = new RsPerforceLoginWindow();
            window.Port = p4.Port.Uri;
            window.Client = p4.ClientName;
            window.Username = p4.Username;
            window.LoginDelegate = new PerforceLoginAttemptDelegate(this.LoginAttempt);
            window.PerforceObject = p4;
            // ShowDialog returns a nullable bool, and Value throws if the dialog returns null.
            return window.ShowDialog().Value;
        }

        #region Classes

        #region PerforceFileMetadata Class

        /// <summary>
        /// Represents the Perforce specific version of a Perforce file metadata object.
        /// </summary>
        private class PerforceFileMetadata : IPerforceFileMetaData
        {
            #region Fields

            /// <summary>
            /// The private perforce file metadata object this object (poorly) wraps.
            /// </summary>
            private FileMetaData _metadata;

            #endregion

            #region Constructor

            /// <summary>
            /// Initializes a new instance of the <see cref="PerforceFileMetadata"/> class.
            /// </summary>
            /// <param name="metadata">The private perforce file metadata object.</param>
            public PerforceFileMetadata(FileMetaData metadata)
            {
                _metadata = metadata;
            }
            #endregion
            #region Properties

            public PerforceFileAction Action
            {
                get { return (PerforceFileAction)_metadata.Action; }
            }

            public int Change
            {
                get { return _metadata.Change; }
            }

            public string ClientPath
            {
                get { return _metadata.ClientPath.Path; }
            }

            public string DepotPath
            {
                get { return _metadata.DepotPath.Path; }
            }

            public int HaveRevision
            {
                get { return _metadata.HaveRev; }
            }

            public PerforceFileAction HeadAction
            {
                get { return (PerforceFileAction)_metadata.HeadAction; }
            }

            public int HeadRevision
            {
                get { return _metadata.HeadRev; }
            }

            public DateTime HeadTime
            {
                get { return _metadata.HeadTime; }
            }

            public bool IsInClient
            {
                get { return _metadata.IsInClient; }
            }

            public bool IsInDepot
            {
                get { return _metadata.IsInDepot; }
            }

            public bool IsMapped
            {
                get { return _metadata.IsMapped; }
            }

            public string LocalPath
            {
                get { return _metadata.LocalPath.Path; }
            }

            public IList<PerforceFileAction> OtherActions
            {
                get 
                {
                    IList<PerforceFileAction> result = new List<PerforceFileAction>();
                    if (_metadata.OtherActions == null)
                    {
                        return result;
                    }

                    foreach (FileAction action in _metadata.OtherActions)
                    {
                        // Relies on PerforceFileAction sharing FileAction's numeric values.
                        result.Add((PerforceFileAction)action);
                    }

                    return result;
                }
            }

            public bool OtherLock
            {
                get { return _metadata.OtherLock; }
            }

            #endregion
        }

        #endregion

        #region SuspendExceptions Class

        /// <summary>
        /// Represents a disposable object that when disposed ensures that perforce exceptions
        /// are supressed with the scope of the returned object.
        /// </summary>
        private class SuspendExceptions : DisposableObject
        {
            #region Field

            /// <summary>
            /// The service that has spawned this object.
            /// </summary>
            private PerforceService _service;

            #endregion

            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="SuspendExceptions"/> class.
            /// </summary>
            /// <param name="service">The service that has spawned this object.</param>
            public SuspendExceptions(PerforceService service)
            {
                // Only the outermost scope raises the threshold; nested scopes just bump the
                // count, so disposing an inner scope leaves suppression in place.
                if (service._suppressExceptionCount == 0)
                {
                    // While any suspend scope is open, the threshold is raised above every real
                    // severity so no P4 call throws on errors. It is process-wide, so it also
                    // affects other service instances and threads for as long as the count stays
                    // above zero.
                    P4Exception.MinThrowLevel = (ErrorSeverity)9999;
                }

                _service = service;
                service._suppressExceptionCount++;
            }

            #endregion

            #region Methods

            /// <summary>
            /// Called when the object is being disposed, used to free all managed resources.
            /// </summary>
            protected override void DisposeManagedResources()
            {
                base.DisposeManagedResources();
                // Each scope must be disposed exactly once; the count returning to zero is the
                // only point where normal throwing is restored.
                _service._suppressExceptionCount--;
                if (_service._suppressExceptionCount == 0)
                {
                    // Restores E_FAILED as the threshold rather than any value it held before the
                    // first scope was opened.
                    P4Exception.MinThrowLevel = ErrorSeverity.E_FAILED;
                }
            }

            #endregion
        }

        #endregion

        #endregion
    } // LORVIVIO.Editor.Controls.Perforce.PerforceService {Class}
} // LORVIVIO.Editor.Controls.Perforce {Namespace}
