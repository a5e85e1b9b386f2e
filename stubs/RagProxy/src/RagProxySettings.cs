// Stand-in for the game and its RAG proxy: where the stand-in listens and how its one game describes itself.
using System;
using System.Configuration;
using System.Net;

namespace RagProxy
{
    /// <summary>
    /// The stand-in's settings: read from the program's appSettings, each overridable on the
    /// command line as --key value (e.g. --HostAddress 127.0.0.2).
    /// </summary>
    public class RagProxySettings
    {
        public IPAddress HostAddress { get; set; } = IPAddress.Loopback;
        public Int32 ProxyPort { get; set; } = 15050;
        public Int32 ServicesPort { get; set; } = 15051;
        public Int32 RestPort { get; set; } = 7890;
        public String Platform { get; set; } = "Win64";
        public String ExecutableName { get; set; } = "game_win64_beta.exe";
        public String BuildConfig { get; set; } = "Beta";

        /// <summary>
        /// The settings in appSettings, then those given in args.
        /// </summary>
        public static RagProxySettings Load(String[] args)
        {
            RagProxySettings settings = new RagProxySettings();
            foreach (String key in ConfigurationManager.AppSettings.AllKeys)
            {
                settings.Set(key, ConfigurationManager.AppSettings[key]);
            }
            for (Int32 i = 0; i < args.Length; i++)
            {
                if (!args[i].StartsWith("--") || i + 1 == args.Length)
                {
                    throw new ArgumentException(String.Format("Expected --setting value, found '{0}'.", args[i]));
                }
                settings.Set(args[i].Substring(2), args[++i]);
            }
            return (settings);
        }

        private void Set(String key, String value)
        {
            switch (key.ToLowerInvariant())
            {
                case "hostaddress":
                    HostAddress = IPAddress.Parse(value);
                    if (!IPAddress.IsLoopback(HostAddress))
                    {
                        throw new ArgumentException("The stand-in listens on a loopback address only.");
                    }
                    break;
                case "proxyport": ProxyPort = Int32.Parse(value); break;
                case "servicesport": ServicesPort = Int32.Parse(value); break;
                case "restport": RestPort = Int32.Parse(value); break;
                case "platform": Platform = value; break;
                case "executablename": ExecutableName = value; break;
                case "buildconfig": BuildConfig = value; break;
                default: throw new ArgumentException(String.Format("Unknown setting '{0}'.", key));
            }
        }
    }
}
