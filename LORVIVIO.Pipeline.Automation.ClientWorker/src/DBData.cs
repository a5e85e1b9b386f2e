using System;

namespace LORVIVIO.Pipeline.Automation.ClientWorker.Jobs
{
    /// <summary>
    /// A float metric value and the smoke test database column it is stored in.
    /// </summary>
    class DBFloatData
    {
        /// <summary>
        /// Name of the value (appended to its owner's name to make its lookup key).
        /// </summary>
        public String Name;

        /// <summary>
        /// Column of the time series table the value goes to.
        /// </summary>
        public String DBColumn;

        public float Value;

        public DBFloatData(String name, String dbColumn)
        {
            this.Name = name;
            this.DBColumn = dbColumn;
        }
    }

    /// <summary>
    /// A 64-bit metric value (sizes in bytes) and the smoke test database column it is stored in.
    /// </summary>
    class DBBigIntData
    {
        public String Name;

        public String DBColumn;

        public ulong Value;

        public DBBigIntData(String name, String dbColumn)
        {
            this.Name = name;
            this.DBColumn = dbColumn;
        }

        /// <summary>
        /// The value, where a size is compared.
        /// </summary>
        public static implicit operator ulong(DBBigIntData data)
        {
            return (data.Value);
        }
    }
}
