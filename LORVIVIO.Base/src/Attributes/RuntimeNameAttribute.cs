using System;

namespace LORVIVIO.Base.Attributes
{

    /// <summary>
    /// Name the game or a service uses at run time for an enum field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class RuntimeNameAttribute : Attribute
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Run-time name.</param>
        public RuntimeNameAttribute(String name)
        {
            this.Name = name;
        }

        /// <summary>
        /// Run-time name, as given to the constructor.
        /// </summary>
        public String Name { get; private set; }
    }

} // LORVIVIO.Base.Attributes namespace
