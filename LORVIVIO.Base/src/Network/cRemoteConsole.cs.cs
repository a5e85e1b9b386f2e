using System;
using System.Collections.Generic;
using LORVIVIO.Base.Math;
using System.Net.Sockets;
using System.Text;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.Base.Network
{
    /// <summary>
    /// Implements a console TCP client that communicates with the game's console tool.
    /// This class can be used to read, write, and create widgets.
    /// </summary>
    [Obsolete("This needs to be moved to a RAG interface library and documented.")]
    public class cRemoteConsole
    {
        //Attributes
        protected System.Net.Sockets.TcpClient m_Client;
        protected NetworkStream m_Stream;
        protected ILog m_log;
        protected ASCIIEncoding m_Encoder;
        #region Attribute Accessors
        public delegate void DisconnectEventHandler(object sender, EventArgs e);
        /// <summary>
        /// Raised only from SendCommand when a send or receive throws, never from DisconnectConsole
        /// itself.
        /// </summary>
        public event DisconnectEventHandler Disconnect;
        #endregion

        /// <summary>
        /// Constructor. Initialises the log and the encoder.
        /// </summary>
        public cRemoteConsole()
        {
            // Make sure the log factory is initialised as this
            // won't be able to create a log otherwise!
            LogFactory.Initialize(null, true);

            // The log can only be created after the factory is initialised above.
            this.m_log = LogFactory.CreateUniversalLog("RemoteConsole");
            this.m_Encoder = new ASCIIEncoding();
        }

        /// <summary>
        /// Connects to default localhost at port 5105.
        /// </summary>
        public bool Connect()
        {
            return Connect(System.Net.IPAddress.Loopback.ToString(), 5105);
        }

        /// <summary>
        /// Connects to the specified host at port 5105.
        /// </summary>
        /// <param name="hostname"></param>
        public bool Connect(string hostname)
        {
            return Connect(hostname, 5105);
        }

        /// <summary>
        /// Connects to the specified host and port
        /// </summary>
        /// <param name="hostname"></param>
        /// <param name="port"></param>
        public bool Connect(string hostname, int port)
        {
            this.m_log.Message("Attempting to connect to {0}:{1}", hostname, port);
            try
            {
                // The TcpClient constructor connects synchronously and throws on failure. Errors
                // are logged and reported as false rather than thrown.
                this.m_Client = new System.Net.Sockets.TcpClient(hostname, port);
                // The stream is owned by the client. Both are closed together in
                // DisconnectConsole.
                this.m_Stream = this.m_Client.GetStream();
                this.m_log.Message("Connection successfully established.");
            }
            catch (System.Exception ex)
            {
                this.m_log.Exception(ex, "Connection failed.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true if the console is connected and ready to receive data. Returns false
        /// if this is no longer the case.
        /// </summary>
        public bool IsConnected()
        {
            // Do not modify m_Client.
            if (this.m_Client == null)
            {
                return false;
            }

            // Code taken from
            //
            // msdn2.microsoft.com/en-us/library/system.net.sockets.tcpclient.connected.aspx
            //
            if ((this.m_Client.Client.Poll(0, SelectMode.SelectRead)))
            {
                byte[] buff = new byte[1];
                try
                {
                    if (this.m_Client.Client.Receive(buff, SocketFlags.Peek) == 0)
                    {
                        return false;
                    }
                }
                catch (System.Exception)
                {
                    return false;
                }
            }

            // Connected only reports the state as of the last socket operation, so the poll above
            // is what catches a peer that has gone away.
            return this.m_Client.Connected;
        }

        /// <summary>
        /// Disconnects from the game.
        /// </summary>
        public void DisconnectConsole()
        {
            if (this.m_Client != null)
            {
                this.m_log.Message("Disconnecting console.");
                try
                {
                    // The stream is closed before its client. Both fields are cleared even when
                    // closing throws, so the object always ends up disconnected.
                    this.m_Stream.Close();
                    this.m_Client.Close();
                    this.m_log.Message("Connection successfully closed.");
                }
                catch (System.Exception ex)
                {
                    this.m_log.Exception(ex, "Disconnection failed.");
                }
                this.m_Client = null;
                this.m_Stream = null;
            }
        }

        /// <summary>
        /// Send a command to the game via the console.  Will return a
        /// string containing the game's response.  This method can be
        /// dangerous and may cause RAG connection to lock up.  Use with caution.
        /// </summary>
        /// <param name="command">What to send to the console (typically a command)</param>
        /// <returns>Result of the command in string form.</returns>
        public string SendCommand(string command)
        {
            try
            {
                // Returns null without raising Disconnect when Connect never succeeded or the
                // console was disconnected. Every Write method treats null as failure.
                if (this.m_Stream == null)
                {
                    return (null);
                }
                byte[] result = this.m_Encoder.GetBytes(command);
                this.m_Stream.Write(result, 0, result.Length);
                // Each command ends with a single newline. The game reads the next command only
                // after it.
                this.m_Stream.WriteByte((byte)'\n');
                this.m_Stream.Flush();

                string resultString = "";
                result = new byte[256];
                int index = 0;
                bool done = false;

                // Reads one byte at a time until a zero byte or the end of the stream. Nothing
                // times out here, so a reply that never arrives blocks the caller.
                while (done == false)
                {
                    int temp = this.m_Stream.ReadByte();
                    // ReadByte returns -1 when the stream is closed. Whatever was decoded before
                    // that is returned, and any bytes still in the buffer are dropped.
                    if (temp < 0)
                    {
                        done = true;
                    }
                    else
                    {
                        result[index] = (byte)temp;
                        index++;
                        if (temp == 0)
                        {
                            // A zero byte ends the reply. It is stored in the buffer and counted
                            // in index, so index-1 leaves the terminator out of the text. With
                            // "42" then zero, index reaches 3 and two characters are decoded.
                            resultString += this.m_Encoder.GetString(result, 0, index-1);
                            done = true;
                        }
                        else if (index == 255)
                        {
                            resultString += this.m_Encoder.GetString(result, 0, index);
                            index = 0;
                        }
                    }
                }
                return (resultString);
            }
            catch (System.Exception ex)
            {
                // Any read or write failure drops the connection, so later calls see m_Stream as
                // null and return null at once. Subscribers hear about it through Disconnect.
                this.m_log.Exception(ex, "Failed to execute command.");
                this.DisconnectConsole();
                // The event is raised after the fields are cleared. A handler that calls
                // IsConnected sees false.
                if (this.Disconnect != null)
                {
                    this.Disconnect(this, EventArgs.Empty);
                }
                return (null);
            }
        }

        /// <summary>
        /// This takes advantage of a new built-in console command, called "sync."  It needs to be called to force unprocessed requests
        /// into the queue, but it also sends an extra heartbeat to the engine telling that rag is still alive.  It doesn't perform any
        /// operation on or outside the engine at all, so it is safe to call this method.
        /// </summary>
        /// <returns>Result of the command in string form.</returns>
        public string SendSyncCommand()
        {
            // sync is sent like any command and shares the same blocking and failure behaviour.
            return (SendCommand("sync"));
        }

        /// <summary>
        /// Sends a command to the game and returns the corresponding string.
        /// NOTE: It is assumed that the widget exists.  If the widget does
        /// not exist, this method may block indefinitely.
        /// </summary>
        /// <param name="widgetname">Name of the widget (include bank\\widget for full path)</param>
        /// <returns>Result of the command in string form.</returns>
        protected string SendWidgetCommand(string widgetname, string args)
        {
            string command;
            // The name is quoted so a path with spaces stays in one argument. args follows after
            // one space, and may be empty for a read.
            command = "widget \"" + widgetname + "\" " + args;
            return SendCommand(command);
        }

        /// <summary>
        /// Sends a request for the current value of a widget and returns the result as a float.
        /// NOTE: Loss of accuracy may occur since values are converted to string during transmission.
        /// < /summary>
        /// <param name="widgetname">Name of the widget to read (include bank\\widget for full path)</param>
        /// <returns>Current value of the requested widget as a float.</returns>
        public float ReadFloatWidget(string widgetName)
        {
            string result;
            result = SendWidgetCommand(widgetName, "");
            // Convert.ToSingle returns 0 for a null reply, so a lost connection reads as 0. Text
            // that is not a number throws FormatException. Parsing follows the current culture.
            return (System.Convert.ToSingle(result));
        }

        /// <summary>
        /// Sends a request for the current value of a widget's minimum and returns the result as a float.
        /// NOTE: Loss of accuracy may occur since values are converted to string during transmission.
        /// < /summary>
        /// <param name="widgetname">Name of the widget whose minimum to read (include bank\\widget for full path)</param>
        /// <returns>Current minimum of the requested widget as a float.</returns>
        public float ReadFloatWidgetMinimum(string widgetName)
        {
            string result;
            // -min and -max take the place of a value, so the reply is the bound and the widget is
            // not changed.
            result = SendWidgetCommand(widgetName, "-min");
            return (System.Convert.ToSingle(result));
        }

        /// <summary>
        /// Sends a request for the current value of a widget's maximum and returns the result as a float.
        /// NOTE: Loss of accuracy may occur since values are converted to string during transmission.
        /// < /summary>
        /// <param name="widgetname">Name of the widget whose maximum to read (include bank\\widget for full path)</param>
        /// <returns>Current maximum of the requested widget as a float.</returns>
        public float ReadFloatWidgetMaximum(string widgetName)
        {
            string result;
            result = SendWidgetCommand(widgetName, "-max");
            return (System.Convert.ToSingle(result));
        }

        /// <summary>
        /// Sends a request for the current value of a widget and returns the result as an integer.
        /// NOTE: Loss of accuracy may occur since values are converted to string during transmission.
        /// < /summary>
        /// <param name="widgetname">Name of the widget to read (include bank\\widget for full path)</param>
        /// <returns>Current value of the requested widget as an integer.</returns>
        public int ReadIntWidget(string widgetName)
        {
            string result;
            result = SendWidgetCommand(widgetName, "");
            // A null reply gives 0. Text with a fraction or outside the int range throws.
            return (System.Convert.ToInt32(result));
        }

        /// <summary>
        /// Sends a request for the current value of a widget and returns the result as an boolean.
        /// NOTE: Loss of accuracy may occur since values are converted to string during transmission.
        /// < /summary>
        /// <param name="widgetname">Name of the widget to read (include bank\\widget for full path)</param>
        /// <returns>Current value of the requested widget as a boolean.</returns>
        public bool ReadBoolWidget(string widgetName)
        {
            string result;
            result = SendWidgetCommand(widgetName, "");
            // A null reply gives false. Only "True" or "False" in any case is accepted, and
            // anything else throws FormatException.
            return (System.Convert.ToBoolean(result));
        }

        /// <summary>
        /// Sends a request for the current value of a widget and returns the result as a string.
        /// < /summary>
        /// <param name="widgetname">Name of the widget to read (include bank\\widget for full path)</param>
        /// <returns>Current value of the requested widget as a string.</returns>
        public string ReadStringWidget(string widgetName)
        {
            string result;
            result = SendWidgetCommand(widgetName, "");
            // Null means the command could not be sent or the connection dropped, not an empty
            // value.
            return (result);
        }

        /// <summary>
        /// Sends a request for the current value of a widget and returns the result as a Vector2.
        /// NOTE: Loss of accuracy may occur since values are converted to string during transmission.
        /// < /summary>
        /// <param name="widgetname">Name of the widget to read (include bank\\widget for full path)</param>
        /// <returns>Current value of the requested widget as a Vector2.</returns>
        public Vector2f ReadVector2Widget(string widgetName)
        {
            string result;
            Vector2f vfResult = new Vector2f();
            char[] delimiters = null;
            result = SendWidgetCommand(widgetName, "");

            //Split the returned string on whitespace and convert to Vector2.
            string[] resultArray = result.Split(delimiters, System.StringSplitOptions.RemoveEmptyEntries);
            // A reply with fewer than two numbers throws here. A null reply after a dropped
            // connection throws NullReferenceException one line up.
            vfResult.X = System.Convert.ToSingle(resultArray[0]);
            vfResult.Y = System.Convert.ToSingle(resultArray[1]);

            return (vfResult);
        }

        /// <summary>
        /// Sends a request for the current value of a widget and returns the result as a Vector3.
        /// NOTE: Loss of accuracy may occur since values are converted to string during transmission.
        /// < /summary>
        /// <param name="widgetname">Name of the widget to read (include bank\\widget for full path)</param>
        /// <returns>Current value of the requested widget as a Vector3.</returns>
        public Vector3f ReadVector3Widget(string widgetName)
        {
            string result;
            Vector3f vfResult = new Vector3f();
            char[] delimiters = null;
            result = SendWidgetCommand(widgetName, "");

            //Split the returned string on whitespace and convert to Vector3.
            string[] resultArray = result.Split(delimiters, System.StringSplitOptions.RemoveEmptyEntries);
            vfResult.X = System.Convert.ToSingle(resultArray[0]);
            vfResult.Y = System.Convert.ToSingle(resultArray[1]);
            vfResult.Z = System.Convert.ToSingle(resultArray[2]);

            return (vfResult);
        }
        
        /// <summary>
        /// Sends a request for the current value of a widget and returns the result as a Vector4.
        /// NOTE: Loss of accuracy may occur since values are converted to string during transmission.
        /// < /summary>
        /// <param name="widgetname">Name of the widget to read (include bank\\widget for full path)</param>
        /// <returns>Current value of the requested widget as a Vector4.</returns>
        public Vector4f ReadVector4Widget(string widgetName)
        {
            string result;
            Vector4f vfResult = new Vector4f();
            char[] delimiters = null;
            result = SendWidgetCommand(widgetName, "");

            //Split the returned string on whitespace and convert to Vector4.
            string[] resultArray = result.Split(delimiters, System.StringSplitOptions.RemoveEmptyEntries);
            vfResult.X = System.Convert.ToSingle(resultArray[0]);
            vfResult.Y = System.Convert.ToSingle(resultArray[1]);
            vfResult.Z = System.Convert.ToSingle(resultArray[2]);
            // A reply with only three numbers is read as a point, so W is set to 1. Four or more
            // numbers use the fourth as W.
            if (resultArray.Length == 3)
            {
                vfResult.W = 1.0f;
            }
            else
            {
                vfResult.W = System.Convert.ToSingle(resultArray[3]);
            }

            return (vfResult);
        }

        /// <summary>
        /// Sends a request for the current value of a widget and returns the result as a matrix33.
        /// NOTE: Loss of accuracy may occur since values are converted to string during transmission.
        /// NOTE: This method depends on the matrix being sent by columns
        /// < /summary>
        /// <param name="widgetname">Name of the widget to read (include bank\\widget for full path)</param>
        /// <returns>Current value of the requested widget as a matrix33.</returns>
        public Matrix33f ReadMatrix33Widget(string widgetName)
        {
            string result;
            Matrix33f result3By3 = new Matrix33f();
            char[] delimiters = null;
            result = SendWidgetCommand(widgetName, "");

            //Split the returned string on whitespace and convert to matrix33.
            string[] resultArray = result.Split(delimiters, System.StringSplitOptions.RemoveEmptyEntries);
            result3By3.A.X = System.Convert.ToSingle(resultArray[0]);
            result3By3.A.Y = System.Convert.ToSingle(resultArray[1]);
            result3By3.A.Z = System.Convert.ToSingle(resultArray[2]);
            result3By3.B.X = System.Convert.ToSingle(resultArray[3]);
            result3By3.B.Y = System.Convert.ToSingle(resultArray[4]);
            result3By3.B.Z = System.Convert.ToSingle(resultArray[5]);
            result3By3.C.X = System.Convert.ToSingle(resultArray[6]);
            result3By3.C.Y = System.Convert.ToSingle(resultArray[7]);
            result3By3.C.Z = System.Convert.ToSingle(resultArray[8]);

            return (result3By3);
        }

        /// <summary>
        /// Sends a request for the current value of a widget and returns the result as a 4x3 matrix.
        /// NOTE: Loss of accuracy may occur since values are converted to string during transmission.
        /// NOTE: This method depends on the matrix being sent by columns
        /// < /summary>
        /// <param name="widgetname">Name of the widget to read (include bank\\widget for full path)</param>
        /// <returns>Current value of the requested widget as a 4x3 matrix.</returns>
        public Matrix34f ReadMatrix34Widget(string widgetName)
        {
            string result;
            Matrix34f result4By3 = new Matrix34f();
            char[] delimiters = null;
            result = SendWidgetCommand(widgetName, "");

            //Split the returned string on whitespace and convert to matrix34.
            string[] resultArray = result.Split(delimiters, System.StringSplitOptions.RemoveEmptyEntries);
            result4By3.A.X = System.Convert.ToSingle(resultArray[0]);
            result4By3.A.Y = System.Convert.ToSingle(resultArray[1]);
            result4By3.A.Z = System.Convert.ToSingle(resultArray[2]);
            result4By3.B.X = System.Convert.ToSingle(resultArray[3]);
            result4By3.B.Y = System.Convert.ToSingle(resultArray[4]);
            result4By3.B.Z = System.Convert.ToSingle(resultArray[5]);
            result4By3.C.X = System.Convert.ToSingle(resultArray[6]);
            result4By3.C.Y = System.Convert.ToSingle(resultArray[7]);
            result4By3.C.Z = System.Convert.ToSingle(resultArray[8]);
            result4By3.D.X = System.Convert.ToSingle(resultArray[9]);
            result4By3.D.Y = System.Convert.ToSingle(resultArray[10]);
            result4By3.D.Z = System.Convert.ToSingle(resultArray[11]);

            return (result4By3);
        }

        /// <summary>
        /// Writes a new float value to the specified widget. C# type string format used to write float.
        /// NOTE: The widget must exist in the engine for this method to succeed.  This method will still
        /// succeed even if the console is no longer connected or has problems.
        /// < /summary>
        /// <param name="widgetname">Name of the widget to write to (include bank\\widget for full path)</param>
        /// <param name="newValue">The new float value to which to set the requested widget.</param>
        /// <returns>True indicates the command was sent successfully.</returns>
        public bool WriteFloatWidget(string widgetName, float newValue)
        {
            string result;
            // Numbers are joined into the command with the current culture's formatting. The
            // decimal separator and the digits sent follow that culture. With a comma culture, 1.5
            // is sent as "1,5".
            result = SendCommand("widget \"" + widgetName + "\" " + newValue);
            if (result != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Writes a new int value to the specified widget. C# type string format used to write int.
        /// NOTE: The widget must exist in the engine for this method to succeed.  This method will still
        /// succeed even if the console is no longer connected or has problems.
        /// < /summary>
        /// <param name="widgetname">Name of the widget to write to (include bank\\widget for full path)</param>
        /// <param name="newValue">The new int value to which to set the requested widget.</param>
        /// <returns>True indicates the command was sent successfully.</returns>
        public bool WriteIntWidget(string widgetName, int newValue)
        {
            string result;
            result = SendCommand("widget \"" + widgetName + "\" " + newValue);
            if (result != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Writes a new bool value to the specified widget. C# type bool format used to write bool.
        /// NOTE: The widget must exist in the engine for this method to succeed.  This method will still
        /// succeed even if the console is no longer connected or has problems.
        /// < /summary>
        /// <param name="widgetname">Name of the widget to write to (include bank\\widget for full path)</param>
        /// <param name="newValue">The new bool value to which to set the requested widget.</param>
        /// <returns>True indicates the command was sent successfully.</returns>
        public bool WriteBoolWidget(string widgetName, bool newValue)
        {
            string result;
            // Sent in lower case.
            string boolVal = newValue ? "true" : "false";
            result = SendWidgetCommand(widgetName, boolVal);
            if (result != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Writes a new string value to the specified widget. C# type string format used to write string.
        /// NOTE: The widget must exist in the engine for this method to succeed.  This method will still
        /// succeed even if the console is no longer connected or has problems.
        /// < /summary>
        /// <param name="widgetname">Name of the widget to write to (include bank\\widget for full path)</param>
        /// <param name="newValue">The new string value to which to set the requested widget.</param>
        /// <returns>True indicates the command was sent successfully.</returns>
        public bool WriteStringWidget(string widgetName, string newValue)
        {
            string result;
            // The value is put between double quotes so spaces stay in a single argument. The
            // value itself is sent as given.
            result = SendCommand("widget \"" + widgetName + "\" \"" + newValue + "\"");
            if (result != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Writes a new Vector2 value to the specified widget. C# type string format used to write Vector2.
        /// NOTE: The widget must exist in the engine for this method to succeed.  This method will still
        /// succeed even if the console is no longer connected or has problems.
        /// < /summary>
        /// <param name="widgetname">Name of the widget to write to (include bank\\widget for full path)</param>
        /// <param name="newValue">The new Vector2 value to which to set the requested widget.</param>
        /// <returns>True indicates the command was sent successfully.</returns>
        public bool WriteVector2Widget(string widgetName, Vector2f newValue)
        {
            string result;
            result = SendCommand("widget \"" + widgetName + "\" " + newValue.X + " " + newValue.Y);
            if (result != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Writes a new Vector3 value to the specified widget. C# type string format used to write Vector3.
        /// NOTE: The widget must exist in the engine for this method to succeed.  This method will still
        /// succeed even if the console is no longer connected or has problems.
        /// < /summary>
        /// <param name="widgetname">Name of the widget to write to (include bank\\widget for full path)</param>
        /// <param name="newValue">The new Vector3 value to which to set the requested widget.</param>
        /// <returns>True indicates the command was sent successfully.</returns>
        public bool WriteVector3Widget(string widgetName, Vector3f newValue)
        {
            string result;
            result = SendCommand("widget \"" + widgetName + "\" " + newValue.X + " " + newValue.Y + " " + newValue.Z);
            if (result != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Writes a new Vector4 value to the specified widget. C# type string format used to write Vector4.
        /// NOTE: The widget must exist in the engine for this method to succeed.  This method will still
        /// succeed even if the console is no longer connected or has problems.
        /// < /summary>
        /// <param name="widgetname">Name of the widget to write to (include bank\\widget for full path)</param>
        /// <param name="newValue">The new Vector4 value to which to set the requested widget.</param>
        /// <returns>True indicates the command was sent successfully.</returns>
        public bool WriteVector4Widget(string widgetName, Vector4f newValue)
        {
            string result;
            result = SendCommand("widget \"" + widgetName + "\" " + newValue.X + " " + newValue.Y + " " + newValue.Z + " " + newValue.W);
            if (result != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }     

        /// <summary>
        /// Writes a new Matrix33 value to the specified widget. C# type string format used to write matrix33.
        /// NOTE: The widget must exist in the engine for this method to succeed.  This method will still
        /// succeed even if the console is no longer connected or has problems.
        /// < /summary>
        /// <param name="widgetname">Name of the widget to write to (include bank\\widget for full path)</param>
        /// <param name="newValue">The new Matrix33 value to which to set the requested widget.</param>
        /// <returns>True indicates the command was sent successfully.</returns>
        public bool WriteMatrix33Widget(string widgetName, Matrix33f newValue)
        {
            string result;
            // Values go out A, B, C in the same order the read methods expect, with a trailing
            // space after the last one.
            result = SendWidgetCommand(widgetName, newValue.A.X + " " + newValue.A.Y + " " + newValue.A.Z + " " +
                                        newValue.B.X + " " + newValue.B.Y + " " + newValue.B.Z + " " +
                                        newValue.C.X + " " + newValue.C.Y + " " + newValue.C.Z + " ");
            if (result != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Writes a new Matrix34 value to the specified widget. C# type string format used to write matrix34.
        /// NOTE: The widget must exist in the engine for this method to succeed.  This method will still
        /// succeed even if the console is no longer connected or has problems.
        /// < /summary>
        /// <param name="widgetname">Name of the widget to write to (include bank\\widget for full path)</param>
        /// <param name="newValue">The new Matrix34 value to which to set the requested widget.</param>
        /// <returns>True indicates the command was sent successfully.</returns>
        public bool WriteMatrix34Widget(string widgetName, Matrix34f newValue)
        {
            string result;
            result = SendWidgetCommand(widgetName, newValue.A.X + " " + newValue.A.Y + " " + newValue.A.Z + " " +
                                        newValue.B.X + " " + newValue.B.Y + " " + newValue.B.Z + " " +
                                        newValue.C.X + " " + newValue.C.Y + " " + newValue.C.Z + " " +
                                        newValue.D.X + " " + newValue.D.Y + " " + newValue.D.Z + " ");
            if (result != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Presses the specified widget. Only works for button widgets and is unvalidated.
        /// NOTE: May not work on xbox
        /// NOTE: It is assumed that the widget exists.  If the widget does
        /// not exist, this method may block indefinitely.
        /// < /summary>
        /// <param name="widgetname">Name of the widget to press (include bank\\widget for full path)</param>
        /// <returns>True indicates the command was sent successfully. Does not imply success.</returns>
        public bool PressWidgetButton(string widgetName)
        {
            string command;
            // A widget command with no value after the name is the press. The same form with a
            // read widget returns its value.
            command = "widget \"" + widgetName + "\"";

            if (SendCommand(command) != null)
                return (true);

            return (false);
        }

        /// <summary>
        /// Turns on check pointing for updated widgets in the specified bank.  (getupdates "bank" on)
        /// NOTE: It is assumed that the bank exists.  If the bank does
        /// not exist, this method may block indefinitely.
        /// < /summary>
        /// <param name="bankName">Name of the bank to update list
        /// (include bank\\subbank for full path)</param>
        /// <returns>True indicates the command was sent successfully. Does not imply success.</returns>
        public bool AddUpdates(string bankName)
        {
            // When there is no live client this returns true without sending anything. Only a send
            // that was attempted and failed gives false.
            if ((this.m_Client != null) && (this.m_Client.Connected))
            {
                string command;
                command = "getupdates \"" + bankName + "\" on";
                string result;

                result = SendCommand(command);
                if (result != null)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Turns off check pointing for updated widgets in the specified bank.  (getupdates "bank" off)
        /// NOTE: It is assumed that the bank exists.  If the bank does
        /// not exist, this method may block indefinitely.
        /// < /summary>
        /// <param name="bankName">Name of the bank to update list
        /// (include bank\\subbank for full path)</param>
        /// <returns>True indicates the command was sent successfully. Does not imply success.</returns>
        public bool RemoveUpdates(string bankName)
        {
            // As in AddUpdates, no client counts as success and nothing is sent.
            if ((this.m_Client != null) && (this.m_Client.Connected))
            {
                string command;
                command = "getupdates \"" + bankName + "\" off";
                string result;

                result = SendCommand(command);
                if (result != null)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Indicates if widget exists.
        /// NOTE: Does not modify the engine.
        /// < /summary>
        /// <param name="widgetname">Name of the widget to check.</param>
        /// <returns>True indicates the widget exists.</returns>
        public bool WidgetExists(string widgetName)
        {
            string command;
            command = "widget_exists " + "\"" + widgetName + "\"";

            string result;

            result = SendCommand(command);
           
            // The comparison ignores case. A null reply after a failed send compares as not equal,
            // so it reads as false.
            if (String.Compare(result, "true", true) == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Lists the widgets in a given directory.
        /// </summary>
        /// <param name="parentDir">The parent directory of the widgets.</param>
        /// <returns>Returns a list WidgetEntries.</returns>
        public List<WidgetEntry> ListWidgets(string parentDir)
        {
            // -t asks for each entry's type as well as its name. The reply has one entry per line,
            // with the name and type separated by a tab.
            string result = SendCommand("dir -t \"" + parentDir + "\"");
            List<WidgetEntry> widgets = new List<WidgetEntry>();
            if (result == null)
            {
                return widgets;
            }
            // Empty lines, including a trailing newline, are dropped before parsing.
            string[] lines = result.Split(new char[] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
            foreach (string line in lines)
            {
                string[] valuesTypes = line.Split('\t');
                WidgetEntry entry = new WidgetEntry();
                entry.m_Name = valuesTypes[0];
                // Only the first four characters of the type field are kept, which is the form
                // FindEffectiveType matches on. A type field shorter than four characters, or a
                // line with no tab, throws.
                entry.m_RawType = valuesTypes[1].Substring(0, 4);
                entry.m_EffectiveType = FindEffectiveType(entry.m_RawType);
                widgets.Add(entry);
            }

            return widgets;
        }

        /// <summary>
        /// Maps a raw RAG widget type string onto its effective type.
        /// </summary>
        /// <param name="rawType">The four character raw RAG widget type.</param>
        /// <returns>The effective type of the widget.</returns>
        public static EffectiveType FindEffectiveType(string rawType)
        {
            // Codes are matched exactly and case matters. Any code not listed falls to
            // TYPE_UNKNOWN the same way the listed unknown codes do.
            switch (rawType)
            {
                case "bank":
                case "bmgr":
                case "grup":
                    return EffectiveType.TYPE_GROUP;
                case "butn":
                    return EffectiveType.TYPE_BUTTON;
                case "angl":
                case "slfl":
                    return EffectiveType.TYPE_FLOAT;
                case "slu8":
                case "sls8":
                case "slu1":
                case "sls1":
                case "slu3":
                case "sls3":
                    return EffectiveType.TYPE_INT;
                case "tgbo":
                case "tgs3":
                case "tgu8":
                case "tgu1":
                case "tgu3":
                case "tgbs":
                    return EffectiveType.TYPE_BOOL;
                case "imgv":
                case "text":
                case "cou8":
                case "cos8":
                case "cos1":
                case "cos3":
                    return EffectiveType.TYPE_STRING;
                case "vec2":
                    return EffectiveType.TYPE_VECTOR2;
                case "vec3":
                    return EffectiveType.TYPE_VECTOR3;
                case "vec4":
                case "vclr":
                    return EffectiveType.TYPE_VECTOR4;
                case "mtx9":
                    return EffectiveType.TYPE_MATRIX33;
                case "mtx2":
                    return EffectiveType.TYPE_MATRIX34;
                case "mtx6":
                    return EffectiveType.TYPE_MATRIX44;
                case "inpt":
                case "sepr":
                case "data":
                case "list":
                case "titl":
                case "tlst":
                case "null":
                    return EffectiveType.TYPE_UNKNOWN;
                default:
                    return EffectiveType.TYPE_UNKNOWN;
            }
        }

        /// <summary>
        /// This class is used to store basic information about a widget
        /// that we're querying.
        /// </summary>
        [Obsolete("This needs to be moved to a RAG interface library and documented.")]
        public class WidgetEntry
        {
            /// <summary>
            /// The name of the widget.
            /// </summary>
            public string m_Name;

            /// <summary>
            /// The raw RAG string that defines the widget type.
            /// </summary>
            public string m_RawType;

            /// <summary>
            /// The type of this widget.
            /// </summary>
            public EffectiveType m_EffectiveType;
        }

        /// <summary>
        /// This enum will allow us another level of abstraction our of
        /// our code that dealing with new RAG widget types introduced.
        /// This means we'll need to change just one method to handle
        /// any new types of widgets.
        /// </summary>
        [Obsolete("This needs to be moved to a RAG interface library and documented.")]
        public enum EffectiveType
        {
            /// <summary>
            /// TYPE_UNKNOWN is first, so a default EffectiveType value is unknown.
            /// </summary>
            TYPE_UNKNOWN,
            TYPE_GROUP,
            TYPE_BUTTON,
            TYPE_FLOAT,
            TYPE_INT,
            TYPE_BOOL,
            TYPE_STRING,
            TYPE_VECTOR2,
            TYPE_VECTOR3,
            TYPE_VECTOR4,
            TYPE_MATRIX33,
            TYPE_MATRIX34,
            TYPE_MATRIX44
        };
    } // End of class cRemoteConsole

} // End of namespace LORVIVIO.Base.Network
