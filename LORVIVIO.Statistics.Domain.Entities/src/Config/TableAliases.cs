using System;
using NHibernate;

namespace LORVIVIO.Statistics.Domain.Config
{
    /// <summary>
    /// Views under the other spellings by which the services' own SQL names some tables (the map export stat
    /// service's comparative and weekly queries), as a MySQL server that ignores the case of table names takes them;
    /// made only on a server that minds the case.
    /// </summary>
    public static class TableAliases
    {
        #region Constants
        /// <summary>
        /// Each spelling the SQL uses, with the table it names.
        /// </summary>
        private static readonly String[,] c_aliases =
        {
            { "mapexportstat", "MapExportStat" },
            { "mapexportsectionexportstat", "MapExportSectionExportStat" },
            { "mapsection", "MapSection" },
            { "MapExportImageBuildstat", "MapExportImageBuildStat" },
        };
        #endregion // Constants

        #region Public Methods
        /// <summary>
        /// Creates (or renews, as the tables' columns may have changed) the views.
        /// </summary>
        public static void Create(ISessionFactory sessionFactory)
        {
            using (ISession session = sessionFactory.OpenSession())
            {
                if (Convert.ToInt32(session.CreateSQLQuery("SELECT @@lower_case_table_names").UniqueResult()) != 0)
                {
                    return;
                }

                for (int i = 0; i < c_aliases.GetLength(0); ++i)
                {
                    try
                    {
                        session.CreateSQLQuery(String.Format("CREATE OR REPLACE VIEW `{0}` AS SELECT * FROM `{1}`", c_aliases[i, 0], c_aliases[i, 1]))
                            .ExecuteUpdate();
                    }
                    catch (ADOException)
                    {
                        // Another server on the same database renewed the view at the same time.
                    }
                }
            }
        }
        #endregion // Public Methods
    } // TableAliases
} // LORVIVIO.Statistics.Domain.Config namespace
