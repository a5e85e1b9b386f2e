using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Xml.XPath;
using LORVIVIO.Base;
using LORVIVIO.Base.Extensions;

namespace LORVIVIO.Configuration.Implementation
{
    /// <summary>
    /// File handler class.
    /// </summary>
    internal class FileHandler : IFileHandler
    {
        #region Properties

        /// <summary>
        /// Human-readable description.
        /// </summary>
        public string Description { get; }

        /// <summary>
        /// Handler identifier are keys within the XML.
        /// </summary>
        public string HandlerId { get; }

        /// <summary>
        /// Icon path.
        /// </summary>
        public string IconPath { get; }

        /// <summary>
        /// Parent application.
        /// </summary>
        public IApplication Application { get; }

        /// <summary>
        /// Associated commands for the handler.
        /// </summary>
        public IReadOnlyCollection<IFileHandlerCommand> Commands { get; }

        #endregion // Properties

        #region Constructor(s)

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="application">Parent application.</param>
        /// <param name="xElement">XElement data.</param>
        /// <param name="environment">Environment.</param>
        public FileHandler(IApplication application, XElement xElement, IEnvironment environment)
        {
            this.Application = application;
            Description = xElement.GetSubElementValue("Description", string.Empty);

            // Handler key, stripping out invalid tuneable characters.
            string key = xElement.Attribute("key") != null
                ? xElement.GetAttributeValue("key", string.Empty)
                : string.Empty;
            // Removes every character outside printable ASCII (space to tilde), so "ab\tc" becomes
            // "abc".
            string handlerKey = Regex.Replace(key, "[^\\u0020-\\u007E]", string.Empty);
            HandlerId = handlerKey;

            // IconPath is expanded through the environment once, at load time.
            IconPath = environment.Subst(xElement.GetSubElementValue("IconPath", string.Empty));
            List<IFileHandlerCommand> commands = new List<IFileHandlerCommand>();
            IEnumerable<XElement> itemElems = xElement.XPathSelectElements("Commands/Item");
            foreach (XElement itemElem in itemElems)
            {
                // Each command receives this handler, so Application must be set before this loop
                // runs.
                commands.Add(new FileHandlerCommand(this, itemElem, environment));
            }
            Commands = commands;
        }
        #endregion // Constructor(s)

        #region Operators
        /// <summary>
        /// Equality operator override.
        /// </summary>
        /// <param name="obj">the object that will be equated with this instance</param>
        /// <returns>a bool indicating whether the two object are equal</returns>
        public override bool Equals(object obj)
        {
            // Equality depends on HandlerId only, which matches the hash code below; two handlers
            // with the same key are equal even when their commands differ.
            if (null == obj) { return false; }
            if (ReferenceEquals(this, obj)) { return true; }

            FileHandler handler = obj as FileHandler;
            return ((null != handler) && Equals(handler));
        }

        /// <summary>
        /// Gets the hash code for this instance.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            unchecked
            {
                // A null HandlerId hashes to 0; the constructor always sets a non-null string, so
                // this only guards against that.
                return HandlerId?.GetHashCode() ?? 0;
            }
        }

        /// <summary>
        /// Checks to see whether a specified argument is equal to
        /// this instance.
        /// </summary>
        /// <param name="other">the object instance to compare</param>
        /// <returns>a bool indicating whether the two object are equal</returns>
        protected bool Equals(FileHandler other)
        {
            // The comparison is ordinal and case-sensitive, so "Foo" and "foo" are different
            // handlers.
            return string.Equals(HandlerId, other.HandlerId);
        }
        #endregion
    }
} // LORVIVIO.Configuration.Implementation namespace
