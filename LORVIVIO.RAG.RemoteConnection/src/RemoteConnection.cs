/*
 * Keeps one shared client connection alive across instances with a static reference count:
 * constructing an instance counts it and sets up the connection, and Dispose releases it. The
 * connection is closed only once the count drops to zero. The widget helpers find a widget by path
 * and act only when it has the expected type, returning false if it is missing or of another type.
 */
using System;
using System.IO;

namespace LORVIVIO.RAG.RemoteConnection
{

	public class RemoteConnection : IDisposable
	{
		public RemoteConnection()
		{
			Connect();
		}

		static private int s_connectionCount; // control construct and destruction of connection

		static RemoteConnection()
		{
			s_connectionCount = 0;
		}

		/// <summary>
		/// The first instance (count 0 to 1) sets up the connection and returns at once; later
		/// instances, such as count 1 to 2, reconnect only if the console reports it is
		/// disconnected.
		/// </summary>
		private bool Connect()
		{
			if (s_connectionCount == 0)
			{
				s_connectionCount++;

				ragClient.Client.ConsoleOnly = false;
				ragClient.Client.SetupConnection();

				return true;

			}
			else
			{
				s_connectionCount++;
			}


			if (ragClient.Client.Context.Console.IsConnected() == false)
			{
				ragClient.Client.CloseConnections();
				ragClient.Client.SetupConnection();
			}

			return true;
		}

		/// <summary>
		/// The count never drops below zero, so going from 2 to 1 keeps the connection open, while
		/// going from 1 to 0 closes it.
		/// </summary>
		private void Disconnect()
		{
			if (s_connectionCount > 0)
			{
				s_connectionCount--;
			}

			if (s_connectionCount == 0)
			{
				ragClient.Client.CloseConnections();
			}

		}

		public bool IsConnected()
		{
			return ragClient.Client.Context.Console.IsConnected();
		}

		public bool WidgetExists(String widgetName)
		{
			ragCore.Widget w = ragClient.Client.BM.FindFirstWidgetFromPath(widgetName);

			if (w == null)
			{
				return false;
			}

			return true;
		}

		public bool PressButton(String widgetName)
		{
			ragCore.Widget w = ragClient.Client.BM.FindFirstWidgetFromPath(widgetName);

			if (w == null)
			{
				return false;
			}

			if (w is ragWidgets.WidgetButton)
			{
				ragWidgets.WidgetButton button = (ragWidgets.WidgetButton)w;
				button.Activate();
				return true;
			}

			return false;
		}

		public bool ReadDataWidget(String widgetName, out System.IO.Stream stream)
		{
			stream = null;
			ragCore.Widget w = ragClient.Client.BM.FindFirstWidgetFromPath(widgetName);

			if (w == null)
			{
				return false;
			}

			if (w is ragWidgets.WidgetData)
			{
				ragWidgets.WidgetData data = (ragWidgets.WidgetData)w;

				byte[] bytes = data.Data;

				stream = new System.IO.MemoryStream();
				stream.Write(bytes, 0, bytes.Length);
				// Rewind after writing so the caller reads from the first byte.
				stream.Position = 0;

				return true;
			}

			return false;
		}

		public bool WriteDataWidget(String widgetName, System.IO.Stream value)
		{
			ragCore.Widget w = ragClient.Client.BM.FindFirstWidgetFromPath(widgetName);

			if (w == null)
			{
				return false;
			}

			if (w is ragWidgets.WidgetData)
			{
				ragWidgets.WidgetData data = (ragWidgets.WidgetData)w;
				data.SetValue(value);
				return true;
			}

			return false;
		}

		public void Dispose()
		{
			Disconnect();
		}

	}
}
