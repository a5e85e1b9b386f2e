// Stand-in for the spec classes of the P4API.NET client library (Perforce.P4): client workspaces, changelists
// and file metadata read from tagged output, and spec forms written as text.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using P4API;

namespace Perforce.P4
{
    /// <summary>
    /// Spec form text ("Field:\tvalue", multi-line fields indented under "Field:") to and from the form
    /// records of the depot engine.
    /// </summary>
    internal static class SpecForm
    {
        public static P4Form Parse(String command, String text)
        {
            P4Form form = new P4Form(command);
            String field = null;
            List<String> lines = new List<String>();
            // A line that is not indented ends the field before it; the closing ":" ends the last one.
            foreach (String raw in text.Replace("\r", "").Split('\n').Concat(new[] { ":" }))
            {
                if (raw.StartsWith("#"))
                    continue;
                bool indented = raw.StartsWith("\t") || raw.StartsWith(" ");
                if (null != field && (indented || raw.Trim().Length == 0))
                {
                    if (raw.Trim().Length > 0)
                        lines.Add(raw.Trim());
                    continue;
                }
                if (null != field)
                {
                    if ("View" == field || "Files" == field)
                        form.ArrayFields[field] = lines.ToArray();
                    else
                        form.Fields[field] = String.Join("\n", lines);
                }
                field = null;
                lines = new List<String>();
                int colon = raw.IndexOf(':');
                if (colon > 0)
                {
                    field = raw.Substring(0, colon);
                    String value = raw.Substring(colon + 1).Trim();
                    if (value.Length > 0)
                        lines.Add(value);
                }
            }
            return form;
        }
    }

    /// <summary>
    /// A client workspace spec.
    /// </summary>
    public class Client
    {
        public String Name { get; set; }
        public String OwnerName { get; set; }
        public String Host { get; set; }
        public String Root { get; set; }
        public String Description { get; set; }
        public IList<String> ViewMap { get; set; }

        /// <summary>
        /// The connection the client's file commands run on; set when it connects.
        /// </summary>
        internal Connection Connection { get; set; }

        public Client()
        {
            this.ViewMap = new List<String>();
        }

        /// <summary>
        /// Reads the spec from its form text.
        /// </summary>
        public bool Parse(String spec, ServerTimeInfo timeInfo = null)
        {
            // The timeInfo argument is ignored in this stub, and only the Client, Owner, Host,
            // Root, Description and View fields are read, whereas the P4API.NET Client also reads
            // fields such as Options, SubmitOptions, LineEnd, AltRoots and Stream.
            P4Form form = SpecForm.Parse("client", spec);
            this.FromSpec(form);
            return !String.IsNullOrEmpty(this.Name);
        }

        internal void FromSpec(P4Record record)
        {
            String value;
            String[] view;
            this.Name = record.Fields.TryGetValue("Client", out value) ? value : this.Name;
            this.OwnerName = record.Fields.TryGetValue("Owner", out value) ? value : null;
            this.Host = record.Fields.TryGetValue("Host", out value) ? value : null;
            this.Root = record.Fields.TryGetValue("Root", out value) ? value : null;
            this.Description = record.Fields.TryGetValue("Description", out value) ? value : null;
            this.ViewMap = record.ArrayFields.TryGetValue("View", out view) ? view.ToList() : new List<String>();
        }

        /// <summary>
        /// Reads the spec from client -o output ("View0", "View1", ... for the view lines).
        /// </summary>
        internal void FromTagged(TaggedObject obj)
        {
            P4Record record = new P4Record();
            foreach (KeyValuePair<String, String> field in obj.Where(f => !f.Key.StartsWith("View")))
                record.Fields[field.Key] = field.Value;
            record.ArrayFields["View"] = obj.Where(f => f.Key.StartsWith("View")).OrderBy(f => int.Parse(f.Key.Substring(4)))
                .Select(f => f.Value).ToArray();
            this.FromSpec(record);
        }

        #region File commands
        public IList<FileSpec> AddFiles(IList<FileSpec> files, Options options) { return this.Run("add", options, files); }
        public IList<FileSpec> EditFiles(IList<FileSpec> files, Options options) { return this.Run("edit", options, files); }
        public IList<FileSpec> DeleteFiles(IList<FileSpec> files, Options options) { return this.Run("delete", options, files); }
        public IList<FileSpec> ReopenFiles(IList<FileSpec> files, Options options) { return this.Run("reopen", options, files); }
        public IList<FileSpec> RevertFiles(IList<FileSpec> files, Options options) { return this.Run("revert", options, files); }
        public IList<FileSpec> SyncFiles(IList<FileSpec> files, Options options) { return this.Run("sync", options, files); }
        public IList<FileSpec> ResolveFiles(IList<FileSpec> files, Options options) { return this.Run("resolve", options, files); }

