using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace LORVIVIO.Pipeline.Automation.Database.Domain.Entities
{
    /// <summary>
    /// A change of one property of a stored job or job result: its old and new value, and when the
    /// change was found.
    /// </summary>
    [DataContract]
    public class Change
    {
        #region Properties
        /// <summary>
        /// Name of the property that changed.
        /// </summary>
        [DataMember]
        public virtual String Property { get; set; }

        /// <summary>
        /// Value before the change (null for none).
        /// </summary>
        [DataMember]
        public virtual String OldValue { get; set; }

        /// <summary>
        /// Value after the change (null for none).
        /// </summary>
        [DataMember]
        public virtual String NewValue { get; set; }

        /// <summary>
        /// When the change was found (UTC).
        /// </summary>
        [DataMember]
        public virtual DateTime ChangedAt { get; set; }
        #endregion // Properties

        #region Static Methods
        /// <summary>
        /// The changes from one entity to another: one for each data member (other than the
        /// change history itself) whose value differs, in member name order.
        /// </summary>
        internal static List<Change> Compare<T>(T older, T newer) where T : class
        {
            if (newer == null)
                throw new ArgumentNullException("newer");

            DateTime now = DateTime.UtcNow;
            List<Change> changes = new List<Change>();
            IEnumerable<PropertyInfo> properties = typeof(T).GetProperties(BindingFlags.Instance | BindingFlags.Public)
                .Where(p => p.IsDefined(typeof(DataMemberAttribute), true))
                .Where(p => !typeof(IEnumerable<Change>).IsAssignableFrom(p.PropertyType))
                .OrderBy(p => p.Name, StringComparer.Ordinal);
            foreach (PropertyInfo property in properties)
            {
                String oldValue = Format(property.GetValue(older));
                String newValue = Format(property.GetValue(newer));
                if (String.Equals(oldValue, newValue, StringComparison.Ordinal))
                    continue;

                changes.Add(new Change() { Property = property.Name, OldValue = oldValue, NewValue = newValue, ChangedAt = now });
            }
            return changes;
        }

        /// <summary>
        /// Invariant text of a value (dates as UTC round-trip text).
        /// </summary>
        private static String Format(Object value)
        {
            if (value == null)
                return null;
            if (value is DateTime)
                return ((DateTime)value).ToUniversalTime().ToString("o");
            return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }
        #endregion // Static Methods
    } // Change
} // LORVIVIO.Pipeline.Automation.Database.Domain.Entities
