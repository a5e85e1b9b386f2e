using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Metadata;
using LORVIVIO.Statistics.Domain.Entities;

namespace LORVIVIO.Statistics.Domain.Config
{
    /// <summary>
    /// The enum reference tables: one per mapped enum, holding a row for each of the enum's
    /// values under the value's name, as the services look them up.
    /// </summary>
    public static class EnumTables
    {
        #region Public Methods
        /// <summary>
        /// Adds the rows that the enum reference tables lack.
        /// </summary>
        public static void Fill(ISessionFactory sessionFactory)
        {
            foreach (IClassMetadata metadata in sessionFactory.GetAllClassMetadata().Values)
            {
                Type type = metadata.MappedClass;
                if (!type.IsGenericType || type.GetGenericTypeDefinition() != typeof(EnumReference<>))
                {
                    continue;
                }

                Type enumType = type.GetGenericArguments()[0];
                try
                {
                    using (ISession session = sessionFactory.OpenSession())
                    using (ITransaction transaction = session.BeginTransaction())
                    {
                        ISet<String> names = new HashSet<String>(session.CreateCriteria(type)
                            .SetProjection(Projections.Property("Name")).List<String>());
                        // A value with several names is kept once, under the name it prints as.
                        foreach (object value in Enum.GetValues(enumType).Cast<object>().Distinct())
                        {
                            if (names.Contains(value.ToString()))
                            {
                                continue;
                            }
                            object row = Activator.CreateInstance(type);
                            type.GetProperty("Value").SetValue(row, value);
                            type.GetProperty("Name").SetValue(row, value.ToString());
                            session.Save(row);
                        }
                        transaction.Commit();
                    }
                }
                catch (ADOException)
                {
                    // Another server on the same database filled the table at the same time.
                }
            }
        }
        #endregion // Public Methods
    } // EnumTables
} // LORVIVIO.Statistics.Domain.Config namespace
