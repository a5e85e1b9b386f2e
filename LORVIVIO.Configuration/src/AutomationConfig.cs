/*
 * Reads an XML file of automation branch entries and turns each Item element into an object
 * holding a branch name and three directory strings that may contain variables. Each object builds
 * its own environment from the supplied config, lets the first project import into it, and then
 * adds its own branch variables, so path expansion can use all of them. The static lookups work
 * out a branch name from command options, app settings or a default. They then take the first
 * loaded entry whose name matches, ignoring case. Expanded paths, and the characters they share at
 * the start, are derived through that environment.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Linq;
using System.Xml.XPath;
using LORVIVIO.Base;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;

namespace LORVIVIO.Configuration
{
    /// <summary>
    /// Automation configuration for a single automation branch.
    /// 
    /// These are detailed in the automation configuration file.
    /// </summary>
    [DataContract]
    public class AutomationConfig :
        IAutomationConfig
    {
        #region .ctor

        /// <summary>
        /// The order of these steps matters. Parse must run first because Import reads Name and the
        /// directory properties. Environment must be assigned before Import because
        /// CommonExpandedPath substitutes through it. The first project imports before this object
        /// does, so its variables exist during expansion. First() throws when config has no
        /// projects.
        /// </summary>
        private AutomationConfig(XElement automationConfigElem, IConfig config)
        {
            Parse(automationConfigElem);
            Environment = ConfigFactory.CreateEnvironment(config);
            config.Projects.First().Import(Environment);
            Import(Environment);
        }

        #endregion

        #region Public Members and Constants

        /// <summary>
        /// Used when no command option or app setting names a branch; it is matched
        /// case-insensitively against each loaded Name.
        /// </summary>
        public const string DefaultAutomationBranchName = "prod";

        /// <summary>
        /// Not marked as a DataMember, so data contract serialization carries only the name and the
        /// three unexpanded directories.
        /// </summary>
        public IEnvironment Environment { get; private set; }
        
        [DataMember] 
        public string Name { get; private set; }

        [DataMember] 
        public string BinDirectory { get; private set; }
        
        [DataMember] 
        public string ConfigDirectory { get; private set; }
        
        [DataMember] 
        public string ScriptDirectory { get; private set; }

        /// <summary>
        /// Load all automation configuration objects from a config context.
        /// </summary>
        /// <param name="log"></param>
        /// <param name="config"></param>
        public static IEnumerable<IAutomationConfig> Load(ILog log, IConfig config)
        {
            ICollection<IAutomationConfig> subconfigs = new List<IAutomationConfig>();
            // A missing file is logged as an error and yields an empty collection rather than an
            // exception.
            string configFile = Path.Combine(config.ToolsConfigDirectory, ConfigurationFilename);

            // The Configuration.Content.AutomationConfig.Item element
            // which contains automation config data isn't an empty 
            // environment - it contains unexpanded configuration 
            // variables!
            if (File.Exists(configFile))
            {
                XDocument automationConfigDoc = XDocument.Load(configFile);
                // Only Item elements under AutomationConfig under the AutomationConfigs root are
                // read. Each one gets its own fresh environment built from config.
                IEnumerable<XElement> automationConfigElems =
                    automationConfigDoc.XPathSelectElements("/AutomationConfigs/AutomationConfig/Item");
                foreach (XElement automationConfigElem in automationConfigElems)
                {
                    IAutomationConfig subconfig = new AutomationConfig(automationConfigElem, config);
                    subconfigs.Add(subconfig);
                    log.MessageCtx(LogContext, "Loaded automation config {0}", subconfig.Name);
                }
            }
            else
            {
                log.ErrorCtx(LogContext, "automation Configs file does not exist : {0}",
                    configFile);
            }
            return (subconfigs);
        }
        
        /// <summary>
        /// Always searches for the default branch name and returns null if it is absent, without
        /// logging anything, unlike the other overloads.
        /// </summary>
        public static IAutomationConfig GetAutomationConfig(IProject project)
        {
            IEnumerable<IAutomationConfig> automationConfigs= ConfigFactory.CreateAutomationConfigs(LogFactory.ApplicationLog, project);
            IAutomationConfig automationConfig = automationConfigs.FirstOrDefault(
                                c => String.Equals(c.Name, AutomationConfig.DefaultAutomationBranchName,
                                                StringComparison.OrdinalIgnoreCase));
            return automationConfig;
        }

        /// returns a collection of automation configs for a given project
        public static IEnumerable<IAutomationConfig> GetAutomationConfigs(IProject project)
        {
            return ConfigFactory.CreateAutomationConfigs(LogFactory.ApplicationLog, project);
        }

        public static IAutomationConfig GetAutomationConfig(IUniversalLog log, CommandOptions commandOptions, object dll = null)
        {
            string banchInfo;
            // The message explaining where the branch name came from is logged before the lookup,
            // so it appears even when the lookup then fails.
            string automationBranch = GetDefaultAutomationConfigName(commandOptions, out banchInfo, dll);
            log.Message(banchInfo);

            IEnumerable<IAutomationConfig> automationConfigs = ConfigFactory.CreateAutomationConfigs(log, commandOptions.Project);
            // If several entries share a name, the first in file order wins. A null result is
            // logged but still returned, so callers must check for it.
            IAutomationConfig automationConfig = automationConfigs.FirstOrDefault(
                                c => String.Equals(c.Name, automationBranch, StringComparison.OrdinalIgnoreCase));

            if (automationConfig == null)
            {
                log.Error("Requesting automation branch '{0}' which is not known to the application.", automationBranch);
            }
            return automationConfig;
        }

        public static IAutomationConfig GetAutomationConfig(ILog log, IProject project, string automationBranch)
        {             
            IEnumerable<IAutomationConfig> automationConfigs = ConfigFactory.CreateAutomationConfigs(log, project);
            IAutomationConfig automationConfig = automationConfigs.FirstOrDefault(
                                c => String.Equals(c.Name, automationBranch, StringComparison.OrdinalIgnoreCase));

            if (automationConfig == null)
            {
                log.Error("Requesting automation branch '{0}' which is not known to the application.", automationBranch);
            }
            return automationConfig;
        }

        /// <summary>
        /// Sources are checked in this order: the "automationbranch" command option, the process
        /// app setting "Default Automation Branch", the configuration file tied to the assembly of
        /// dll's runtime type, and finally "prod". For example, with no option, no process setting,
        /// and a dll whose config lacks the key, the result is "prod" with the "App.config was
        /// found" message.
        /// </summary>
        public static String GetDefaultAutomationConfigName(CommandOptions commandOptions, out string info, object dll = null)
        {
            string automationBranch;

            // get automation branch
            if (commandOptions.ContainsOption("automationbranch"))
            {                
                automationBranch = (string)commandOptions["automationbranch"];
                info = string.Format("Automation branch configured by command option '{0}' : {1}", "automationbranch", automationBranch);
            }
            else if(System.Configuration.ConfigurationManager.AppSettings["Default Automation Branch"] != null)
            {                
                automationBranch = System.Configuration.ConfigurationManager.AppSettings["Default Automation Branch"];
                info = string.Format("Automation branch configured by app.config : {0}", automationBranch);
            }
            else
            { 
                if(dll != null)
                {  
                    // OpenExeConfiguration with a path opens the configuration belonging to that
                    // assembly file, not the running process's own config.
                    var currentConfiguration = System.Configuration.ConfigurationManager.OpenExeConfiguration(dll.GetType().Assembly.Location);
                    var configKeyValue = currentConfiguration?.AppSettings.Settings["Default Automation Branch"];
                    if (configKeyValue != null)
                    {   
                        automationBranch= configKeyValue.Value;
                        info = string.Format("Automation branch configured by app.config : {0}", automationBranch);
                    }
                    else
                    {
                        automationBranch = DefaultAutomationBranchName;
                        info = string.Format("App.config was found but no automation branch was specified to the dll, defaulting to '{0}'", automationBranch);
                    }
                }
                else
                {
                    automationBranch = DefaultAutomationBranchName;
                    info = string.Format("No automation branch specified to application, defaulting to '{0}'", automationBranch);
                }
            }        
            return (automationBranch);
        }

        /// <summary>
        /// Import automation config information into an environment.
        /// </summary>
        /// <param name="environment"></param>
        public void Import(IEnvironment environment)
        {
            // The first four variables are the raw, unexpanded strings. automationcommon is
            // computed through this object's own Environment, not through the environment passed
            // in, so its value does not depend on that argument.
            environment.Add("automationbranch", Name);
            environment.Add("automationbin",
                            BinDirectory);
            environment.Add("automationscript",
                            ScriptDirectory);
            environment.Add("automationconfig",
                            ConfigDirectory);
            environment.Add("automationcommon",
                            CommonExpandedPath());
        }
        
        public override string ToString()
        {
            return String.Format("Automation Branch {0} : Bin {1}, Config {2}, Script {3}",
                                 Name, BinDirectory, ConfigDirectory, ScriptDirectory);
        }
        
        /// <summary>
        /// The list is always bin, config, script, each expanded by substitution through
        /// Environment.
        /// </summary>
        public IEnumerable<string> ExpandedPaths()
        {
            return (new List<string>
                        {
                            FullPathBinDirectory(),
                            FullPathConfigDirectory(),
                            FullPathScriptDirectory(),
                        });
        }

        /// <summary>
        /// This function returns the longest common path between the 3 directories.
        /// </summary>
        /// <returns>An expanded Windows filepath</returns>
        public string CommonExpandedPath()
        {            
            // The code sorts the paths and compares only the first and last. For "C:\a\bin",
            // "C:\a\config" and "C:\a\script" these are "C:\a\bin" and "C:\a\script", giving
            // "C:\a\".
            IEnumerable<string> allPaths = ExpandedPaths().OrderBy(s => s);
            string minPath = allPaths.First();
            string maxPath = allPaths.Last();

            StringBuilder commonPath = new StringBuilder();
            int locationMatch = 0;
            // The prefix is compared character by character, not by directory boundary: "C:\x\abc"
            // and "C:\x\abd" give "C:\x\ab". If one path is a prefix of the other, the whole
            // shorter path is returned.
            while (locationMatch < minPath.Length && locationMatch < maxPath.Length &&
                   minPath[locationMatch] == maxPath[locationMatch])
            {
                commonPath.Append(minPath[locationMatch]);
                locationMatch++;
            }            
            return commonPath.ToString();
        }

        /// <summary>
        /// Return expanded Bin directory.
        /// </summary>
        /// <returns>An expanded Windows filepath</returns>
        public String FullPathBinDirectory()
        {
            // Variables resolve against config, project and automation values already imported
            // into Environment by the constructor.
            return (Environment.Subst(BinDirectory));
        }

        /// <summary>
        /// Return expanded Config directory.
        /// </summary>
        /// <returns>An expanded Windows filepath</returns>
        public String FullPathConfigDirectory()
        {
            return (Environment.Subst(ConfigDirectory));
        }

        /// <summary>
        /// Return expanded Script directory.
        /// </summary>
        /// <returns>An expanded Windows filepath</returns>
        public String FullPathScriptDirectory()
        {
            return (Environment.Subst(ScriptDirectory));
        }

        /// <summary>
        /// Return expanded path of the services config file.
        /// </summary>
        /// <returns>An expanded Windows filepath</returns>
        public String FullServicesConfigPath()
        {
            // Combines the expanded config directory with the services file name, so substitution
            // happens before the join.
            return Path.Combine(FullPathConfigDirectory(), ServicesConfigFilename);
        }
        #endregion // Public Members and Constants

        #region Private Methods

        /// <summary>
        /// Parse an automation configuration element.
        /// </summary>
        /// <param name="automationConfigElem"></param>
        private void Parse(XElement automationConfigElem)
        {
            // The branch name comes from the "key" attribute, with surrounding whitespace removed.
            // A missing attribute gives an empty name rather than null.
            XAttribute nameAttr = automationConfigElem.Attribute(XmlAttrBranchName);
            Name = (null != nameAttr ? nameAttr.Value.Trim() : String.Empty);

            if (null != nameAttr)
            {
                Name = nameAttr.Value.Trim();
            }
            else
            {
                Name = String.Empty;
            }

            // Each missing child element becomes an empty string rather than null, so ToString,
            // Subst and Import always receive a string. Element text is trimmed, so surrounding
            // whitespace or newlines in the XML are dropped.
            if (null != automationConfigElem.Element(XmlElemBinDirectory))
            {
                BinDirectory = automationConfigElem.Element(XmlElemBinDirectory).Value.Trim();
            }
            else
            {
                BinDirectory = String.Empty;
            }

            if (null != automationConfigElem.Element(XmlElemConfigDirectory))
            {
                ConfigDirectory = automationConfigElem.Element(XmlElemConfigDirectory).Value.Trim();
            }
            else
            {
                ConfigDirectory = String.Empty;
            }

            if (null != automationConfigElem.Element(XmlElemScriptDirectory))
            {
                ScriptDirectory = automationConfigElem.Element(XmlElemScriptDirectory).Value.Trim();
            }
            else
            {
                ScriptDirectory = String.Empty;
            }
        }
        #endregion // Private Methods

        #region Constants

        /// <summary>
        /// Joined with config.ToolsConfigDirectory in Load to locate the file of branch entries.
        /// </summary>
        public const String ConfigurationFilename = "automationConfig.meta";

        /// <summary>
        /// Joined with the expanded config directory by FullServicesConfigPath.
        /// </summary>
        public const String ServicesConfigFilename = "AutomationServices.meta";

        private const String LogContext = "AutomationConfig";
        private const String XmlElemBinDirectory = "BinDirectory";
        private const String XmlElemConfigDirectory = "ConfigDirectory";
        private const String XmlElemScriptDirectory = "ScriptDirectory";
        /// <summary>
        /// The branch name is read from this attribute on each Item, while the directories come
        /// from child elements.
        /// </summary>
        private const String XmlAttrBranchName = "key";

        #endregion // Constants
    }

} // LORVIVIO.Configuration namespace
