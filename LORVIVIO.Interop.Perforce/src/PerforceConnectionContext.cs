using System;
using Perforce.P4;

namespace LORVIVIO.Interop.Perforce
{
	/// <summary>
	/// Represents a context for an actively running perforce connection.
	/// </summary>
	internal class PerforceConnectionContext : IPerforceConnectionContext, IDisposable
	{
		/// <summary>
		/// Initialises a new instance of the <see cref="PerforceConnectionContext"/> class.
		/// </summary>
		internal PerforceConnectionContext(P4 p4)
		{
			if (p4 == null)
			{
				throw new ArgumentNullException("p4");
			}

			this.P4 = p4;
		}

		/// <summary>
		/// Gets the P4 connection object of this context.
		/// </summary>
		public P4 P4 { get; private set; }

		/// <summary>
		/// Disposes all resources within the context.
		/// </summary>
		public void Dispose()
		{
			// The logger is disposed before the disconnect, and both fields are nulled, so a
			// second Dispose does nothing.
			if (this._logger != null)
			{
				this._logger.Dispose();
			}
			this._logger = null;

			if (this.P4 != null)
			{
				this.P4.Disconnect();
			}
			this.P4 = null;
        }

        private PerforceOutputLogger _logger;
    }
} // LORVIVIO.Interop.Perforce namespace
