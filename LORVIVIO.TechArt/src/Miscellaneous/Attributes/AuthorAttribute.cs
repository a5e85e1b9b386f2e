using System;

namespace LORVIVIO.TechArt.Miscellaneous.Attributes
{
    /// <summary>
    /// Names a person who wrote the class; a class may name several.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface, AllowMultiple = true)]
    public class AuthorAttribute : Attribute
    {
        public String Name { get; }

        public AuthorAttribute(String name)
        {
            this.Name = name;
        }
    }
}
