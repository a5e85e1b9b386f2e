// Stand-in for the native configParser views (ConfigCoreView, ConfigExportView, ConfigGameView). The game view
// reads the tools configuration file config.xml under RS_TOOLSROOT, and the content tree from the file it names;
// the core view reads the same file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

// Each native struct's slot (m_Object) is written through pointers by NativeHandle, never by assignment.
#pragma warning disable 0649

namespace configParser
{
    /// <summary>Core tools view. The game view owns one; the managed wrapper may also construct its own.</summary>
    public unsafe struct ConfigCoreView
    {
        internal IntPtr m_Object;

        /// <summary>The addresses that get mailed log errors, separated by ';'; null when none are set.</summary>
        public sbyte* GetLogMailAddresses()
        {
            string value = NativeHandle.Get<ConfigDocument>(m_Object).GetString("logging", "mailaddresses", false);
            return value == null ? null : NativeHandle.Str(value);
        }
    }

    /// <summary>Export view: the "export" section of the tools configuration (unset limits read as 0).</summary>
    public struct ConfigExportView
    {
        internal IntPtr m_Object;

        private ConfigDocument Data { get { return NativeHandle.Get<ConfigDocument>(m_Object); } }

        public float GetBoundDrawableDistanceRatio()
        {
            string value = Data.GetString("export", "bounddrawabledistanceratio", false);
            return String.IsNullOrEmpty(value) ? 0.0f : Single.Parse(value, CultureInfo.InvariantCulture);
        }
        public int GetDrawableCountLimit() { return (int)Data.GetUInt("export", "drawablecountlimit"); }
        public int GetTxdCountLimit() { return (int)Data.GetUInt("export", "txdcountlimit"); }
    }

    /// <summary>Game view: the project's settings and its content tree.</summary>
    public unsafe struct ConfigGameView
    {
        internal IntPtr m_Object;

        private GameViewData Data { get { return NativeHandle.Get<GameViewData>(m_Object); } }

        public ContentModel* GetContentTree() { return Data.Content.Native; }
        public ConfigCoreView* GetCoreView() { return Data.CoreView; }
        public bool Save() { return Data.Save(); }

        public uint GetBugstarPort() { return Data.GetUInt("bugstar", "port"); }
        public uint GetStatisticsPort() { return Data.GetUInt("statistics", "port"); }
        public bool GetStatisticsUseHttps() { return Data.GetBool("statistics", "https"); }
        public void SetUserFlags(uint flags) { Data.Set("user", "flags", flags); }
        public uint GetPseudoMask() { return Data.GetUInt("user", "pseudomask"); }
        public bool GetUseP4Integration() { return Data.GetBool("perforce", "integration"); }
        public void SetUseP4Integration(bool value) { Data.Set("perforce", "integration", value); }
        public bool GetUseXoreaxXGE() { return Data.GetBool("xge", "enabled"); }
        public void SetUseXoreaxXGE(bool value) { Data.Set("xge", "enabled", value); }
        public uint GetMaxVariant() { return Data.GetUInt("dcc", "maxvariant"); }
        public void SetMaxVariant(uint value) { Data.Set("dcc", "maxvariant", value); }
        public bool GetLogToStdOut() { return Data.GetBool("logging", "stdout"); }
        public void SetLogToStdOut(bool value) { Data.Set("logging", "stdout", value); }
        public int GetLogLevel() { return (int)Data.GetUInt("logging", "level"); }
        public void SetLogLevel(int value) { Data.Set("logging", "level", value); }
        public bool GetLogTrace() { return Data.GetBool("logging", "trace"); }
        public void SetLogTrace(bool value) { Data.Set("logging", "trace", value); }
        public bool GetLogMailErrors() { return Data.GetBool("logging", "mailerrors"); }
        public void SetLogMailErrors(bool value) { Data.Set("logging", "mailerrors", value); }
        public uint GetLogMailServerPort() { return Data.GetUInt("logging", "mailport"); }
        public bool HasLevelsProperty() { return Data.GetBool("project", "levels"); }
        public bool IsEpisodicProject() { return Data.GetBool("project", "episodic"); }

