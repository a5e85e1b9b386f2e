using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Configuration;
using System.Xml;

namespace LORVIVIO.SceneXml.MapExport.AssetCombine
{
    /// <summary>
    /// Abstract AssetCombine output asset type; derive from this for 
    /// actual implementation (see DrawableDictionary and TextureDictionary).
    /// </summary>
    public abstract class AssetOutput
    {
        /// <summary>
        /// Asset name.
        /// </summary>
        public String Name
        {
            get;
            private set;
        }

        /// <summary>
        /// Enumerable collection of AssetInputs.
        /// </summary>
        private List<AssetInput> m_Inputs;
        /// <summary>
        /// Returns a copy of the inputs, so callers cannot change the list through it.
        /// </summary>
        public AssetInput[] Inputs
        {
            get { return (this.m_Inputs.ToArray()); }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name"></param>
        public AssetOutput(String name)
        {
            this.Name = name;
            this.m_Inputs = new List<AssetInput>();
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="inputs"></param>
        public AssetOutput(String name, AssetInput[] inputs)
        {
            this.Name = name;
            this.m_Inputs = new List<AssetInput>();
            AddInputRange(inputs);
        }

        /// <param name="input"></param>
        public void AddInput(AssetInput input)
        {
            this.m_Inputs.Add(input);
        }

        /// <param name="inputs"></param>
        public void AddInputRange(IEnumerable<AssetInput> inputs)
        {
            foreach (AssetInput input in inputs)
                AddInput(input);
        }

        /// <summary>
        /// XML serialisation.
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <returns></returns>
        public abstract XmlElement ToXml(XmlDocument xmlDoc, bool projectIsDlc);
        
        /// <summary>
        /// XML serialisation (called by derived class).
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        protected abstract XmlElement ToXml(XmlDocument xmlDoc, String name, bool projectIsDlc);

        public bool HasInput(String name)
        {
            // Matching ignores case.
            return m_Inputs.Any<AssetInput>(input => String.Equals(input.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public AssetInput GetInput(String name)
        {
            // Throws InvalidOperationException when no input matches, so check HasInput first.
            return m_Inputs.First<AssetInput>(input => String.Equals(input.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    } // AssetOutput
} // LORVIVIO.SceneXml.MapExport.AssetCombine
