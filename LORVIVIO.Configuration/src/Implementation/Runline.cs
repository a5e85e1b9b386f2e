using System;
using System.Globalization;
using System.Xml.Linq;

namespace LORVIVIO.Configuration.Implementation
{
    /// <summary>
    /// One scripted run step; missing or unparseable elements keep their defaults.
    /// </summary>
    internal class Runline : IRunline
    {
        #region Constructor
        public Runline(RunlineMode mode, XElement xmlElem)
        {
            this.Mode = mode;

            XElement xmlCommandElem = xmlElem.Element("Command");
            if (null != xmlCommandElem)
                this.Command = (xmlCommandElem.Value);

            Boolean parsedValue = true;
            // CanFail and Always default to true, RunOnce to false.
            this.CanFail = true;
            XElement xmlCanFailElem = xmlElem.Element("CanFail");
            if (null != xmlCanFailElem && Boolean.TryParse(xmlCanFailElem.Value, out parsedValue))
                this.CanFail = (parsedValue);

            parsedValue = true;
            this.Always = true;
            XElement xmlAlwaysElem = xmlElem.Element("Always");
            if (null != xmlAlwaysElem && Boolean.TryParse(xmlAlwaysElem.Value, out parsedValue))
                this.Always = (parsedValue);

            parsedValue = false;
            this.RunOnce = false;
            XElement xmlRunOnceElem = xmlElem.Element("RunOnce");
            if (null != xmlRunOnceElem && Boolean.TryParse(xmlRunOnceElem.Value, out parsedValue))
                this.RunOnce = (parsedValue);

            Int32 version = 0; // Default version.
            this.Version = 0;
            XElement xmlVersionElem = xmlElem.Element("Version");
            if (null != xmlVersionElem && Int32.TryParse(xmlVersionElem.Value, out version))
                this.Version = (version);

            // Users is read as hexadecimal, e.g. "FF" gives 255; the default has every bit set.
            UInt32 users = UInt32.MaxValue;  // Default: all.
            this.Users = UInt32.MaxValue;
            XElement xmlUsersElem = xmlElem.Element("Users");
            // Hex parsing rejects a "0x" prefix, which leaves the all-users default.
            if (null != xmlUsersElem && UInt32.TryParse(xmlUsersElem.Value,
                NumberStyles.HexNumber, CultureInfo.CurrentCulture, out users))
            {
                this.Users = (users);
            }
        }
        #endregion // Constructor

        #region IRunline Interface Properties
        /// <summary>
        /// What mode to use this runline in (i.e. Sync, Export, or Build).
        /// </summary>
        public RunlineMode Mode
        {
            get;
            private set;
        }

        /// <summary>
        /// Command to execute.
        /// </summary>
        public String Command
        {
            get;
            private set;
        }

        /// <summary>
        /// Whether this command failing should fail the overall script.
        /// </summary>
        public Boolean CanFail
        {
            get;
            private set;
        }

        /// <summary>
        /// Whether command should be run multiple times or just once per data directory/project.
        /// </summary>
        public Boolean RunOnce
        {
            get;
            private set;
        }

        /// <summary>
        /// Whether this should always be run.
        /// </summary>
        public Boolean Always
        {
            get;
            private set;
        }

        /// <summary>
        /// Flags for which users to run this script under.
        /// </summary>
        public UInt32 Users
        {
            get;
            private set;
        }

        public Int32 Version
        {
            get;
            private set;
        }
        #endregion // IRunline Interface Properties

    }
}
