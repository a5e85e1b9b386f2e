/*
 * Runs MotionbuilderLauncherCore end to end inside a per-test scratch directory. The constructor
 * creates that directory and puts the repository's bin folder first on PATH. WriteConfiguration
 * writes a launcher configuration there, and Run presets the analytics registry values, attaches a
 * MemoryTarget to a new log and runs the core with Perforce and RPC off. The tests assert on the
 * captured log lines, which include what the launched program prints about its arguments,
 * environment and licence checkout. Dispose puts PATH back and deletes the scratch directory,
 * while one test checks the ConfigurationFile round trip on its own.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using LORVIVIO.Base;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Targets;
using LORVIVIO.TechArt.Launcher;
using LORVIVIO.TechArt.Launcher.Motionbuilder;
using Microsoft.Win32;
using Xunit;

namespace LORVIVIO.Tests.TechArtLauncherMotionbuilder
{
    /// <summary>
    /// The MotionBuilder launcher core (with the Autodesk core under it) run on a launcher
    /// configuration made here, Perforce and RPC off: it starts the MotionBuilder stand-in from
    /// bin/ with the licence settings, and the stand-in asks the licence server stand-in, which
    /// refuses, so the host stops behind its licence check.
    /// </summary>
    [Collection("LogFactory")]
    public class MotionbuilderLauncherCoreTests : IDisposable
    {
        /// <summary>
        /// Every GetService call returns null, so the launcher gets no services at all from this
        /// provider.
        /// </summary>
        private sealed class NoServices : ITypedServiceProvider
        {
            public TService GetService<TService>() where TService : class
            {
                return null;
            }
        }

        /// <summary>
        /// xUnit makes a new class instance for each test, so the GUID gives every test its own
        /// scratch folder.
        /// </summary>
        private readonly String _dir;
        private readonly String _binDir;
        /// <summary>
        /// PATH as it was before the constructor changed it. Environment variables are
        /// process-wide, so Dispose must restore it.
        /// </summary>
        private readonly String _savedPath;

        public MotionbuilderLauncherCoreTests()
        {
            // The "N" format writes the GUID as 32 hex digits with no hyphens, which keeps the
            // folder name free of separators.
            _dir = Path.Combine(Path.GetTempPath(), "154-scratch-" + Guid.NewGuid().ToString("N"));
            // config/user is created up front because the profile's UserConfigurationPath points
            // there and the tests write application settings files into it.
            Directory.CreateDirectory(Path.Combine(_dir, "config", "user"));
            // The stand-ins are built to bin/ beside LORVIVIO.sln; the PowerShell one is found on PATH.
            DirectoryInfo repo = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // This walks up from the test's base directory until it finds a folder holding
            // LORVIVIO.sln. The loop has no other stop: if no such folder exists, Parent
            // eventually gives null and the next pass throws.
            while (!File.Exists(Path.Combine(repo.FullName, "LORVIVIO.sln")))
                repo = repo.Parent;
            _binDir = Path.Combine(repo.FullName, "bin");
            _savedPath = Environment.GetEnvironmentVariable("PATH");
            // Putting bin first on PATH means its programs are found ahead of any same-named ones
            // later on PATH.
            Environment.SetEnvironmentVariable("PATH", _binDir + Path.PathSeparator + _savedPath);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("PATH", _savedPath);
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// A launcher configuration with one profile, one major build (with the product key given)
        /// and one minor build naming the licence server. The database password is not Base64, so
        /// the launcher runs without its session database.
        /// </summary>
        private String WriteConfiguration(String productKey, String licenceServer)
        {
            // Type names in this configuration write their namespace with "__" between the parts,
            // and ns supplies that prefix for every Autodesk type attribute below.
            const String ns = "LORVIVIO__TechArt__Launcher__Autodesk__";
            // Values are joined into the XML as raw text, so the paths must hold no characters
            // that XML reserves. When productKey is null, the AdlmProductKey element is left out
            // entirely, which is what the missing-key test relies on. The minor build's
            // LicenseServerOverride carries the licenceServer string as given.
            String xml =
                "<LORVIVIO__TechArt__Launcher__Configuration type=\"LORVIVIO__TechArt__Launcher__Configuration\">" +
                "<DbPassword>-</DbPassword><ActiveProfileId>animation</ActiveProfileId>" +
                "<Build type=\"" + ns + "AutodeskConfigurationBuild\">" +
                "<RootDirectoryPath>" + _binDir + "</RootDirectoryPath><WorkingDirectoryPath>" + _dir + "</WorkingDirectoryPath>" +
                "<ExecutableFilePath>" + Path.Combine(_binDir, "motionbuilder.exe") + "</ExecutableFilePath>" +
                "<AdlmSettingsFilePath>" + Path.Combine(_dir, "adlm.xml") + "</AdlmSettingsFilePath>" +
                "<AdlmSharedDirectoryPath>" + Path.Combine(_dir, "adlm") + "</AdlmSharedDirectoryPath>" +
                "<AdlmAppDataDirectoryPath>" + Path.Combine(_dir, "appdata") + "</AdlmAppDataDirectoryPath></Build>" +
                "<BuildMajorList><Item type=\"" + ns + "AutodeskConfigurationBuildMajor\"><Id>2022</Id>" +
                (productKey == null ? "" : "<AdlmProductKey>" + productKey + "</AdlmProductKey>") +
                "<BuildMinorList><Item type=\"" + ns + "AutodeskConfigurationBuildMinor\"><Id>1</Id><FriendlyName>Update 1</FriendlyName>" +
                "<LicenseServerOverride>" + licenceServer + "</LicenseServerOverride></Item></BuildMinorList></Item></BuildMajorList>" +
                "<ProfileList><Item type=\"" + ns + "AutodeskConfigurationProfile\"><Id>animation</Id>" +
                "<ActiveBuildMajorId>2022</ActiveBuildMajorId><ActiveBuildMinorId>1</ActiveBuildMinorId>" +
                "<UserConfigurationPath>" + Path.Combine(_dir, "config", "user") + "</UserConfigurationPath>" +
                "<PropertyOverrideList><Item>Application|Display|Width|1920</Item></PropertyOverrideList>" +
                "</Item></ProfileList></LORVIVIO__TechArt__Launcher__Configuration>";
            // The file is written as config.meta in the scratch folder. Run passes this path as
            // ConfigurationFilePathOverride.
            String path = Path.Combine(_dir, "config.meta");
            File.WriteAllText(path, xml);
            return path;
        }

        /// <summary>
        /// The Autodesk analytics settings as the launcher leaves them, so that it finds nothing
        /// to change: changing them runs "cmd.exe /C reg ..." elevated, which this machine lacks.
        /// </summary>
        private static void PresetAnalyticsSettings()
        {
            using (RegistryKey user = Registry.CurrentUser.CreateSubKey(@"Software\Autodesk\MC3"))
            using (RegistryKey machine = Registry.LocalMachine.CreateSubKey(@"Software\Autodesk\MC3"))
            {
                // The ten opt-in, participation and reminder values under the user's MC3 key are
                // all set to DWORD 0.
                foreach (String name in new[] { "ADAOptIn", "MC3OptIn", "MC3OptInBeta", "MC3OptInPreview", "MC3ParticipationType",
                    "MC3ParticipationTypeBeta", "MC3ParticipationTypePreview", "NotificationRemindOn", "NotificationRemindOnBeta", "NotificationRemindOnPreview" })
                    user.SetValue(name, 0, RegistryValueKind.DWord);
                // The two re-prompted flags are the only user values set to 1.
                user.SetValue("ADARePrompted", 1, RegistryValueKind.DWord);
                user.SetValue("MC3RePrompted", 1, RegistryValueKind.DWord);
                // The two machine-wide MC3 values are set to DWORD 0.
                machine.SetValue("HKLMADAOptIn", 0, RegistryValueKind.DWord);
                machine.SetValue("MC3Enabled", 0, RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// Each run presets the registry again and builds a fresh "launcher" log. The target is
        /// attached before the launch so every message from it is captured. useLocalLicence is
        /// false unless a test passes true, and only the local-licence test does.
        /// </summary>
        private LaunchResult Run(String configurationPath, MemoryTarget target, bool useLocalLicence = false)
        {
            PresetAnalyticsSettings();
            Log log = new Log("launcher");
            log.AttachTarget(target);
            LauncherParameters parameters = new LauncherParameters(log, new NoServices())
            {
                ConfigurationFilePathOverride = configurationPath,
                NativeCommandLineArguments = "Batch batch",
                PerforceEnabled = false,
                RpcEnabled = false,
                WaitForWindow = false,
                UseLocalLicence = useLocalLicence,
            };
            return new MotionbuilderLauncherCore().Run(parameters);
        }

        [Fact]
        public void StartsMotionbuilderWithNetworkLicenceSettingsAndTheHostIsRefused()
        {
            // Listening on port 0 lets the OS choose a free loopback port. The listener is stopped
            // at once so the licence server can bind that same port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // The check is for the Mono.Runtime type. Under Mono the server executable is started
            // through "mono", with its quoted path before the port argument. Otherwise the
            // executable runs directly with the port as its only argument.
            bool mono = Type.GetType("Mono.Runtime") != null;
            String server = Path.Combine(_binDir, "FlexLMServer.exe");
            // Redirecting standard output requires UseShellExecute to be false.
            ProcessStartInfo info = new ProcessStartInfo(mono ? "mono" : server, (mono ? "\"" + server + "\" " : "") + port)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            using (Process licenceServer = Process.Start(info))
            {
                try
                {
                    // Reading the first output line blocks until the server reports it is
                    // listening, so the launch below does not race the server's start-up.
                    Assert.StartsWith("Licence server listening", licenceServer.StandardOutput.ReadLine());
                    MemoryTarget target = new MemoryTarget();

                    LaunchResult result = this.Run(this.WriteConfiguration("727N1", port + "@127.0.0.1"), target);

                    String[] messages = target.Messages.Select(m => m.Message).ToArray();
                    // The launch itself reports Success even though the host fails. The host's
                    // failure exit shows up only as a logged message.
                    Assert.Equal(LaunchResult.Success, result);
                    Assert.Contains("motionbuilder stand-in: [-verbosepython] [-batch]", messages);
                    Assert.Contains("MOTIONBUILDER_LICENSE=727N1", messages);
                    Assert.Contains("MOTIONBUILDER_LICENSE_METHOD=network", messages);
                    Assert.Contains("ADSKFLEX_LICENSE_FILE=" + port + "@127.0.0.1", messages);
                    // StartsWith is used because only the beginning of the checkout-failure line
                    // is fixed here.
                    Assert.Contains(messages, m => m.StartsWith("License checkout failed for MOTIONBUILDER (727N1): " + port + "@127.0.0.1: DENIED"));
                    Assert.Contains("Motionbuilder returned a failure exit code (which suggests a crash or process termination).", messages);
                    // The profile's override was written to this machine's application settings file.
                    String settings = Path.Combine(_dir, "config", "user", Environment.MachineName.ToUpper() + ".APPLICATION.txt");
                    Assert.Contains("1920", File.ReadAllText(settings));
                }
                finally
                {
                    // The server is killed in finally so it does not outlive a failed assertion.
                    licenceServer.Kill();
                }
            }
        }

        /// <summary>
        /// With -use_local_licence the host is started standalone and refuses the local licence,
        /// even where the local licence file it names holds the product key.
        /// </summary>
        [Fact]
        public void StartsMotionbuilderWithLocalLicenceAndTheHostIsRefused()
        {
            // The local licence file holds the product key on one line. Its path is passed to the
            // process through ADSKFLEX_LOCAL_LICENSE, which is process-wide and so is cleared in
            // finally.
            String licenceFile = Path.Combine(_dir, "local.lic");
            File.WriteAllText(licenceFile, "727N1" + Environment.NewLine);
            Environment.SetEnvironmentVariable("ADSKFLEX_LOCAL_LICENSE", licenceFile);
            try
            {
                MemoryTarget target = new MemoryTarget();

                LaunchResult result = this.Run(this.WriteConfiguration("727N1", "1@127.0.0.1"), target, true);

                String[] messages = target.Messages.Select(m => m.Message).ToArray();
                Assert.Equal(LaunchResult.Success, result);
                Assert.Contains("MOTIONBUILDER_LICENSE_METHOD=standalone", messages);
                Assert.Contains(messages, m => m.StartsWith("License checkout failed for MOTIONBUILDER (727N1): local licences are refused"));
                // The absence of "License checked out." confirms the refusal even though the file
                // holds the matching key.
                Assert.DoesNotContain("License checked out.", messages);
                Assert.Contains("Motionbuilder returned a failure exit code (which suggests a crash or process termination).", messages);
            }
            finally
            {
                // Setting a variable to null removes it from the process environment.
                Environment.SetEnvironmentVariable("ADSKFLEX_LOCAL_LICENSE", null);
            }
        }

        /// <summary>
        /// A user configuration file read and written back: a section name may hold a hyphen or a
        /// zero, and a value holding bracketed text stays a value.
        /// </summary>
        [Fact]
        public void ConfigurationFileKeepsHyphenatedSectionsAndBracketedValues()
        {
            String path = Path.Combine(_dir, "config", "user", "HOST.APPLICATION.txt");
            // The input uses "\n" line endings and three sections, one with a hyphen and a zero in
            // its name. It also has a value containing "[x]".
            File.WriteAllText(path, "[Application]\nWidth = 1920\n[Audio-Device0]\nName = Out\n[Python]\nPath = C:\\[x]\\lib\nMode = 1\n");

            ConfigurationFile file = new ConfigurationFile();
            file.Load(path);
            file.Save(path);

            // After one load and save, the file gains a "Config File Version 1" header and a blank
            // line, plus a blank line after each section. The Python keys come out as Mode then
            // Path, the reverse of their input order. The bracketed path survives as a value, not
            // as a section header.
            Assert.Equal(new[] { "Config File Version 1", "", "[Application]", "Width = 1920", "", "[Audio-Device0]", "Name = Out", "",
                "[Python]", "Mode = 1", "Path = C:\\[x]\\lib", "" }, File.ReadAllLines(path));
        }

        [Fact]
        public void MajorBuildWithoutProductKeyStopsBeforeTheHostStarts()
        {
            MemoryTarget target = new MemoryTarget();

            LaunchResult result = this.Run(this.WriteConfiguration(null, "1@127.0.0.1"), target);

            String[] messages = target.Messages.Select(m => m.Message).ToArray();
            Assert.Equal(LaunchResult.Failure, result);
            Assert.Contains("AdlmProductKey is not set for major build with Id [2022]", messages);
            Assert.DoesNotContain(messages, m => m.StartsWith("motionbuilder stand-in"));
        }
    }
}
