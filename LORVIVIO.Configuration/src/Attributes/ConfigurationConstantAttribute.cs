namespace LORVIVIO.Configuration.Attributes
{
    using System;

    /// <summary>
    /// Lists a constant that belongs to a derived Production object.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class ConfigurationConstantAttribute : Attribute
    {
        #region Properties
        /// <summary>
        /// Gets the name of this configuration constant.
        /// </summary>
        public string Name { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="ConfigurationConstantAttribute"/> class.
        /// with the specified name.
        /// </summary>
        /// <param name="name">
        /// The name of this particular constant item; key when in a collection.
        /// </param>
        public ConfigurationConstantAttribute(string name)
        {
            // The name is the key used to look up this constant in configuration; for example,
            // Label.BuildVersion is looked up as "build_version".
            this.Name = name;
        }
        #endregion // Constructor(s)
    } // ConfigurationConstantAttribute
} // LORVIVIO.Configuration.Attributes
