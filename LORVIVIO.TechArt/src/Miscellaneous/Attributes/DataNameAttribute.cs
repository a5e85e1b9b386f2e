using System;

namespace LORVIVIO.TechArt.Miscellaneous.Attributes
{
    /// <summary>
    /// The name and description under which a data type is shown to users.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DataNameAttribute : Attribute
    {
        public String Name { get; }

        public String Description { get; }

        public DataNameAttribute(String name, String description)
        {
            this.Name = name;
            this.Description = description;
        }
    }
}
