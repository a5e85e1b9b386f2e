/*
 * Contract for a source of buffered log messages: it exposes the buffer, signals when it changes,
 * and can clear it or write it as XML.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.UniversalLog
{
	public interface IUniversalLogListener
	{
		event EventHandler<UniversalBufferChangedEventArgs> UniversalBufferChanged;
		IEnumerable<InMemoryUniversalLogTarget.BufferedMessage> Buffer { get; }

		void Clear();
		void Serialise(XmlWriter writer);
	} // IUniversalLogListener
} // LORVIVIO.UniversalLog
