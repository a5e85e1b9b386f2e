/*
 * Event data that always presents one or more DataRow objects as a sequence.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace LORVIVIO.UniversalLog
{
	public class UniversalLogListenerEventArgs : EventArgs
	{
		#region Properties

		public IEnumerable<DataRow> Data
		{
			get;
			private set;
		}
		#endregion // Properties

		#region Constructor

		public UniversalLogListenerEventArgs(DataRow data)
		{
			Data = (new DataRow[] { data });
		}

		public UniversalLogListenerEventArgs(IEnumerable<DataRow> data)
		{
			// Distinct is deferred, so duplicates are dropped on each enumeration, and later
			// changes to the source show through.
			Data = data.Distinct();
		}

		#endregion // Constructor
	} // UniversalLogListenerEventArgs
} // LORVIVIO.UniversalLog
