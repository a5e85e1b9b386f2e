using System;
using System.Collections.Generic;

namespace LORVIVIO.SceneXml.MapExport
{
    /// <summary>
    /// Base class of objects that carry extensions (archetypes and entities).
    /// </summary>
    public class ExtensionContainer
    {
        #region Properties
        /// <summary>
        /// Extensions, in the order they were added.
        /// </summary>
        public Extension[] Extensions
        {
            get { return (m_Extensions.ToArray()); }
        }
        #endregion // Properties

        #region Member Data
        private readonly List<Extension> m_Extensions = new List<Extension>();
        #endregion // Member Data

        #region Controller Methods
        /// <summary>
        /// Adds an extension.
        /// </summary>
        public void AddExtension(Extension extension)
        {
            m_Extensions.Add(extension);
        }
        #endregion // Controller Methods
    }

} // LORVIVIO.SceneXml.MapExport namespace