        /// <summary>
        /// Integrates the source files into the target.
        /// </summary>
        public IList<FileSpec> IntegrateFiles(IList<FileSpec> sources, FileSpec target, Options options)
        {
            return this.Run("integrate", options, sources.Concat(new[] { target }).ToList());
        }

        /// <summary>
        /// The depot, client and local paths the client view gives the files (where).
        /// </summary>
        public IList<FileSpec> GetClientFileMappings(IList<FileSpec> files)
        {
            P4CommandResult result = new P4Command(this.Connection, "where", true, FileSpec.ToEscapedStrings(files)).Run();
            return (result.TaggedOutput ?? new TaggedObjectList()).Select(o => new FileSpec(new DepotPath(o["depotFile"]), new ClientPath(o["clientFile"]),
                new LocalPath(o["path"]), null)).ToList();
        }

        /// <summary>
        /// Runs a file command; the files it reports, with their paths and revision, as metadata.
        /// </summary>
        private IList<FileSpec> Run(String command, Options options, IList<FileSpec> files)
        {
            P4CommandResult result = new P4Command(this.Connection, command, true, FileSpec.ToEscapedStrings(files)).Run(options);
            return (result.TaggedOutput ?? new TaggedObjectList()).Select(o =>
            {
                FileMetaData data = new FileMetaData();
                data.FromFstatCmdTaggedData(o);
                String rev;
                if (o.TryGetValue("rev", out rev) || o.TryGetValue("workRev", out rev))
                    data.Version = new Revision(int.Parse(rev));
                return (FileSpec)data;
            }).ToList();
        }
        #endregion // File commands

        internal P4Form ToForm()
        {
            P4Form form = new P4Form("client");
            form.Fields["Client"] = this.Name;
            if (null != this.OwnerName) form.Fields["Owner"] = this.OwnerName;
            if (null != this.Host) form.Fields["Host"] = this.Host;
            if (null != this.Root) form.Fields["Root"] = this.Root;
            if (null != this.Description) form.Fields["Description"] = this.Description;
            form.ArrayFields["View"] = this.ViewMap.ToArray();
            return form;
        }
    }

    /// <summary>
    /// Metadata of a depot file, as fstat gives it.
    /// </summary>
    public class FileMetaData : FileSpec
    {
        public bool IsMapped { get; set; }
        public bool IsInClient { get; set; }
        public bool IsInDepot { get; set; }
        public bool OtherLock { get; set; }
        public DateTime HeadTime { get; set; }
        public FileAction HeadAction { get; set; }
        public String HeadType { get; set; }
        public int HeadRev { get; set; }
        public int HeadChange { get; set; }
        public int HaveRev { get; set; }
        public FileAction Action { get; set; }
        public int Change { get; set; }
        public long FileSize { get; set; }
        public String Digest { get; set; }
        public List<FileAction> OtherActions { get; set; }

        public FileMetaData()
        {
            this.OtherActions = new List<FileAction>();
        }

        /// <summary>
        /// Reads the fields of one fstat record.
        /// </summary>
        public void FromFstatCmdTaggedData(TaggedObject obj, ServerTimeInfo timeInfo = null)
        {
            String value;
            int number;
            long size;
            if (obj.TryGetValue("depotFile", out value)) this.DepotPath = new DepotPath(PathSpec.UnescapePath(value));
            if (obj.TryGetValue("clientFile", out value))
            {
                this.LocalPath = new LocalPath(PathSpec.UnescapePath(value));
                this.ClientPath = new ClientPath(PathSpec.UnescapePath(value));
            }
            this.IsMapped = obj.ContainsKey("isMapped");
            this.HeadAction = EnumText.Action(obj.TryGetValue("headAction", out value) ? value : null);
            this.HeadType = obj.TryGetValue("headType", out value) ? value : null;
            this.HeadRev = (obj.TryGetValue("headRev", out value) && int.TryParse(value, out number)) ? number : -1;
            this.HeadChange = (obj.TryGetValue("headChange", out value) && int.TryParse(value, out number)) ? number : -1;
            this.HaveRev = (obj.TryGetValue("haveRev", out value) && int.TryParse(value, out number)) ? number : -1;
            this.Action = EnumText.Action(obj.TryGetValue("action", out value) ? value : null);
            this.Change = (obj.TryGetValue("change", out value) && int.TryParse(value, out number)) ? number : 0;
            this.FileSize = (obj.TryGetValue("fileSize", out value) && long.TryParse(value, out size)) ? size : -1;
            this.Digest = obj.TryGetValue("digest", out value) ? value : null;
            if (obj.TryGetValue("headTime", out value) && long.TryParse(value, out size))
                this.HeadTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(size).ToLocalTime();
            this.IsInClient = this.HaveRev > 0;
            this.IsInDepot = this.HeadRev > 0;
            this.OtherLock = obj.ContainsKey("otherLock");
            this.OtherActions = obj.Where(f => f.Key.StartsWith("otherAction")).OrderBy(f => f.Key, StringComparer.Ordinal)
                .Select(f => EnumText.Action(f.Value)).ToList();
        }
    }

