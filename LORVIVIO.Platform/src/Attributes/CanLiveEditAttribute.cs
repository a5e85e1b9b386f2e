using System;

namespace LORVIVIO.Platform.Attributes
{
    /// <summary>
    /// Determines whether a platform can be live-edited or not.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public class CanLiveEditAttribute : Attribute
    {
        /// <summary>
        /// Constructor accepting a boolean for live-editing support.
        /// </summary>
        /// <param name="canLiveEdit"></param>
        public CanLiveEditAttribute(bool canLiveEdit)
        {
            // The value is fixed when the attribute is applied; the setter is private.
            CanLiveEdit = canLiveEdit;
        }

        /// <summary>
        /// Boolean: true if live-editing is supported; false otherwise.
        /// </summary>
        public bool CanLiveEdit { get; private set; }
    }
}
