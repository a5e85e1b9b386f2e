/*
 * Lets native callers drive a remote game connection through one process-wide object. Native ANSI
 * strings arrive as sbyte pointers, are copied into managed strings and are passed to widget and
 * console clients that RagClientFactory builds for the current GameConnection. AssignProxyAddress
 * must run first: it takes the first connection found for the proxy address, registers a
 * DummySubscription for connection events, and stores both in static fields that the other methods
 * read. Each widget or console call asks the factory for a new client; without a connection it
 * does nothing and returns a default. Exceptions are caught, written with Debug.WriteLine (kept
 * compiled by the DEBUG define above in any build configuration) and turned into default results.
 */
#define DEBUG
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using LORVIVIO.Rag.Contracts.Data;
using LORVIVIO.Rag.Contracts.Services;
using LORVIVIO.Platform;
using LORVIVIO.Rag.Clients;
using System.Runtime.InteropServices;
using System.ServiceModel; 

namespace AlmeZo
{
    /// <summary>
    /// Receives connection events for one GameConnection and remembers whether that connection is
    /// still up. The status starts true, and a disconnect of that connection turns it false for the
    /// life of the object.
    /// </summary>
    class DummySubscription : IConnectionEvents
    {
        /// <summary>
        /// The connection being watched; it is cleared once that connection disconnects, so later
        /// disconnect events compare against null and are ignored.
        /// </summary>
        GameConnection _gameConnection;
        /// <summary>
        /// Read by RemoteClientWrapper.IsConnected through GetGameStatus.
        /// </summary>
        private bool _gameStatus;

        public DummySubscription(GameConnection connection)
        {
            _gameConnection = connection;
            _gameStatus = true;
        }

        /// <summary>
        /// Connect events are ignored, so the status never returns to true here; AssignProxyAddress
        /// instead builds a new DummySubscription.
        /// </summary>
        public virtual void OnGameConnected(GameConnection connection)
        {
        }

        public virtual void OnGameDisconnected(GameConnection connection)
        {
            // Only a disconnect of the watched connection counts, matched with Equals; events for
            // other connections leave the status as it is.
            if (null != _gameConnection && _gameConnection.Equals(connection))
            {
                _gameStatus = false;
                _gameConnection = null;
            }
        }

        /// <summary>
        /// U1 marshals the bool as a single byte for native callers; the same attribute is used on
        /// the other bool results below.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool GetGameStatus()
        {
            return _gameStatus;
        }
    }
    
    /// <summary>
    /// Singleton facade: all fields are static, so every caller of GetInstance shares the same
    /// connection and watcher.
    /// </summary>
    public class RemoteClientWrapper
    {
        #region Constructos and Instance
        /// <summary>
        /// Only the initializer of _instance calls this, so the null assignment runs once, during
        /// type initialization.
        /// </summary>
        private RemoteClientWrapper()
        {
            _gameConnection = null;
        }