    /// <summary>
    /// A changelist with the files it holds, as change and describe give it.
    /// </summary>
    public class Changelist
    {
        public int Id { get; set; }
        public String Description { get; set; }
        public String OwnerName { get; set; }
        public String ClientId { get; set; }
        public bool Pending { get; set; }
        public bool Shelved { get; set; }
        public DateTime ModifiedDate { get; set; }
        public IList<FileMetaData> Files { get; set; }

        /// <summary>
        /// The connection the changelist was read on.
        /// </summary>
        internal Connection Connection { get; set; }

        /// <summary>
        /// Submits the pending changelist.
        /// </summary>
        public void Submit(Options options)
        {
            // This stub returns nothing, whereas Submit in P4API.NET's Changelist returns the
            // submit results.
            new P4Command(this.Connection, "submit", true, "-c", this.Id.ToString()).Run(options);
        }

        public Changelist()
        {
            this.Files = new List<FileMetaData>();
        }

        /// <summary>
        /// The spec form (the input of change -i); a changelist not yet saved is "new".
        /// </summary>
        public override String ToString()
        {
            // This stub writes only the Change, Client, User and Description fields, whereas
            // P4API.NET's form also carries fields such as Status, Jobs and Files, so this form
            // lists none of the changelist's files.
            StringBuilder form = new StringBuilder();
            form.AppendFormat("Change:\t{0}\n\n", (this.Id > 0) ? this.Id.ToString() : "new");
            if (null != this.ClientId) form.AppendFormat("Client:\t{0}\n\n", this.ClientId);
            if (null != this.OwnerName) form.AppendFormat("User:\t{0}\n\n", this.OwnerName);
            form.AppendFormat("Description:\n\t{0}\n\n", (this.Description ?? "").Replace("\n", "\n\t"));
            return form.ToString();
        }

        /// <summary>
        /// Reads a changes, change -o or describe record ("change"/"Change", "desc"/"Description",
        /// "depotFile0", "rev0", "action0", ...).
        /// </summary>
        public void FromChangeCmdTaggedOutput(TaggedObject obj, ServerTimeInfo timeInfo = null)
        {
            String value;
            int number;
            long time;
            this.Id = ((obj.TryGetValue("change", out value) || obj.TryGetValue("Change", out value)) && int.TryParse(value, out number)) ? number : -1;
            this.Description = (obj.TryGetValue("desc", out value) || obj.TryGetValue("Description", out value)) ? value : null;
            this.OwnerName = (obj.TryGetValue("user", out value) || obj.TryGetValue("User", out value)) ? value : null;
            this.ClientId = (obj.TryGetValue("client", out value) || obj.TryGetValue("Client", out value)) ? value : null;
            this.Pending = (obj.TryGetValue("status", out value) || obj.TryGetValue("Status", out value)) && "submitted" != value;
            this.Shelved = obj.ContainsKey("shelved");
            if (obj.TryGetValue("time", out value) && long.TryParse(value, out time))
                this.ModifiedDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(time).ToLocalTime();
            this.Files = new List<FileMetaData>();
            for (int n = 0; obj.TryGetValue("depotFile" + n, out value); n++)
            {
                FileMetaData file = new FileMetaData { DepotPath = new DepotPath(value) };
                file.HeadRev = (obj.TryGetValue("rev" + n, out value) && int.TryParse(value, out number)) ? number : -1;
                file.Action = EnumText.Action(obj.TryGetValue("action" + n, out value) ? value : null);
                file.HeadAction = file.Action;
                file.HeadType = obj.TryGetValue("type" + n, out value) ? value : null;
                file.Digest = obj.TryGetValue("digest" + n, out value) ? value : null;
                file.Change = this.Id;
                this.Files.Add(file);
            }
        }
    }
}

namespace Perforce.P4
{
    /// <summary>
    /// A file's resolve record; the project only passes these on.
    /// </summary>
    public class FileResolveRecord
    {
    }
}
