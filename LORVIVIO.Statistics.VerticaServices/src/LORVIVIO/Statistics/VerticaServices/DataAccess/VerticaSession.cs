using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace LORVIVIO.Statistics.VerticaServices.DataAccess
{
    using LORVIVIO.Base.Logging;
    using Vertica.Data.VerticaClient;

    /// <summary>
    /// Vertica database session.  This is responsible for executing
    /// SQL commands inside of a database session.
    /// </summary>
    internal class VerticaSession : ISession
    {
        #region Fields
        /// <summary>
        /// Static lookup table to store the property infos for all types that
        /// have been processed.
        /// </summary>
        private static IDictionary<Type, IDictionary<String, PropertyInfo>> s_propertyInfos =
            new Dictionary<Type, IDictionary<string, PropertyInfo>>();

        /// <summary>
        /// Guards only the writes to the shared property-info cache; reads outside the lock rely on
        /// the double-checked lookup in GetPropertyInfoLookup.
        /// </summary>
        private static object s_lockObject = new object();
        /// <summary>
        /// Private log object to write messages and profiling information to
        /// </summary>
        private ILog m_log;
        #endregion

        #region Properties

        /// <summary>
        /// The database connection this session is using.
        /// </summary>
        [Obsolete("Only provided for legacy purposes.  Do not use as it will be removed!")]
        internal VerticaConnection Connection
        {
            get { return m_connection; }
        }
        private VerticaConnection m_connection;
        #endregion

        #region Constructors

        /// <summary>
        /// Instantiates a new session using a specific database connection.
        /// </summary>
        /// <param name="conn">The connection the session should use.</param>
        internal VerticaSession(VerticaConnection conn)
        {
            m_connection = conn;
            m_log = LogFactory.CreateUniversalLog("VerticaSession");
        }

        #endregion

        #region ISession Functions

        /// <summary>
        /// Executes an SQL query and retrieves the results as multiple items.
        /// </summary>
        /// <typeparam name="T">Type T to pack the results into</typeparam>
        /// <param name="query">Query to execute against the underlying connection.</param>
        /// <returns>Collection of T instances, each one with its fields populated
        /// based on the query results.
        /// </returns>
        public IEnumerable<T> RetrieveAll<T>(IQuery query)
            where T : new()
        {
            // This is an iterator, so nothing here runs until the caller starts enumerating.
            // ProfileEnd is reached only if the caller enumerates to the end.
            this.m_log.Profile("RetrieveAll");
            this.m_log.Debug(query.GetQueryString());
            ulong rowCount = 0;
            VerticaCommand verticaCommand = this.m_connection.CreateCommand();
            verticaCommand.CommandText = query.GetQueryString();
            // The command and reader are disposed when the enumeration ends or is disposed early.
            using (verticaCommand)
            using (VerticaDataReader reader = verticaCommand.ExecuteReader(System.Data.CommandBehavior.Default))
            {

            // Firstly, determine what type we're being asked to operate on.
            Type returnType = typeof(T);
            // A class type is filled column by column through properties, while a value type takes
            // only the first column of each row. A string is a class but has no settable
            // properties matching column names, so it fails the column check.
            if (returnType.IsClass)
            {
                // What columns are returned by the query?
                string[] columns = this.GetColumns(reader);

                // What about the class we were told about?  What does it look like
                // as far as properties are concerned?
                IDictionary<String, PropertyInfo> propInfoLookup = this.GetPropertyInfoLookup(returnType);

                // Now some integrity checks - lets make sure that every column
                // returned by the query can be packed back into the
                // return type T.
                ValidateColumnsAgainstProperties(columns, propInfoLookup, returnType);

                // Every row maps all columns by name, so a duplicate column name in the query
                // writes the same property twice, and the last one wins.
                while (reader.Read())
                {
                    // Build a instance of this type we can iterate and populate.
                    T result = new T();
                    for (int idx = 0; idx < columns.Length; ++idx)
                    {
                        PropertyInfo info = propInfoLookup[columns[idx]];
                        object value = GetValueOfType(reader, idx, info.PropertyType);
                        info.SetValue(result, value, null);
                    }
                    rowCount++;
                    yield return result;
                }
            }
            else if (returnType.IsValueType)
            {
                while (reader.Read())
                {
                    // Lets not bother looking up property names - just get a value
                    // back as the right type.
                    ++rowCount;
                    // For value types, only column 0 is read; any extra columns are ignored and
                    // not validated.
                    yield return (T)this.GetValueOfType(reader, 0, returnType);
                }
            }
            else
            {
                // Because this is an iterator, the exception is raised only on the first MoveNext,
                // not when RetrieveAll is called.
                throw new ArgumentException(String.Format("Unknown return type '{0}' encountered.", returnType));
            }
            }

            this.m_log.Message("{0} results returned.", rowCount);
            this.m_log.ProfileEnd();
        }

        /// <summary>
        /// Executes an SQL query that should only return a single row.
        /// </summary>
        /// <typeparam name="T">Type T to pack the results into</typeparam>
        /// <param name="query">Query to execute against the underlying connection.</param>
        /// <returns>Instance of type T that has its fields populated from
        /// the query results, or the default value for the type in the
        /// event the query returned no data whatsoever.
        /// </returns>
        public T RetrieveSingleRow<T>(IQuery query)
            where T : new()
        {
            this.m_log.Profile("RetrieveSingleRow");
            this.m_log.Debug(query.GetQueryString());
            VerticaCommand verticaCommand = this.m_connection.CreateCommand();
            verticaCommand.CommandText = query.GetQueryString();
            using (verticaCommand)
            using (VerticaDataReader reader = verticaCommand.ExecuteReader(System.Data.CommandBehavior.Default))
            {

            // Firstly, determine what type we're being asked to operate on.
            Type returnType = typeof(T);

            // What columns are returned by the query?
            string[] columns = this.GetColumns(reader);

            // What about the class we were told about?  What does it look like
            // as far as properties are concerned?
            IDictionary<String, PropertyInfo> propInfoLookup = this.GetPropertyInfoLookup(returnType);

            // Now some integrity checks - lets make sure that every column
            // returned by the query can be packed back into the
            // return type T.
            ValidateColumnsAgainstProperties(columns, propInfoLookup, returnType);

            // We only expect one row from the results, so lets construct a
            // new instance of type T and fill it out with the value we find.
            T result = default(T) == null ? new T() : default(T);
            // With no rows, a reference T comes back as a fresh instance with default property
            // values, not null. A value T comes back as default(T).
            if (reader.HasRows)
            {
                // Only the first row is read; any further rows are silently ignored.
                reader.Read();
                for (int idx = 0; idx < columns.Length; ++idx)
                {
                    PropertyInfo info = propInfoLookup[columns[idx]];
                    object value = GetValueOfType(reader, idx, info.PropertyType);
                    info.SetValue(result, value, null);
                }
            }

            this.m_log.ProfileEnd();
            return result;
            }
        }

        /// <summary>
        /// Executes an SQL query that only returns a scalar value from the query;
        /// i.e. a value than can be behave as a C# value.
        /// </summary>
        /// <typeparam name="T">(Scalar) type that you want the singular utput column to be returned as.</typeparam>
        /// <param name="query">Query to execute against the underlying connection.</param>
        /// <returns>Scalar value of type T from the query result.</returns>
        public T RetrieveScalar<T>(IQuery query)
        {
            this.m_log.Profile("RetrieveScalar");
            this.m_log.Debug(query.GetQueryString());
            VerticaCommand verticaCommand = this.m_connection.CreateCommand();
            verticaCommand.CommandText = query.GetQueryString();
            object scalar = verticaCommand.ExecuteScalar();
            // ExecuteScalar can give null or DBNull for an empty or NULL result; both come back
            // as default(T).
            if (scalar == null || scalar is DBNull)
            {
                this.m_log.ProfileEnd();
                return default(T);
            }
            this.m_log.ProfileEnd();
            return (T)scalar;
        }
        #endregion ISession Functions

        #region Private Methods

        /// <summary>
        /// Executes an SQL query on the target session and returns the results
        /// for processing.  NOTE: This needs to be disposed off asap once it has
        /// been processed.
        /// </summary>
        /// <param name="query">Query to execute against the underlying connection.</param>
        /// <param name="behaviour">Behaviour for the data reade</param>
        /// <returns>Resulting data reader instance.  This should be disposed off once
        /// it is processed.</returns>
        [Obsolete("Here for legacy purposes.  Don't use it anymore as it will be removed.")]
        public VerticaDataReader ExecuteQuery(String query, System.Data.CommandBehavior behaviour = System.Data.CommandBehavior.Default)
        {
            VerticaCommand verticaCommand = m_connection.CreateCommand();
            verticaCommand.CommandText = query;
            // The caller owns the returned reader and must dispose it; the command is not kept.
            return verticaCommand.ExecuteReader(behaviour);
        }

        /// <summary>
        /// Retrieves the set of columns the query eventually returns to the client.
        /// </summary>
        /// <param name="dr">Data reader instance providing the result set to query.</param>
        /// <returns>Array of strings representing the column names that the query returned from the server.</returns>
        private String[] GetColumns(System.Data.IDataReader dr)
        {
            String[] columns = new String[dr.FieldCount];
            for (int i = 0; i < dr.FieldCount; ++i)
                columns[i] = dr.GetName(i);
            return columns;
        }

        /// <summary>
        /// Retrieves and stores the property information for a specified type.
        /// </summary>
        /// <param name="type">Type to retrieve the property information for.</param>
        /// <returns>Lookup of property names to property info for a particular type.</returns>
        private IDictionary<String, PropertyInfo> GetPropertyInfoLookup(Type type)
        {
            IDictionary<String, PropertyInfo> lookup;
            // This first lookup runs without the lock. Building a dictionary and publishing it
            // under the lock lets most calls skip locking once a type is cached.
            if (!s_propertyInfos.TryGetValue(type, out lookup))
            {
                lock (s_lockObject)
                {
                    // Checked again under the lock so two threads that both missed cannot both
                    // build and store the same type.
                    if (!s_propertyInfos.TryGetValue(type, out lookup))
                    {
                        lookup = new Dictionary<String, PropertyInfo>(StringComparer.OrdinalIgnoreCase);
                        PropertyInfo[] props = type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy);
                        foreach (PropertyInfo prop in props)
                            lookup.Add(prop.Name, prop);
                        s_propertyInfos[type] = lookup;
                    }
                }
            }
            return lookup;
        }

        /// <summary>
        /// Validates the result set of one query against a type.
        /// </summary>
        /// <param name="columns">Array of column names returned by the query.</param>
        /// <param name="propInfoLookup">Lookup of property information used to pack the type with results from the query.</param>
        /// <param name="returnType">The type the results are to be packed into.</param>
        private void ValidateColumnsAgainstProperties(String[] columns,
            IDictionary<String, PropertyInfo> propInfoLookup, Type returnType)
        {
            for (int idx = 0; idx < columns.Length; ++idx)
            {
                PropertyInfo info;
                // Only checks that every column has a property. Properties with no matching column
                // keep their default values.
                if (!propInfoLookup.TryGetValue(columns[idx], out info))
                    throw new PropertyNotFoundException(returnType, columns[idx]);
            }
        }

        /// <summary>
        /// Returns a value from the underlying reader instance and returns
        /// it as a boxed Object/value for the specified intended type.
        /// 
        /// This also handles conversion from database specific types such as
        /// enumerated types, which are returned as strings by the database
        /// layer and need converting back into proper enumerated values/names.
        /// </summary>
        /// <param name="dr">Data reader positioned on the current row.</param>
        /// <param name="idx">Index of the column to read.</param>
        /// <param name="type">Type the value should be returned as.</param>
        /// <returns>The column value as the requested type.</returns>
        private Object GetValueOfType(VerticaDataReader dr, int idx, Type type)
        {
            // Lets just quickly return null (or a dummy struct) when 
            // we detect a null/DBNull from the server.
            if (dr.IsDBNull(idx))
            {
                // A database NULL becomes null for strings and a default instance otherwise. For
                // example, 0 for an int column and null for an int? column, since Activator gives
                // null for Nullable<T>.
                if (type == typeof(String))
                    return null; // NB: We return NULL here for Strings.
                return Activator.CreateInstance(type);
            }

            // Are we dealing with a basic type here?  (e.g. nullable)
            Type underlyingType = type;
            // A Nullable<T> target reads the value as T; the boxed T is then assigned to the
            // nullable property.
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
                underlyingType = type.GetGenericArguments().First();

            // Now some comparisons....
            if (underlyingType == typeof(int))
                return dr.GetInt32(idx);
            else if (underlyingType.IsEnum && dr.GetFieldType(idx) == typeof(string))
                return Enum.Parse(underlyingType, dr.GetString(idx));
            else if (underlyingType.IsEnum)
                return Enum.ToObject(underlyingType, dr.GetInt32(idx));
            else if (underlyingType == typeof(long))
                return dr.GetInt64(idx);
            else if (underlyingType == typeof(uint))
                return dr.GetUInt32(idx);
            else if (underlyingType == typeof(ulong))
                return dr.GetUInt64(idx);
            else if (underlyingType == typeof(decimal))
                return dr.GetDecimal(idx);
            else if (underlyingType == typeof(float))
                return dr.GetFloat(idx);
            else if (underlyingType == typeof(double))
                return dr.GetDouble(idx);
            else if (underlyingType == typeof(Boolean))
                return dr.GetBoolean(idx);
            else if (underlyingType == typeof(String))
                return dr.GetString(idx);
            else if (underlyingType == typeof(DateTime))
                return dr.GetDateTime(idx);
            else if (underlyingType == typeof(TimeSpan))
                return dr.GetInterval(idx);

            // Any property type not listed above, such as short or byte, ends up here.
            throw new NotSupportedException(String.Format("Unsupported type '{0}' encountered.", type));
        }
        #endregion Private Methods
    } // VerticaSession
} // LORVIVIO.Statistics.VerticaServices.DataAccess
