using System;

namespace LORVIVIO.Editor.Attributes
{
    /// <summary>
    /// Specifies the list to use to display an custom string field on the generated model. Which
    /// list will be displayed is specified by the BitsetAttribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class CustomLookupListAttribute : Attribute
    {
        /// <summary>
        /// The parameterless form leaves ListName null and AddNone false, the same as the defaults
        /// of the other overload.
        /// </summary>
        public CustomLookupListAttribute()
        {
            this.ListName = null;
            this.AddNone = false;
        }

        /// <summary>
        /// ListName and AddNone are settable, so named attribute arguments can override these after
        /// construction.
        /// </summary>
        public CustomLookupListAttribute(string listName, bool addNone = false)
        {
            this.ListName = listName;
            this.AddNone = addNone;
        }

        /// <summary>
        /// Gets the name of the list of string to use.
        /// </summary>
        public string ListName { get; set; }

        /// <summary>
        /// Gets a value indicating whether the list should have a None value added to it.
        /// </summary>
        public bool AddNone { get; set; }
    } // LORVIVIO.Editor.Attributes.CustomLookupListAttribute
} // LORVIVIO.Editor.Attributes
