using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Microsoft.Win32;
using LORVIVIO.Base.Collections;
using LORVIVIO.Base.Win32;

namespace LORVIVIO.Base.Win32
{
    /// <summary>
    /// Handler for app object in the registry
    /// </summary>
    [Obsolete("Use LORVIVIO.Microsoft.Interop.FileAssociation.", true)]
    public class cProgramHandler
    {
        #region Private Data Members
        /// <summary>
        /// Name of Program
        /// </summary>
        private string m_sName;

        /// <summary>
        /// Description associated with this handler entry
        /// </summary>
        private string m_sDescription;

        /// <summary>
        /// Icon associated with this handler entry
        /// </summary>
        private Icon m_Icon;

        /// <summary>
        /// List of shell commands associated with this handler
        /// </summary>
        private List<Pair<string, string>> m_ShellCommands;
        #endregion

        #region Properties

        /// <summary>
        /// The name of the Program
        /// </summary>
        public string Name
        {
            get { return m_sName; }
            // Name is fixed after construction, while the other properties can be replaced.
            private set { m_sName = value; }
        }

        /// <summary>
        /// The description of the program
        /// </summary>
        public string Description
        {
            get { return m_sDescription; }
            set { m_sDescription = value; }
        }

        public Icon Icon
        {
            get { return m_Icon; }
            set { m_Icon = value; }
        }

        /// <summary>
        /// Holds null unless a list was passed in or set later.
        /// </summary>
        public List<Pair<string, string>> ShellCommands
        {
            get { return m_ShellCommands; }
            set { m_ShellCommands = value; }
        }
        #endregion

        #region Constructor(s)
        /// <summary>
        /// Constructor that takes a program name and reads the handler information from the registry
        /// </summary>
        /// <param name="sName">Program name</param>
        public cProgramHandler(string sName)
        {
            LoadFromRegistry(sName);
        }

        /// <summary>
        /// Constructor that takes a program name and a description
        /// </summary>
        /// <param name="sName">Program name</param>
        /// <param name="sDescription">Description</param>
        public cProgramHandler(string sName, string sDescription)
        {
            // Icon and ShellCommands stay null for a handler built this way.
            this.Init(sName, sDescription, null, null);
        }

        /// <summary>
        /// Constructor that takes a program name, description and icon
        /// </summary>
        /// <param name="sName">Program name</param>
        /// <param name="sDescription">Description</param>
        /// <param name="icon">Icon associated with this handler</param>
        public cProgramHandler(string sName, string sDescription, Icon icon)
        {
            this.Init(sName, sDescription, icon, null);
        }

        /// <summary>
        /// Constructor that takes a program name, description, icon and shell commands
        /// </summary>
        /// <param name="sName">Program name</param>
        /// <param name="sDescription">Description</param>
        /// <param name="icon">Icon associated with this handler</param>
        /// <param name="commands">A list of commands associated with this handler</param>
        public cProgramHandler(string sName, string sDescription, Icon icon, List<Pair<string, string>> commands)
        {
            this.Init(sName, sDescription, icon, commands);
        }
        #endregion
        #region Private Methods

        /// <summary>
        /// Load the handler from the actual registry entry
        /// </summary>
        /// <param name="sName"></param>
        private void LoadFromRegistry(String sName)
        {
            RegistryKey hk = Registry.ClassesRoot.OpenSubKey(sName);
            // OpenSubKey returns null for a missing key, so nothing is assigned before this
            // throws.
            if (null == hk)
                throw new exRegistryAccessException(String.Format("Key {0} does not exist in Handler Registry information.", sName));

            // ShellCommands is never read from the registry, so after this load it stays null.
            this.Name = sName;
            // The unnamed default value holds the description; when that value is absent, GetValue
            // gives null and Description stays null.
            this.Description = (String)hk.GetValue(String.Empty);
            RegistryKey defaultIconSubKey = hk.OpenSubKey("DefaultIcon");
            if (null != defaultIconSubKey)
            {
                String sIconValue = (String)defaultIconSubKey.GetValue(String.Empty);
                // Quotes are stripped so that a quoted path can be tested as a file path.
                sIconValue = sIconValue.Replace("\"", String.Empty);
                // Only a plain path to an existing file can pass; a value that is not a bare path
                // leaves Icon null.
                if (File.Exists(sIconValue))
                {
                    // The check is case-sensitive, so only a path ending in lowercase ".ico" gives
                    // an icon; any other existing file leaves Icon null.
                    if (sIconValue.EndsWith(".ico"))
                        this.Icon = new Icon(sIconValue);
                }
                defaultIconSubKey.Close();
            }

            hk.Close();
        }

        /// <summary>
        /// Constructor helper function
        /// </summary>
        /// <param name="sName">Program name</param>
        /// <param name="sDescription">Description</param>
        /// <param name="icon">Icon associated with this handler</param>
        /// <param name="commands">A list of commands associated with this handler</param>
        private void Init(string sName, string sDescription, Icon icon, List<Pair<string, string>> commands)
        {
            this.Name = sName;
            this.Description = sDescription;
            this.Icon = icon;
            // The caller's list is kept by reference, so later changes to it show up here.
            this.ShellCommands = commands;
        }

        #endregion
    }
} // End Namespace