        public sbyte* GetBranch() { return Str("project", "branch", false); }
        public sbyte* GetBugstarServer() { return Str("bugstar", "server", false); }
        public sbyte* GetBugstarRestService() { return Str("bugstar", "restservice", false); }
        public sbyte* GetBugstarAttachmentService() { return Str("bugstar", "attachmentservice", false); }
        public sbyte* GetUserEmailAddress() { return Str("user", "email", false); }
        public sbyte* GetLogMailServerHost() { return Str("logging", "mailhost", false); }
        public sbyte* GetAssetsDir() { return Str("paths", "assets", true); }
        public sbyte* GetExportDir() { return Str("paths", "export", true); }
        public sbyte* GetProcessedDir() { return Str("paths", "processed", true); }
        public sbyte* GetBuildDir() { return Str("paths", "build", true); }
        public sbyte* GetCommonDir() { return Str("paths", "common", true); }
        public sbyte* GetToolsBinDir() { return Str("paths", "toolsbin", true); }
        public sbyte* GetToolsTempDir() { return Str("paths", "toolstemp", true); }

        /// <summary>The number of build targets of the branch.</summary>
        public int GetTargetCount(sbyte* branch) { return Data.Targets(new string(branch)).Count; }

        /// <summary>The build target of the branch at index: its platform name, data directory and enabled flag.</summary>
        public void GetTarget(sbyte* branch, int index, sbyte** name, sbyte** directory, bool* enabled)
        {
            XElement target = Data.Targets(new string(branch))[index];
            *name = NativeHandle.Str((string)target.Attribute("name"));
            *directory = NativeHandle.Str(Data.FullPath((string)target.Attribute("directory") ?? String.Empty));
            *enabled = (bool?)target.Attribute("enabled") ?? true;
        }

        private sbyte* Str(string section, string setting, bool path)
        {
            string value = Data.GetString(section, setting, path);
            return value == null ? null : NativeHandle.Str(value);
        }
    }

    /// <summary>
    /// The settings document config.xml under RS_TOOLSROOT: one element per section, one attribute per setting.
    /// Paths are relative to RS_TOOLSROOT.
    /// </summary>
    internal class ConfigDocument
    {
        public const string ConfigFilename = "config.xml";

        public readonly string Root;
        public readonly string Filename;
        public readonly XDocument Document;

        public ConfigDocument()
        {
            Root = Environment.GetEnvironmentVariable("RS_TOOLSROOT");
            if (String.IsNullOrEmpty(Root))
                throw new InvalidOperationException("RS_TOOLSROOT is not set; the tools configuration cannot be found.");
            Filename = Path.Combine(Root, ConfigFilename);
            Document = XDocument.Load(Filename);
        }

        protected XElement Element(string section)
        {
            XElement element = Document.Root.Element(section);
            if (element == null)
            {
                element = new XElement(section);
                Document.Root.Add(element);
            }
            return element;
        }

        public string FullPath(string path)
        {
            return Path.GetFullPath(Path.Combine(Root, path));
        }

        /// <summary>The setting's text (a full path, for a path); null when it is not set.</summary>
        public string GetString(string section, string setting, bool path)
        {
            string value = (string)Element(section).Attribute(setting);
            return (value == null || !path) ? value : FullPath(value);
        }

        public uint GetUInt(string section, string setting)
        {
            string value = (string)Element(section).Attribute(setting);
            return String.IsNullOrEmpty(value) ? 0u : UInt32.Parse(value, CultureInfo.InvariantCulture);
        }

        public bool GetBool(string section, string setting)
        {
            string value = (string)Element(section).Attribute(setting);
            return !String.IsNullOrEmpty(value) && Boolean.Parse(value);
        }

        public void Set(string section, string setting, object value)
        {
            Element(section).SetAttributeValue(setting,
                value is bool ? ((bool)value ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        public bool Save()
        {
            try
            {
                Document.Save(Filename);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// What a game view holds: the settings document, the core view (over the same document) and the content
    /// tree read from the file that project/@content names.
    /// </summary>
    internal sealed unsafe class GameViewData : ConfigDocument
    {
        public readonly ContentModelData Content;
        public readonly ConfigCoreView* CoreView;

        public GameViewData()
        {
            string contentFile = (string)Element("project").Attribute("content") ?? "content.xml";
            Content = new ContentModelData(Path.Combine(Root, contentFile), GetString("paths", "export", true) ?? Root);
            CoreView = (ConfigCoreView*)NativeHandle.New(this);
        }

        /// <summary>The target elements of the branch (targets elements whose branch attribute names it).</summary>
        public List<XElement> Targets(string branch)
        {
            return Document.Root.Elements("targets")
                .Where(t => String.Equals((string)t.Attribute("branch"), branch, StringComparison.OrdinalIgnoreCase))
                .SelectMany(t => t.Elements("target")).ToList();
        }

        public void Release()
        {
            Content.Release();
            NativeHandle.Delete(CoreView);
        }
    }
}
