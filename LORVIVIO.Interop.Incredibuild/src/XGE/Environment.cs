/*
 * Holds a named set of command-line tools and string variables. The constructor copies any
 * supplied tools into a new list and starts with an empty variable dictionary, so neither
 * collection is null after construction.
 */
using System;
using System.Collections.Generic;
using LORVIVIO.Base.Command;

namespace LORVIVIO.Interop.Incredibuild.XGE
{
    public class Environment
    {
        #region Constructors
        public Environment(String name, IEnumerable<ICommandLineTool> tools = null)
        {
            this.Name = name;
            this.Tools = new List<ICommandLineTool>();
            // A null tools argument leaves the list empty.
            if (null != tools)
                this.Tools.AddRange(tools);
            this.Variables = new Dictionary<String, String>();
        }
        #endregion // Constructors

        #region Properties
        /// <summary>
        /// Environment name.
        /// </summary>
        public String Name { get; set; }

        public List<ICommandLineTool> Tools { get; private set; }

        public Dictionary<String, String> Variables { get; private set; }
        #endregion // Properties
    }
}
