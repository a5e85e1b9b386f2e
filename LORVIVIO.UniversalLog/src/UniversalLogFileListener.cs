/*
 * Loads XML log files into the in-memory buffer inherited from the base target, so they can be
 * browsed through the listener interface. Files are parsed in turn, and each message element
 * inside a context element becomes one buffered entry. When parsing a file throws, entries read
 * before the failure stay in the buffer, HasErrors is set and one error entry is added to a
 * separate list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;

namespace LORVIVIO.UniversalLog
{
	public class UniversalLogFileListener : InMemoryUniversalLogTarget, IUniversalLogListener
	{
		#region Fields
		/// <summary>
		/// Created by both constructors before any parsing, because the catch block adds to it.
		/// </summary>
		private List<BufferedMessage> errors;
		#endregion // Fields

		#region Properties
		public bool HasParseErrors
		{
			get { return (this.errors.Count > 0); }
		}

		public IEnumerable<BufferedMessage> ParseErrors
		{
			get
			{
				foreach (BufferedMessage message in this.errors)
				{
					yield return message;
				}
			}
		}

		/// <summary>
		/// Once a file fails this stays true, because nothing resets it.
		/// </summary>
		public bool HasErrors { get; private set; }
		#endregion // Properties

		#region Constructor
		/// <summary>
		/// A file that cannot be opened throws out of the constructor, because File.Open sits
		/// outside the parse try block.
		/// </summary>
		public UniversalLogFileListener(IEnumerable<String> filenames)
		{
			this.errors = new List<BufferedMessage>();
			foreach (String filename in filenames)
			{
				DeserialiseUniversalLog(filename);
			}
		}

		public UniversalLogFileListener(String filename)
		{
			this.errors = new List<BufferedMessage>();
			DeserialiseUniversalLog(filename);
		}
		#endregion // Constructor

		#region Private Functions

		private void DeserialiseUniversalLog(String filename)
		{
			using (FileStream stream = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				// An empty file yields no messages instead of an error entry, which
				// ReadStartElement would otherwise cause.
				if (0 == stream.Length)
					return;

				DeserialiseUniversalLog(filename, stream);
			}
		}

		private void DeserialiseUniversalLog(String filename, Stream stream)
		{
			if (!File.Exists(filename))
				return;

			String contextName = null;
			// For example, logs/build.xml gives the source "build".
			String source = Path.GetFileNameWithoutExtension(filename);

			using (XmlReader reader = XmlReader.Create(stream))
			{
				try
				{
					reader.MoveToContent();
					reader.ReadStartElement();

					while (reader.MoveToContent() != XmlNodeType.None)
					{
						// Every node that is not a context start tag, including the root's end
						// tag, is read past until the document ends.
						if (!reader.IsStartElement() || reader.Name != "context")
						{
							reader.Read();
							continue;
						}

						contextName = reader.GetAttribute("name");
						if (String.IsNullOrWhiteSpace(contextName))
						{
							contextName = "Default";
						}

						// An empty context has no end tag to match ReadStartElement, so it is
						// skipped whole.
						if (reader.IsEmptyElement)
						{
							reader.Skip();
							continue;
						}

						reader.ReadStartElement();

						// Each child element is one message, and the loop stops at the context's
						// end tag.
						while (reader.MoveToContent() != XmlNodeType.EndElement)
						{
							if (!reader.IsStartElement())
							{
								reader.Skip();
							}
							long ticks;
							// When the ticks attribute is missing or not numeric, the load time in
							// UTC is used.
							DateTime timestamp = DateTime.UtcNow;
							if (Int64.TryParse(reader.GetAttribute("timestamp_ticks"), out ticks))
							{
								timestamp = new DateTime(ticks);
							}
							String contextMessage = reader.GetAttribute("context");
							if (contextMessage == null)
							{
								contextMessage = String.Empty;
							}
							String message = String.Empty;

							LogLevel level = LogLevelUtils.GetLogLevelFromXmlElementName(reader.Name);
							if (reader.IsEmptyElement)
							{
								reader.Skip();
							}
							else
							{
								reader.ReadStartElement();
								// Only a text node becomes the message body; for any other content
								// the message stays empty.
								if (reader.NodeType == XmlNodeType.Text)
								{
									message = reader.ReadString();
									reader.ReadEndElement();
								}
								else
								{
									reader.ReadEndElement();
								}
							}
							base.AddLogMessage(source, contextName, contextMessage, level, message, message, timestamp);
						}
					}
				}
				catch (Exception ex)
				{
					HasErrors = true;

					// The context name is reused for the error entry, for example "File Parsing
					// Error: build.xml".
					contextName = "File Parsing Error: " + Path.GetFileName(filename);
					this.errors.Add(new BufferedMessage(source, LogLevel.Error, contextName, string.Empty, ex.Message, ex.Message, DateTime.UtcNow));
				}
			}
		}
		#endregion // Private Functions

		#region IUniversalLogListener Implementation

		/// <summary>
		/// These members forward to the base target, so both views share one buffer and event.
		/// </summary>
		event EventHandler<UniversalBufferChangedEventArgs> IUniversalLogListener.UniversalBufferChanged
		{
			add
			{
				base.UniversalBufferChanged += value;
			}

			remove
			{
				base.UniversalBufferChanged -= value;
			}
		}

		IEnumerable<InMemoryUniversalLogTarget.BufferedMessage> IUniversalLogListener.Buffer
		{
			get { return (base.Buffer); }
		}

		void IUniversalLogListener.Clear()
		{
			base.Clear();
		}

		void IUniversalLogListener.Serialise(XmlWriter writer)
		{
			base.Serialise(writer);
		}
		#endregion IUniversalLogListener Implementation

		#region Base Overrides
		protected override void DisposeManagedResources()
		{
		}
		#endregion // Base Overrides
	} // UniversalLogFileListener
} // LORVIVIO.UniversalLog
