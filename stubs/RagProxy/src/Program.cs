// Stand-in for the game and its RAG proxy: the program that runs them until it is stopped.
using System;
using System.Threading;

namespace RagProxy
{
    /// <summary>
    /// RagProxy.exe [--HostAddress a] [--ProxyPort p] [--ServicesPort p] [--RestPort p]
    /// [--Platform name] [--ExecutableName name] [--BuildConfig name]: serves one game until
    /// Ctrl+C.
    /// </summary>
    public static class Program
    {
        public static Int32 Main(String[] args)
        {
            RagProxySettings settings;
            try
            {
                settings = RagProxySettings.Load(args);
            }
            catch (Exception ex) when (ex is ArgumentException || ex is FormatException)
            {
                Console.Error.WriteLine(ex.Message);
                return (1);
            }

            using (RagProxyHost host = new RagProxyHost(settings))
            {
                Console.WriteLine("RAG proxy at {0} (proxy port {1}), game {2} ({3} {4}) on port {5}, REST on port {6}.",
                    settings.HostAddress, settings.ProxyPort, settings.ExecutableName, settings.Platform,
                    settings.BuildConfig, settings.ServicesPort, settings.RestPort);

                ManualResetEvent stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
                Console.WriteLine("Stopping; {0} console command(s) received.", host.Game.Commands.Count);
            }
            return (0);
        }
    }
}