        /// <summary>
        /// Returns the one instance built by the static field initializer; it is never null.
        /// </summary>
        public static RemoteClientWrapper GetInstance()
        {
            return _instance;
        }
        #endregion
        #region Public API
        /// <summary>
        /// Returns true only when a connection was found and the subscription call completed; an
        /// empty result or any exception returns false.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool AssignProxyAddress(sbyte* proxyAddress)
        {
            try
            {
                // proxyAddress must be a null-terminated ANSI string; it is copied into a managed
                // string before the lookup.
                IEnumerable<GameConnection> connections = RagClientFactory.GetGameConnections(new string(proxyAddress));

                // With no connections nothing is changed and control falls through to return
                // false, so a connection assigned earlier stays in place.
                if (connections.Any())
                {
                    // When several connections are reported, only the first is used.
                    _gameConnection = connections.First();
                    // A new watcher is made for each assignment, so IsConnected starts out true
                    // again for the new connection.
                    _dummy = new DummySubscription(_gameConnection);

                    // The dummy is the event sink, so its OnGameDisconnected is what sets the flag
                    // that IsConnected reads to false.
                    _subscriptionClient = RagClientFactory.CreateConnectionSubscriptionClient(_dummy);
                    // If this call throws, the fields assigned above keep their new values; the
                    // catch only logs the message and returns false.
                    _subscriptionClient.Subscribe();
                    return (true);
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, without the stack trace. SendSyncCommand
                // and SendCommand log in the same form.
                String inner = ex.Message;
                String message = "DEBUG: '" + inner + "'";
                Debug.WriteLine(message);
                return (false);
            }
			
            return (false);
        }

        /// <summary>
        /// Asks the factory for a widget client on every call. It returns null before
        /// AssignProxyAddress succeeds or after Disconnect, and every widget method below checks
        /// for that null.
        /// </summary>
        public WidgetClient CreateWidgetClient()
        {
            if (null != _gameConnection)
            {
                return RagClientFactory.CreateWidgetClient(_gameConnection);
            }
            return (null);
        }

        /// <summary>
        /// Same as CreateWidgetClient but for console commands; SendCommand depends on its null
        /// result when no connection is set.
        /// </summary>
        public ConsoleClient CreateConsoleClient()
        {
            if (null != _gameConnection)
            {
                return RagClientFactory.CreateConsoleClient(_gameConnection);
            }
            return (null);
        }

        /// <summary>
        /// Returns false when no subscription was ever made or after Disconnect. Otherwise it
        /// returns the watcher's flag, which turns false once that connection reports a disconnect.
        /// It does not contact the game itself.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsConnected()
        {
            if (null != _dummy)
            {
                return _dummy.GetGameStatus();
            }
            else
            {
                return (false);
            }
        }

        /// <summary>
        /// Clears the connection and watcher, so IsConnected reports false and every widget and
        /// console call takes its null-client path until AssignProxyAddress succeeds again. The
        /// subscription client field is not changed.
        /// </summary>
        public void Disconnect()
        {
            _gameConnection = null;
            _dummy = null;
        }

        /// <summary>
        /// Returns the connection's platform name as a new ANSI buffer, or null when there is no
        /// connection. The caller owns the buffer and releases it with Marshal.FreeHGlobal.
        /// </summary>
        public unsafe sbyte* GetPlatform()
        {
            if (null != _gameConnection)
            {
                IntPtr ptr = Marshal.StringToHGlobalAnsi(_gameConnection.Platform);                
                return ((sbyte*)ptr.ToPointer());
            }
            return (null);
        }

        /// <summary>
        /// The widget methods below share one pattern: get a new client, call it inside try, and on
        /// an exception log the id or path with the message and return a default. Here the default
        /// is false, the same answer as for a widget that does not exist.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool WidgetExists(UInt32 widgetId)
        {
            WidgetClient client = CreateWidgetClient();
            if (null != client)
            {
                try
                {
                    return (client.WidgetExists(widgetId));
                }
                catch (Exception e)
                {
                    String inner = e.Message;
                    String message = "DEBUG: '" + widgetId.ToString() + "' - " + inner;

                    Debug.WriteLine(message);
                }
            }
            return (false);
        }

        /// <summary>
        /// Path overloads take a null-terminated ANSI path. It is converted once for the call and
        /// again for the log message.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool WidgetExists(sbyte* widgetPath)
        {
            WidgetClient client = CreateWidgetClient();
            if (null != client)
            {
                try
                {
                    return (client.WidgetExists(new String(widgetPath)));
                }
                catch (Exception e)
                {
                    String inner = e.Message;
                    String message = "DEBUG: '" + new String(widgetPath) + "' - " + inner;

                    Debug.WriteLine(message);
                }
            }
            return (false);
        }
       
        public unsafe UInt32 GetWidgetId(sbyte* widgetPath)
        {
            WidgetClient client = CreateWidgetClient();
            if (null != client)
            {
                try
                {
                    return (client.GetWidgetId(new String(widgetPath)));
                }
                catch (Exception e)
                {

                    String inner = e.Message;
                    String message = "DEBUG: '" + new String(widgetPath) + "' - " + inner;

                    Debug.WriteLine(message);
                }
            }
            // UInt32.MaxValue marks both a missing connection and a failed lookup, so callers
            // should test for it before using the id.
            return (UInt32.MaxValue);
        }
        
        
        /// <summary>
        /// Write methods return nothing, so a missing connection or a remote failure shows up only
        /// in the debug output.
        /// </summary>
        public void WriteBoolWidget(UInt32 widgetId, [MarshalAs(UnmanagedType.U1)] bool value)
        {
            WidgetClient client = CreateWidgetClient();
            if (null != client)
            {
                try
                {
                    client.WriteBoolWidget(widgetId, value);
                }
                catch (Exception e)
                {
                    String inner = e.Message;
                    String message = "DEBUG: '" + widgetId.ToString() + "' - " + inner;

                    Debug.WriteLine(message);
                }
            }
        }
        
        public unsafe void WriteBoolWidget(sbyte* widgetPath, [MarshalAs(UnmanagedType.U1)] bool value)
        {
            WidgetClient client = CreateWidgetClient();
            if (null != client)
            {
                try
                {
                    client.WriteBoolWidget(new String(widgetPath), value);
                }
                catch (Exception e)
                {
                    String inner = e.Message;
                    String message = "DEBUG: '" + new String(widgetPath) + "' - " + inner;

                    Debug.WriteLine(message);
                }
            }
        }

        public void WriteFloatWidget(UInt32 widgetId, float value)
        {
            WidgetClient client = CreateWidgetClient();
            if (null != client)
            {
                try
                {
                    client.WriteFloatWidget(widgetId, value);
                }
                catch (Exception e)
                {
                    String inner = e.Message;
                    String message = "DEBUG: '" + widgetId.ToString() + "' - " + inner;

                    Debug.WriteLine(message);
                }
            }
        }

        public unsafe void WriteFloatWidget(sbyte* widgetPath, float value)
        {
            WidgetClient client = CreateWidgetClient();
            if (null != client)
            {
                try
                {
                    client.WriteFloatWidget(new String(widgetPath), value);
                }
                catch (Exception e)
                {
                    String inner = e.Message;
                    String message = "DEBUG: '" + new String(widgetPath) + "' - " + inner;

                    Debug.WriteLine(message);
                }
            }
        }

        public void WriteIntWidget(UInt32 widgetId, Int32 value)
        {
            WidgetClient client = CreateWidgetClient();
            if (null != client)
            {
                try
                {
                    client.WriteIntWidget(widgetId, value);
                }
                catch (Exception e)
                {
                    String inner = e.Message;
                    String message = "DEBUG: '" + widgetId.ToString() + "' - " + inner;

                    Debug.WriteLine(message);
                }
            }
        }

        public unsafe void WriteIntWidget(sbyte* widgetPath, Int32 value)
        {
            WidgetClient client = CreateWidgetClient();
            if (null != client)
            {
                try
                {
                    client.WriteIntWidget(new String(widgetPath), value);
                }
                catch (Exception e)
                {
                    String inner = e.Message;
                    String message = "DEBUG: '" + new String(widgetPath) + "' - " + inner;

                    Debug.WriteLine(message);
                }
            }
        }

        /// <summary>
        /// Both the path or id and the value come from native code; value must also be a
        /// null-terminated ANSI string.
        /// </summary>
        public unsafe void WriteStringWidget(UInt32 widgetId, sbyte* value)
        {
            WidgetClient client = CreateWidgetClient();
            if (null != client)
            {
                try
                {
                    client.WriteStringWidget(widgetId, new string(value));
                }
                catch (Exception e)
                {
                    String inner = e.Message;
                    String message = "DEBUG: '" + widgetId.ToString() + "' - " + inner;

                    Debug.WriteLine(message);
                }
            }
        }

        public unsafe void WriteStringWidget(sbyte* widgetPath, sbyte* value)
        {
            WidgetClient client = CreateWidgetClient();
            if (null != client)
            {
                try
                {
                    client.WriteStringWidget(new String(widgetPath), new String(value));
                }
                catch (Exception e)
                {
                    String inner = e.Message;
                    String message = "DEBUG: '" + new String(widgetPath) + "' - " + inner;

                    Debug.WriteLine(message);
                }
            }
        }

        /// <summary>
        /// Copies length bytes starting at value into a managed array before sending. For example,
        /// length 4 copies the bytes at value through value+3, and length 0 sends an empty array.
        /// </summary>
        public unsafe void WriteDataWidget(UInt32 widgetId, void* value, Int32 length)
        {
            WidgetClient client = CreateWidgetClient();
            if (null != client)
            {
                try
                {
                    IntPtr pv = new IntPtr(value);
                    // A negative length throws here, and the catch below logs it the same way as a
                    // remote failure.
                    byte[] data = new byte[length];
                    Marshal.Copy(pv, data, 0, length);
                    client.WriteDataWidget(widgetId, data);
                }
                catch (Exception e)
                {
                    String inner = e.Message;
                    String message = "DEBUG: '" + widgetId.ToString() + "' - " + inner;

                    Debug.WriteLine(message);
                }
            }
        }

        public unsafe void WriteDataWidget(sbyte* widgetPath, void* value, Int32 length)
        {
            WidgetClient client = CreateWidgetClient();
            if (null != client)
            {
                try
                {
                    IntPtr pv = new IntPtr(value);
                    byte[] data = new byte[length];
                    Marshal.Copy(pv, data, 0, length);
                    client.WriteDataWidget(new String(widgetPath), data);
                }
                catch (Exception e)
                {
                    String inner = e.Message;
                    String message = "DEBUG: '" + new String(widgetPath) + "' - " + inner;

                    Debug.WriteLine(message);
                }
            }
        }

        /// <summary>
        /// Read methods return fixed defaults when there is no client or the call throws: false for
        /// bools, -1.0f for floats, -1 for ints and null for strings and data.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool ReadBoolWidget(UInt32 widgetId)
        {
            WidgetClient client = CreateWidgetClient();
            if (null != client)
            {
                try
                {
                    return (client.ReadBoolWidget(widgetId));
                }
                catch (Exception e)
                {
                    String inner = e.Message;
                    String message = "DEBUG: '" + widgetId.ToString() + "' - " + inner;

                    Debug.WriteLine(message);
                }
            }
            return (false);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool ReadBoolWidget(sbyte* widgetPath)
        {
            WidgetClient client = CreateWidgetClient();
            if (null != client)
            {
                try
                {
                    return (client.ReadBoolWidget(new String(widgetPath)));
                }
                catch (Exception e)
                {
                    String inner = e.Message;
                    String message = "DEBUG: '" + new String(widgetPath) + "' - " + inner;

                    Debug.WriteLine(message);
                }
            }
            return (false);
        }

        public float ReadFloatWidget(UInt32 widgetId)
        {
            WidgetClient client = CreateWidgetClient();
            if (null != client)
            {
                try
                {
                    return (client.ReadFloatWidget(widgetId));
                }
                catch (Exception e)
                {
                    String inner = e.Message;
                    String message = "DEBUG: '" + widgetId.ToString() + "' - " + inner;

                    Debug.WriteLine(message);
                }
            }
            // The same -1.0f also comes back from a widget that really holds -1.0, so this value
            // alone does not show that the read failed.
            return (-1.0f);
        }

        public unsafe float ReadFloatWidget(sbyte* widgetPath)
        {
            WidgetClient client = CreateWidgetClient();
            if (null != client)
            {
                try
                {
                    return (client.ReadFloatWidget(new String(widgetPath)));
                }
                catch (Exception e)
                {
                    String inner = e.Message;
                    String message = "DEBUG: '" + new String(widgetPath) + "' - " + inner;

                    Debug.WriteLine(message);
                }
            }
            return (-1.0f);
        }

        public Int32 ReadIntWidget(UInt32 widgetId)
        {
            WidgetClient client = CreateWidgetClient();
            if (null != client)
            {
                try
                {
                    return (client.ReadIntWidget(widgetId));
                }
                catch (Exception e)
                {
                    String inner = e.Message;
                    String message = "DEBUG: '" + widgetId.ToString() + "' - " + inner;

                    Debug.WriteLine(message);
                }
            }
            // As with the float read, -1 can also be a real widget value.
            return (-1);
        }

        public unsafe Int32 ReadIntWidget(sbyte* widgetPath)
        {
            WidgetClient client = CreateWidgetClient();
            if (null != client)
            {
                try
                {
                    return (client.ReadIntWidget(new String(widgetPath)));
                }
                catch (Exception e)
                {
                    String inner = e.Message;
                    String message = "DEBUG: '" + new String(widgetPath) + "' - " + inner;

                    Debug.WriteLine(message);
                }
            }
            return (-1);
        }

        /// <summary>
        /// Returns a new unmanaged ANSI copy of the widget's text; the caller must free it with
        /// Marshal.FreeHGlobal.
        /// </summary>
        public unsafe sbyte* ReadStringWidget(UInt32 widgetId)
        {
            WidgetClient client = CreateWidgetClient();
            if (null != client)
            {
                try
                {
                    // The conversion runs inside try, so a failure while building the buffer is
                    // logged and also ends in null.
                    IntPtr str = Marshal.StringToHGlobalAnsi(client.ReadStringWidget(widgetId));
                    return ((sbyte*)str.ToPointer());
                }
                catch (Exception e)
                {
                    String inner = e.Message;
                    String message = "DEBUG: '" + widgetId.ToString() + "' - " + inner;

                    Debug.WriteLine(message);
                }
            }
            return (null);
        }

        public unsafe sbyte* ReadStringWidget(sbyte* widgetPath)
        {
            WidgetClient client = CreateWidgetClient();
            if (null != client)
            {
                try
                {
                    IntPtr str = Marshal.StringToHGlobalAnsi(client.ReadStringWidget(new String(widgetPath)));
                    return ((sbyte*)str.ToPointer());
                }
                catch (Exception e)
                {
                    String inner = e.Message;
                    String message = "DEBUG: '" + new String(widgetPath) + "' - " + inner;

                    Debug.WriteLine(message);
                }
            }
            return (null);
        }

        /// <summary>
        /// Binary contents come back as text. BitConverter.ToString writes each byte as two hex
        /// digits joined by hyphens, so the bytes 0x01, 0xAB, 0xFF become "01-AB-FF", which is
        /// three characters per byte minus one. An empty array gives an empty string, and the
        /// buffer is the caller's to free.
        /// </summary>
        public unsafe sbyte* ReadDataWidget(UInt32 widgetId)
        {
            WidgetClient client = CreateWidgetClient();
            if (null != client)
            {
                try
                {
                    IntPtr str = Marshal.StringToHGlobalAnsi(BitConverter.ToString(client.ReadDataWidget(widgetId)));
                    return ((sbyte*)str.ToPointer());
                }
                catch (Exception e)
                {
                    String inner = e.Message;
                    String message = "DEBUG: '" + widgetId.ToString() + "' - " + inner;

                    Debug.WriteLine(message);
                }
            }
            return (null);
        }

        public unsafe sbyte* ReadDataWidget(sbyte* widgetPath)
        {
            WidgetClient client = CreateWidgetClient();
            if (null != client)
            {
                try
                {
                    IntPtr str = Marshal.StringToHGlobalAnsi(BitConverter.ToString(client.ReadDataWidget(new String(widgetPath))));
                    return ((sbyte*)str.ToPointer());
                }
                catch (Exception e)
                {
                    String inner = e.Message;
                    String message = "DEBUG: '" + new String(widgetPath) + "' - " + inner;

                    Debug.WriteLine(message);
                }
            }
            return (null);
        }

        /// <summary>
        /// Passes timeout to the widget client unchanged; failures are logged without a widget id.
        /// </summary>
        public void SendSyncCommand(UInt32 timeout)
        {
            WidgetClient client = CreateWidgetClient();
            if (null != client)
            {
                try
                {
                    client.SendSyncCommand(timeout);
                }
                catch (Exception ex)
                {
                    String inner = ex.Message;
                    String message = "DEBUG: '" + inner + "'";
                    Debug.WriteLine(message);
                }
            }
        }
        
        public void PressButton(UInt32 widgetId)
        {
            WidgetClient client = CreateWidgetClient();
            if (null != client)
            {
                try
                {
                    client.PressButton(widgetId);
                }
                catch (Exception e)
                {
                    String inner = e.Message;
                    String message = "DEBUG: '" + widgetId.ToString() + "' - " + inner;

                    Debug.WriteLine(message);
                }
            }
        }
        
        public unsafe void PressButton(sbyte* widgetPath)
        {
            WidgetClient client = CreateWidgetClient();
            if (null != client)
            {
                try
                {
                    client.PressButton(new String(widgetPath));
                }
                catch (Exception e)
                {
                    String inner = e.Message;
                    String message = "DEBUG: '" + new String(widgetPath) + "' - " + inner;

                    Debug.WriteLine(message);
                }
            }
        }

        /// <summary>
        /// vcrButton is passed on as given; the VCRButton values are defined outside this class.
        /// </summary>
        public void PressVCRButton(UInt32 widgetId, VCRButton vcrButton)
        {
            WidgetClient client = CreateWidgetClient();
            if (null != client)
            {
                try
                {
                    client.PressVCRButton(widgetId, vcrButton);
                }
                catch (Exception e)
                {
                    String inner = e.Message;
                    String message = "DEBUG: '" + widgetId.ToString() + "' - " + inner;

                    Debug.WriteLine(message);
                }
            }
        }
        
        public unsafe void PressVCRButton(sbyte* widgetPath, VCRButton vcrButton)
        {
            WidgetClient client = CreateWidgetClient();
            if (null != client)
            {
                try
                {
                    client.PressVCRButton(new String(widgetPath), vcrButton);
                }
                catch (Exception e)
                {
                    String inner = e.Message;
                    String message = "DEBUG: '" + new String(widgetPath) + "' - " + inner;

                    Debug.WriteLine(message);
                }
            }
        }
        #endregion

        #region Console Client API
        /// <summary>
        /// Runs a console command and returns its response as a caller-owned ANSI buffer. It
        /// returns null when there is no connection, when the command errored or timed out, or when
        /// the call threw.
        /// </summary>
        public unsafe sbyte* SendCommand(sbyte* command)
        {
            ConsoleClient client = CreateConsoleClient();
            if (null != client)
            {
                try
                {
                    // The command text is copied from the native ANSI string before it is sent.
                    ConsoleCommandResponse ret = client.ExecuteCommand(new string(command));
                    // Errored and Timedout results carry ExceptionDetails instead of a usable
                    // Response. Those details go to Module1.DebugWrite and control falls through
                    // to return null; every other state returns Response.
                    if (ConsoleCommandExecutionState.Errored == ret.State ||
                        ConsoleCommandExecutionState.Timedout == ret.State)
                    {
                        Module1.DebugWrite(ret.ExceptionDetails);
                    }
                    else
                    { 
                        IntPtr str = Marshal.StringToHGlobalAnsi(ret.Response);
                        return ((sbyte*)str.ToPointer());
                    }
                }
                catch (Exception e)
                {
                    String inner = e.Message;
                    String message = "DEBUG: '" + inner + "'";
                    Debug.WriteLine(message);
                }
            }
            return (null);
        }
        #endregion

        #region Widget BankReference API
        /// <summary>
        /// Bank reference calls pass the id or path on to the widget client; as with writes,
        /// failures reach only the debug output.
        /// </summary>
        public void AddBankReference(UInt32 widgetId)
        {
            WidgetClient client = CreateWidgetClient();
            if (null != client)
            {
                try
                {
                    client.AddBankReference(widgetId);
                }
                catch (Exception e)
                {
                    String inner = e.Message;
                    String message = "DEBUG: '" + widgetId.ToString() + "' - " + inner;

                    Debug.WriteLine(message);
                }
            }
        }
        
        public unsafe void AddBankReference(sbyte* widgetPath)
        {
            WidgetClient client = CreateWidgetClient();
            if (null != client)
            {
                try
                {
                    client.AddBankReference(new String(widgetPath));
                }
                catch (Exception e)
                {
                    String inner = e.Message;
                    String message = "DEBUG: '" + new String(widgetPath) + "' - " + inner;

                    Debug.WriteLine(message);
                }
            }
        }

        public void RemoveBankReference(UInt32 widgetId)
        {
            WidgetClient client = CreateWidgetClient();
            if (null != client)
            {
                try
                {
                    client.RemoveBankReference(widgetId);
                }
                catch (Exception e)
                {
                    String inner = e.Message;
                    String message = "DEBUG: '" + widgetId.ToString() + "' - " + inner;

                    Debug.WriteLine(message);
                }
            }
        }

        public unsafe void RemoveBankReference(sbyte* widgetPath)
        {
            WidgetClient client = CreateWidgetClient();
            if (null != client)
            {
                try
                {
                    client.RemoveBankReference(new String(widgetPath));
                }
                catch (Exception e)
                {
                    String inner = e.Message;
                    String message = "DEBUG: '" + new String(widgetPath) + "' - " + inner;

                    Debug.WriteLine(message);
                }
            }
        }
        #endregion Widget BankReference API

        #region Fields
        /// <summary>
        /// Shared by the single instance: AssignProxyAddress writes these fields and Disconnect
        /// clears the connection and the watcher.
        /// </summary>
        private static GameConnection _gameConnection;
        /// <summary>
        /// Set by AssignProxyAddress after the watcher exists.
        /// </summary>
        private static ConnectionSubscriptionClient _subscriptionClient;
        /// <summary>
        /// The source of IsConnected's answer; null means not connected.
        /// </summary>
        private static DummySubscription _dummy;
        /// <summary>
        /// Initialized after the three fields above, because static field initializers run in
        /// textual order.
        /// </summary>
        private static RemoteClientWrapper _instance = new RemoteClientWrapper(); 
        #endregion
    }
}
