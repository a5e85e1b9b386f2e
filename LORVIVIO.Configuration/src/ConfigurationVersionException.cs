/*
 * Exception for a configuration file whose version differs from the expected one; ConfigFactory's
 * registered formatter logs both numbers, plus Filename when it is set.
 */
using System;

namespace LORVIVIO.Configuration
{
		
	/// <summary>
	/// Configuration File Version Exception.
	/// </summary>
    public class ConfigurationVersionException : ConfigurationException
    {
        #region Fields
        private int _actualVersion;
        private int _expectedVersion;
        #endregion // Fields

		#region Constructor(s)
        /// <summary>
        /// Constructor.
        /// </summary>
        public ConfigurationVersionException(int actual, int expected)
        {
            // The constructor takes the actual version first and the expected second, so swapped
            // arguments would invert the logged values.
            this._actualVersion = actual;
            this._expectedVersion = expected;
        }
        #endregion // Constructor(s)

		#region Properties
		/// <summary>
		/// Read-only; both versions are fixed at construction.
		/// </summary>
		public int ExpectedVersion
		{
			get { return (_expectedVersion); }
		}
		
		public int ActualVersion
		{
			get { return (_actualVersion); }
		}
		#endregion // Properties
	}
} // LORVIVIO.Configuration namespace
