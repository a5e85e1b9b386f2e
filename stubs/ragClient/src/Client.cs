// Stand-in for ragClient.Client of the engine's legacy RAG client library: the one connection of this process to
// the game's RAG, its console and its bank manager.
using System;
using System.Collections.Generic;
using ragCore;
using ragWidgets;

namespace ragClient
{
    /// <summary>
    /// The process's RAG connection: SetupConnection opens it and CloseConnections closes it. No game
    /// sends its widget banks to this stand-in, so the bank manager finds no widgets.
    /// </summary>
    public static class Client
    {
        private static readonly ClientContext s_Context = new ClientContext();
        private static readonly BankManager s_BankManager = new BankManager();

        /// <summary>
        /// Whether only the console is connected, without the widget banks.
        /// </summary>
        public static Boolean ConsoleOnly { get; set; }

        public static ClientContext Context
        {
            get { return s_Context; }
        }

        public static BankManager BM
        {
            get { return s_BankManager; }
        }

        public static void SetupConnection()
        {
            s_Context.Console.Connected = true;
        }

        public static void CloseConnections()
        {
            s_Context.Console.Connected = false;
        }
    }

    /// <summary>
    /// The parts of the connection.
    /// </summary>
    public class ClientContext
    {
        private readonly RemoteConsole m_Console = new RemoteConsole();

        public RemoteConsole Console
        {
            get { return m_Console; }
        }
    }

    /// <summary>
    /// The game's console, connected between SetupConnection and CloseConnections.
    /// </summary>
    public class RemoteConsole
    {
        internal Boolean Connected { get; set; }

        public Boolean IsConnected()
        {
            return Connected;
        }
    }

    /// <summary>
    /// The game's widget banks.
    /// </summary>
    public class BankManager
    {
        private readonly List<Widget> m_Banks = new List<Widget>();

        /// <summary>
        /// The first widget at path ("Bank/Group/Widget", or "\Bank\Group\Widget"); null when there
        /// is none.
        /// </summary>
        public Widget FindFirstWidgetFromPath(String path)
        {
            List<Widget> found = WidgetGroupBase.FindWidgetsFromPath(null, m_Banks, path);
            return ((found == null || found.Count == 0) ? null : found[0]);
        }
    }
}
