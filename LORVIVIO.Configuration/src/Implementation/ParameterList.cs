using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using LORVIVIO.Base;
using LORVIVIO.Base.Xml;

namespace LORVIVIO.Configuration.Implementation
{
    /// <summary>
    /// Parameters of a configuration element, in the form LORVIVIO.Base.Xml.Parameters reads;
    /// string values have the environment's variables substituted.
    /// </summary>
    internal class ParameterList : Dictionary<String, Object>, IParameterList
    {
        #region Constructor(s)
        public ParameterList(XElement xmlElem, IEnvironment environment)
        {
            IDictionary<String, Object> parameters = new Dictionary<String, Object>();
            Parameters.Load(xmlElem, ref parameters);
            foreach (KeyValuePair<String, Object> parameter in parameters)
            {
                String text = parameter.Value as String;
                this[parameter.Key] = (null != text && null != environment) ? environment.Subst(text) : parameter.Value;
            }
        }
        #endregion // Constructor(s)
    }

} // LORVIVIO.Configuration.Implementation namespace
