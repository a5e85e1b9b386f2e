using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using NHibernate.Collection;
using NHibernate.Engine;
using NHibernate.Properties;

namespace LORVIVIO.Statistics.Domain.NHibernate
{
    /// <summary>
    /// Reaches a bag that its owner replaces with a new list (the section stat's updates do) rather
    /// than filling: when NHibernate reads the property and finds another list in place of the bag
    /// it loaded or saved, the bag takes the new list's items and goes back on the owner. So a
    /// bag mapped with orphan delete stays referenced, its old items are orphans and their rows go,
    /// and the new items are saved.
    /// </summary>
    public class ReplacedBagAccessor : IPropertyAccessor
    {
        #region Static Member Data
        /// <summary>
        /// The bags NHibernate set on each owner, by property name.
        /// </summary>
        private static readonly ConditionalWeakTable<Object, Hashtable> s_bags = new ConditionalWeakTable<Object, Hashtable>();
        #endregion // Static Member Data

        #region Member Data
        private readonly BasicPropertyAccessor m_basic = new BasicPropertyAccessor();
        #endregion // Member Data

        #region IPropertyAccessor Implementation
        public IGetter GetGetter(Type theClass, String propertyName)
        {
            return new Getter(m_basic.GetGetter(theClass, propertyName), m_basic.GetSetter(theClass, propertyName));
        }

        public ISetter GetSetter(Type theClass, String propertyName)
        {
            return new Setter(m_basic.GetSetter(theClass, propertyName));
        }

        public bool CanAccessThroughReflectionOptimizer
        {
            get { return false; }
        }
        #endregion // IPropertyAccessor Implementation

        #region Nested Types
        private sealed class Getter : IGetter
        {
            private readonly IGetter m_getter;
            private readonly ISetter m_setter;

            public Getter(IGetter getter, ISetter setter)
            {
                m_getter = getter;
                m_setter = setter;
            }

            public Type ReturnType { get { return m_getter.ReturnType; } }
            public String PropertyName { get { return m_getter.PropertyName; } }
            public MethodInfo Method { get { return m_getter.Method; } }

            public Object Get(Object target)
            {
                Object value = m_getter.Get(target);
                Hashtable bags;
                if (value is IPersistentCollection || !s_bags.TryGetValue(target, out bags))
                    return value;
                IList bag = bags[PropertyName] as IList;
                if (bag == null)
                    return value;

                Object[] items = (value as IEnumerable ?? new Object[0]).Cast<Object>().ToArray();
                bag.Clear();
                foreach (Object item in items)
                    bag.Add(item);
                m_setter.Set(target, bag);
                return bag;
            }

            public Object GetForInsert(Object owner, IDictionary mergeMap, ISessionImplementor session)
            {
                return Get(owner);
            }
        } // Getter

        private sealed class Setter : ISetter
        {
            private readonly ISetter m_setter;

            public Setter(ISetter setter)
            {
                m_setter = setter;
            }

            public String PropertyName { get { return m_setter.PropertyName; } }
            public MethodInfo Method { get { return m_setter.Method; } }

            public void Set(Object target, Object value)
            {
                m_setter.Set(target, value);
                if (value is IPersistentCollection)
                    s_bags.GetOrCreateValue(target)[PropertyName] = value;
            }
        } // Setter
        #endregion // Nested Types
    } // ReplacedBagAccessor
} // LORVIVIO.Statistics.Domain.NHibernate namespace
