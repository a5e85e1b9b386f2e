// Stand-in for the repository class of the P4API.NET client library (Perforce.P4): the server with its
// connection, and the spec and metadata queries the project makes, run against the local server folder.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Perforce.P4
{
    public class Repository : IDisposable
    {
        public Server Server { get; private set; }
        public Connection Connection { get; private set; }

        public Repository(Server server)
        {
            this.Server = server;
            this.Connection = new Connection(server);
        }

        /// <summary>
        /// The client spec (client -o).
        /// </summary>
        public Client GetClient(String name, Options options)
        {
            P4CommandResult result = new P4Command(this.Connection, "client", true, name).Run(options);
            Client client = new Client { Name = name };
            client.FromTagged(result.TaggedOutput[0]);
            return client;
        }

        /// <summary>
        /// Saves the client spec (client -i) and returns it as saved.
        /// </summary>
        public Client CreateClient(Client client)
        {
            this.Connection.EnsureConnected();
            P4API.P4UnParsedRecordSet set = this.Connection.Engine.Save_Form(client.ToForm());
            if (set.HasErrors())
                throw new P4Exception(set.Errors.Select(e => new P4ClientError(ErrorSeverity.E_FAILED, e)).ToList());
            return GetClient(client.Name, new ClientCmdOptions(ClientCmdFlags.Output, null, null, 0));
        }

        /// <summary>
        /// Client specs the clients command lists.
        /// </summary>
        public IList<Client> GetClients(Options options)
        {
            P4CommandResult result = new P4Command(this.Connection, "clients", true).Run(options);
            return (result.TaggedOutput ?? new TaggedObjectList()).Select(o => new Client { Name = o.ContainsKey("client") ? o["client"] : null }).ToList();
        }

        /// <summary>
        /// fstat of the files.
        /// </summary>
        public IList<FileMetaData> GetFileMetaData(Options options, params FileSpec[] files)
        {
            P4CommandResult result = new P4Command(this.Connection, "fstat", true, FileSpec.ToEscapedStrings(files)).Run(options);
            return (result.TaggedOutput ?? new TaggedObjectList()).Select(o =>
            {
                FileMetaData data = new FileMetaData();
                data.FromFstatCmdTaggedData(o);
                return data;
            }).ToList();
        }

        /// <summary>
        /// The changelist with its files (describe -s).
        /// </summary>
        public Changelist GetChangelist(int changelistId, Options options = null)
        {
            P4CommandResult result = new P4Command(this.Connection, "describe", true, "-s", changelistId.ToString()).Run(options);
            Changelist changelist = new Changelist { Connection = this.Connection };
            changelist.FromChangeCmdTaggedOutput(result.TaggedOutput.First());
            return changelist;
        }

        /// <summary>
        /// The changelists the changes command lists, each with its files.
        /// </summary>
        public IList<Changelist> GetChangelists(Options options, params FileSpec[] files)
        {
            P4CommandResult result = new P4Command(this.Connection, "changes", true, FileSpec.ToStrings(files)).Run(options);
            return (result.TaggedOutput ?? new TaggedObjectList()).Select(o => this.GetChangelist(int.Parse(o["change"]))).ToList();
        }

        /// <summary>
        /// Saves a new pending changelist (change -i) and returns it as saved.
        /// </summary>
        public Changelist CreateChangelist(Changelist changelist, Options options = null)
        {
            P4Command command = new P4Command(this.Connection, "change", true, "-i");
            command.DataSet = String.Format("Change: new\nClient: {0}\nUser: {1}\nStatus: new\nDescription:\n\t{2}\n",
                changelist.ClientId ?? this.Connection.Client.Name, changelist.OwnerName ?? this.Connection.UserName,
                (changelist.Description ?? "").Replace("\n", "\n\t"));
            P4CommandResult result = command.Run(options);
            String created = result.InfoOutput.Select(i => i.Message).First(m => m.StartsWith("Change "));
            return this.GetChangelist(int.Parse(created.Split(' ')[1]));
        }

        /// <summary>
        /// Deletes the pending changelist (change -d).
        /// </summary>
        public void DeleteChangelist(Changelist changelist, Options options = null)
        {
            new P4Command(this.Connection, "change", true, "-d", changelist.Id.ToString()).Run(options);
        }

        /// <summary>
        /// fstat of the files.
        /// </summary>
        public IList<FileMetaData> GetFileMetaData(IList<FileSpec> files, Options options)
        {
            return this.GetFileMetaData(options, files.ToArray());
        }

        /// <summary>
        /// Each file's spec followed by its content at the version given (print).
        /// </summary>
        public IList<object> GetFileContentsEx(IList<FileSpec> files, Options options)
        {
            List<object> contents = new List<object>();
            foreach (FileSpec file in files)
            {
                P4CommandResult result = new P4Command(this.Connection, "print", true, FileSpec.ToEscapedStrings(new[] { file })).Run(options);
                contents.Add(new FileSpec(new DepotPath(result.TaggedOutput[0]["depotFile"]), file.Version));
                contents.Add(String.Join(Environment.NewLine, result.InfoOutput.Select(i => i.Message)));
            }
            return contents;
        }

        public void Dispose()
        {
            this.Connection.Dispose();
        }
    }
}
