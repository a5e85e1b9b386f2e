using System;
using System.Collections.Generic;
using System.IO;
using LORVIVIO.SourceControl.Perforce;
using P4API;
using Xunit;

namespace LORVIVIO.Tests.SourceControlPerforce
{
    /// <summary>
    /// Tests that change the process environment or working directory run alone.
    /// </summary>
    [CollectionDefinition("Perforce depot", DisableParallelization = true)]
    public class PerforceDepotCollection
    {
    }

    /// <summary>
    /// A temporary depot folder (the connection's port) with a user who has a password and a ticket, and a
    /// workspace "tools_ws" mapping //depot/... that has config.xml submitted in change 1.
    /// </summary>
    internal sealed class StandInDepot : IDisposable
    {
        public const String User = "builder";
        public const String Password = "p4pass";
        public const String Client = "tools_ws";

        private readonly String m_folder;
        private readonly Dictionary<String, String> m_savedEnvironment = new Dictionary<String, String>();

        public String Port { get; private set; }
        public String WorkspaceRoot { get; private set; }
        public String ConfigFile { get; private set; }

        public StandInDepot()
        {
            m_folder = Path.Combine(Path.GetTempPath(), "p4depot_" + Guid.NewGuid().ToString("N"));
            this.Port = Path.Combine(m_folder, "server");
            Directory.CreateDirectory(this.Port);
            using (P4 p4 = new P4 { Port = this.Port, User = User, Client = Client })
            {
                p4.Connect(Password);
                P4Form user = p4.Fetch_Form("user");
                user["Password"] = Password;
                p4.Save_Form(user);
                p4.Login(Password);
            }
            this.WorkspaceRoot = CreateWorkspace(Client);
            this.ConfigFile = Path.Combine(this.WorkspaceRoot, "config.xml");
            File.WriteAllText(this.ConfigFile, "<config />");
            using (P4 p4 = Connect(Client))
            {
                p4.Run("add", this.ConfigFile);
                p4.Run("submit", "-d", "Tools config.");
            }
        }

        /// <summary>
        /// Creates a workspace rooted in the depot's temporary folder; extra view lines follow //depot/....
        /// </summary>
        public String CreateWorkspace(String name, params String[] extraView)
        {
            String root = Path.Combine(m_folder, name);
            Directory.CreateDirectory(root);
            using (P4 p4 = new P4 { Port = this.Port, User = User, Client = name })
            {
                P4Form client = p4.Fetch_Form("client", name);
                client["Root"] = root;
                List<String> view = new List<String> { String.Format("//depot/... //{0}/...", name) };
                foreach (String line in extraView)
                    view.Add(String.Format(line, name));
                client.ArrayFields["View"] = view.ToArray();
                p4.Save_Form(client);
            }
            return root;
        }

        /// <summary>
        /// A connection of 006's P4 class, logged in with the password.
        /// </summary>
        public P4 Connect(String client)
        {
            P4 p4 = new P4 { Port = this.Port, User = User, Client = client };
            p4.Connect(Password);
            return p4;
        }

        /// <summary>
        /// Points P4PORT, P4USER, P4CLIENT and RS_TOOLSROOT at this depot and its workspace, as the first
        /// commit's NUnit fixtures expect; Dispose restores them.
        /// </summary>
        public void SetToolsEnvironment()
        {
            SetVariable("P4PORT", this.Port);
            SetVariable("P4USER", User);
            SetVariable("P4CLIENT", Client);
            SetVariable("P4CONFIG", null);
            SetVariable("RS_TOOLSROOT", this.WorkspaceRoot);
        }

        private void SetVariable(String name, String value)
        {
            if (!m_savedEnvironment.ContainsKey(name))
                m_savedEnvironment[name] = Environment.GetEnvironmentVariable(name);
            Environment.SetEnvironmentVariable(name, value);
        }

        public void Dispose()
        {
            foreach (KeyValuePair<String, String> variable in m_savedEnvironment)
                Environment.SetEnvironmentVariable(variable.Key, variable.Value);
            try
            {
                Directory.Delete(m_folder, true);
            }
            catch (IOException)
            {
                // Left for the system to clean up.
            }
        }
    }
}
