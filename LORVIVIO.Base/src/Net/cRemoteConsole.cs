/*
 * Talks to a remote text console over TCP: Connect opens a TcpClient (loopback and port 5105 by
 * default), and SendCommand writes one ASCII command line and reads back a reply ending in a zero
 * byte. Every widget read or write, update subscription, existence check and listing formats a
 * command and goes through SendCommand, the only method that writes to or reads from the stream. A
 * null reply means there is no connection or the command failed; on any exception SendCommand
 * closes the connection and raises Disconnect. Read methods convert the reply text with Convert,
 * and write methods report success as a non-null reply.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;
using System.Text;

using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Math;

namespace LORVIVIO.Base.Net
{
    /// <summary>
    /// Obsolete: new callers are directed to the LORVIVIO.Rag client and contract assemblies.
    /// </summary>
    [Obsolete("Use LORVIVIO.Rag.Clients and LORVIVIO.Rag.Contracts assemblies instead.")]
    public class cRemoteConsole
    {
        // The disconnected event
        public delegate void DisconnectEventHandler(object sender, EventArgs e);
        /// <summary>
        /// Raised only from SendCommand's failure path, after the connection has already been
        /// closed; DisconnectConsole itself does not raise it, so a deliberate disconnect is
        /// silent.
        /// </summary>
        public event DisconnectEventHandler Disconnect;

        /// <summary>
        /// One row of a ListWidgets result: the name from the first tab column, the first four
        /// characters of the second column as m_RawType, and the category FindEffectiveType maps
        /// that code to.
        /// </summary>
        public class WidgetEntry
        {
            public string m_Name;
            public string m_RawType;
            public EffectiveType m_EffectiveType;
        }

        /// <summary>
        /// Category that a raw type code falls into, chosen by FindEffectiveType; TYPE_UNKNOWN is
        /// 0, so a default-initialised value reads as unknown.
        /// </summary>
        public enum EffectiveType
        {
            TYPE_UNKNOWN = 0,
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
        }

        /// <summary>
        /// Used for both directions: characters outside 7-bit ASCII in a command are sent as '?',
        /// and reply bytes are decoded the same way.
        /// </summary>
        protected ASCIIEncoding m_Encoder = new ASCIIEncoding();
        /// <summary>
        /// Set together by Connect and cleared together by DisconnectConsole; a null m_Stream is
        /// what SendCommand checks before sending anything.
        /// </summary>
        protected TcpClient m_Client;
        protected NetworkStream m_Stream;
        protected ILog m_log;


        /// <summary>
        /// Initialises the logging factory on every construction before creating this instance's
        /// log, so the log exists before any Connect call writes to it.
        /// </summary>
        public cRemoteConsole()
        {
            LogFactory.Initialize();
            m_log = LogFactory.CreateUniversalLog("RemoteConsole");
        }

        public bool Connect()
        {
            return Connect(IPAddress.Loopback.ToString(), 5105);
        }

        /// <summary>
        /// Both shorter overloads pass 5105 as the port and return the full overload's result
        /// unchanged.
        /// </summary>
        public bool Connect(String hostname)
        {
            return Connect(hostname, 5105);
        }

        /// <summary>
        /// Forwards to the network stream, so it can only be read or set after a successful
        /// Connect; the value bounds each ReadByte wait in SendCommand, and a timeout there is
        /// handled like any other read failure, with a disconnect and a null reply.
        /// </summary>
        public int ReadTimeout
        {
            get
            {
                return m_Stream.ReadTimeout;
            }
            set
            {
                m_Stream.ReadTimeout = value;
            }
        }

        /// <summary>
        /// The TcpClient constructor resolves the host and connects synchronously; any exception
        /// there or in GetStream is logged and turned into false, so callers only ever see the
        /// bool.
        /// </summary>
        public bool Connect(string hostname, int port)
        {
            m_log.Message("Attempting to connect to {0}:{1}", hostname, port);
            try
            {
                m_Client = new TcpClient(hostname, port);
                m_Stream = m_Client.GetStream();
                m_log.Message("Connection successfully established.");
            }
            catch (Exception ex)
            {
                m_log.ToolException(ex, "Connection failed.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Connected alone reports the state as of the last socket operation, so a zero-timeout
        /// Poll checks first: when the socket is readable, a one-byte Peek returning 0 means the
        /// remote end closed. Peek leaves any real reply data in the buffer for SendCommand to
        /// read. If nothing is readable, the answer falls back to Connected.
        /// </summary>
        public bool IsConnected()
        {
            if (m_Client == null)
                return false;

            if (m_Client.Client.Poll(0, SelectMode.SelectRead))
            {
                byte[] buff = new byte[1];
                try
                {
                    if (m_Client.Client.Receive(buff, SocketFlags.Peek) == 0)
                    {
                        // Client disconnected
                        return false;
                    }
                }
                catch (Exception)
                {
                    return false;
                }
            }

            return m_Client.Connected;
        }


        /// <summary>
        /// Closes the stream, then the client, and logs any close error instead of throwing. It
        /// clears both fields even when closing failed, so later SendCommand calls return null
        /// without touching the socket. With no connection it does nothing.
        /// </summary>
        public void DisconnectConsole()
        {
            if (m_Client != null)
            {
                m_log.Message("Disconnecting console.");
                try
                {
                    m_Stream.Close();
                    m_Client.Close();
                    m_log.Message("Connection successfully closed.");
                }
                catch (Exception ex)
                {
                    m_log.ToolException(ex, "Disconnection failed.");
                }
                m_Client = null;
                m_Stream = null;
            }
        }

        /// <summary>
        /// Sends one command and blocks until the reply terminator arrives. It returns null when
        /// not connected or on any exception; in that case the connection is torn down and
        /// Disconnect is raised, so the Write* methods learn of failure only through that null.
        /// </summary>
        public string SendCommand(string command)
        {
            try
            {
                if (null == m_Stream)
                    return null;

                // Send the command
                byte[] buff = m_Encoder.GetBytes(command);
                m_Stream.Write(buff, 0, buff.Length);
                // Byte 10 is a line feed ending the command; Flush pushes the command and this
                // byte out before the blocking read below.
                m_Stream.WriteByte(10);
                m_Stream.Flush();

                // Get the response, ignore prompt stuff

                string fullResponse = "";

                // Reply bytes are collected in a 256-byte buffer and decoded in chunks. After 255
                // non-zero bytes the chunk is appended and i restarts at 0, so writes never pass
                // index 254. A zero byte ends the reply and is dropped. Example: bytes '1' '.' '5'
                // 0 give i = 4 at the zero and GetString(buff, 0, 3) = "1.5"; a 300-byte reply is
                // appended as 255 bytes, then 45.
                buff = new byte[256];
                int i = 0;
                bool readComplete = false;
                while (!readComplete)
                {
                    int nChar = m_Stream.ReadByte();
                    // -1 means the stream has ended; the loop stops and whatever is already in
                    // fullResponse is returned.
                    if (nChar < 0)
                    {
                        readComplete = true;
                    }
                    else
                    {
                        buff[i] = (byte)nChar;
                        i++;

                        if (255 == i && 0 != nChar)
                        {
                            fullResponse += m_Encoder.GetString(buff, 0, i);
                            i = 0;
                        }
                        else if (0 == nChar)
                        {
                            // i - 1 leaves out the zero terminator that was just stored.
                            fullResponse += m_Encoder.GetString(buff, 0, i - 1);
                            readComplete = true;
                        }

                    }
                }

                return fullResponse;
            }
            catch (Exception ex)
            {
                // The connection is logged, closed and cleared before Disconnect is raised, so
                // handlers already see IsConnected false.
                m_log.ToolException(ex, "Failed to execute command.");
                DisconnectConsole();
                if (null != Disconnect)
                {
                    Disconnect(this, EventArgs.Empty);
                }
                return null;
            }
        }

        public string SendSyncCommand()
        {
            return SendCommand("sync");
        }

        /// <summary>
        /// Puts the name in double quotes; an empty args still leaves a trailing space after the
        /// name, and that is the form every Read* method sends to ask for a value.
        /// </summary>
        protected string SendWidgetCommand(string widgetname, string args)
        {
            string command = string.Format("widget \"{0}\" {1}", widgetname, args);
            return SendCommand(command);
        }

        /// <summary>
        /// Parses the reply with Convert.ToSingle under the current culture. A null reply converts
        /// to 0, and text that is not a number throws FormatException to the caller, because only
        /// SendCommand catches exceptions.
        /// </summary>
        public float ReadFloatWidget(string widgetName)
        {
            string reply = SendWidgetCommand(widgetName, "");
            return Convert.ToSingle(reply);
        }

        /// <summary>
        /// Same as ReadFloatWidget but with a -min argument; ReadFloatWidgetMaximum sends -max.
        /// </summary>
        public float ReadFloatWidgetMinimum(string widgetName)
        {
            string reply = SendWidgetCommand(widgetName, "-min");
            return Convert.ToSingle(reply);
        }

        public float ReadFloatWidgetMaximum(string widgetName)
        {
            string reply = SendWidgetCommand(widgetName, "-max");
            return Convert.ToSingle(reply);
        }

        /// <summary>
        /// A null reply gives 0 here and false in ReadBoolWidget; Convert.ToBoolean accepts only
        /// true or false text in any letter case, so other text throws.
        /// </summary>
        public int ReadIntWidget(string widgetName)
        {
            string reply = SendWidgetCommand(widgetName, "");
            return Convert.ToInt32(reply);
        }

        public bool ReadBoolWidget(string widgetName)
        {
            string reply = SendWidgetCommand(widgetName, "");
            return Convert.ToBoolean(reply);
        }

        /// <summary>
        /// Returns the raw reply text, or null when the command failed.
        /// </summary>
        public string ReadStringWidget(string widgetName)
        {
            return SendWidgetCommand(widgetName, "");
        }

        /// <summary>
        /// Splitting with a null separator array breaks on any whitespace, and RemoveEmptyEntries
        /// drops runs of spaces, so "1.5  2" gives two tokens. Debug.Assert checks the count only
        /// in debug builds. Every vector and matrix reader below uses the same split-and-convert
        /// pattern.
        /// </summary>
        public Vector2f ReadVector2Widget(string widgetName)
        {
            string reply = SendWidgetCommand(widgetName, "");
            Vector2f vecResult = new Vector2f();
            string[] args = reply.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            Debug.Assert(2 == args.Length);
            vecResult.X = Convert.ToSingle(args[0]);
            vecResult.Y = Convert.ToSingle(args[1]);
            return vecResult;
        }

        public Vector3f ReadVector3Widget(string widgetName)
        {
            string reply = SendWidgetCommand(widgetName, "");
            Vector3f vecResult = new Vector3f();
            string[] args = reply.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            Debug.Assert(3 == args.Length);
            vecResult.X = Convert.ToSingle(args[0]);
            vecResult.Y = Convert.ToSingle(args[1]);
            vecResult.Z = Convert.ToSingle(args[2]);
            return vecResult;
        }

        /// <summary>
        /// Accepts three or four values; with three, W is set to 1.0, so the reply "0 1 2" reads as
        /// (0, 1, 2, 1).
        /// </summary>
        public Vector4f ReadVector4Widget(string widgetName)
        {
            string reply = SendWidgetCommand(widgetName, "");
            Vector4f vecResult = new Vector4f();
            string[] args = reply.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            Debug.Assert((4 == args.Length) || (3 == args.Length));
            vecResult.X = Convert.ToSingle(args[0]);
            vecResult.Y = Convert.ToSingle(args[1]);
            vecResult.Z = Convert.ToSingle(args[2]);
            if (3 == args.Length)
            {
                vecResult.W = 1.0f;
            }
            else
            {
                vecResult.W = Convert.ToSingle(args[3]);
            }
            return vecResult;
        }

        /// <summary>
        /// Reads nine values row by row: tokens 0-2 fill A, 3-5 fill B and 6-8 fill C, each as X,
        /// Y, Z.
        /// </summary>
        public Matrix33f ReadMatrix33Widget(string widgetName)
        {
            string reply = SendWidgetCommand(widgetName, "");
            Matrix33f mtxResult = new Matrix33f();
            string[] args = reply.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            Debug.Assert(9 == args.Length);
            mtxResult.A.X = Convert.ToSingle(args[0]);
            mtxResult.A.Y = Convert.ToSingle(args[1]);
            mtxResult.A.Z = Convert.ToSingle(args[2]);
            mtxResult.B.X = Convert.ToSingle(args[3]);
            mtxResult.B.Y = Convert.ToSingle(args[4]);
            mtxResult.B.Z = Convert.ToSingle(args[5]);
            mtxResult.C.X = Convert.ToSingle(args[6]);
            mtxResult.C.Y = Convert.ToSingle(args[7]);
            mtxResult.C.Z = Convert.ToSingle(args[8]);
            return mtxResult;
        }

        /// <summary>
        /// Twelve values in the same row order as ReadMatrix33Widget, with tokens 9-11 filling row
        /// D.
        /// </summary>
        public Matrix34f ReadMatrix34Widget(string widgetName)
        {
            string reply = SendWidgetCommand(widgetName, "");
            Matrix34f mtxResult = new Matrix34f();
            string[] args = reply.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            Debug.Assert(12 == args.Length);
            mtxResult.A.X = Convert.ToSingle(args[0]);
            mtxResult.A.Y = Convert.ToSingle(args[1]);
            mtxResult.A.Z = Convert.ToSingle(args[2]);
            mtxResult.B.X = Convert.ToSingle(args[3]);
            mtxResult.B.Y = Convert.ToSingle(args[4]);
            mtxResult.B.Z = Convert.ToSingle(args[5]);
            mtxResult.C.X = Convert.ToSingle(args[6]);
            mtxResult.C.Y = Convert.ToSingle(args[7]);
            mtxResult.C.Z = Convert.ToSingle(args[8]);
            mtxResult.D.X = Convert.ToSingle(args[9]);
            mtxResult.D.Y = Convert.ToSingle(args[10]);
            mtxResult.D.Z = Convert.ToSingle(args[11]);
            return mtxResult;
        }

        /// <summary>
        /// Builds the same widget "&lt;name&gt;" &lt;value&gt; form as SendWidgetCommand,
        /// formatting the float with the current culture; success means only that a reply arrived,
        /// not what it said.
        /// </summary>
        public bool WriteFloatWidget(string widgetName, float newValue)
        {
            string result = SendCommand(string.Format("widget \"{0}\" {1}", widgetName, newValue));
            return (null != result);
        }

        public bool WriteIntWidget(string widgetName, int newValue)
        {
            string result = SendCommand(string.Format("widget \"{0}\" {1}", widgetName, newValue));
            return(null != result);
        }

        /// <summary>
        /// Sends lowercase true or false rather than bool.ToString's capitalised form.
        /// </summary>
        public bool WriteBoolWidget(string widgetName, bool newValue)
        {
            string result = SendWidgetCommand(widgetName, newValue == true ? "true" : "false");
            return (null != result);
        }

        /// <summary>
        /// The value goes inside double quotes, unlike the numeric writers.
        /// </summary>
        public bool WriteStringWidget(string widgetName, string newValue)
        {
            string result = SendCommand(string.Format("widget \"{0}\" \"{1}\"", widgetName, newValue));
            return (null != result);
        }

        /// <summary>
        /// Components are separated by spaces in X, Y order, matching the token order the readers
        /// expect.
        /// </summary>
        public bool WriteVector2Widget(string widgetName, Vector2f newValue)
        {
            string result = SendCommand(string.Format("widget \"{0}\" {1} {2}", widgetName, newValue.X, newValue.Y));
            return (null != result);
        }

        public bool WriteVector3Widget(string widgetName, Vector3f newValue)
        {
            string result = SendCommand(string.Format("widget \"{0}\" {1} {2} {3}", widgetName, newValue.X, newValue.Y, newValue.Z));
            return (null != result);
        }

        /// <summary>
        /// Sends all four components, W included, even though ReadVector4Widget also accepts three.
        /// </summary>
        public bool WriteVector4Widget(string widgetName, Vector4f newValue)
        {
            string result = SendCommand(string.Format("widget \"{0}\" {1} {2} {3} {4}", widgetName, newValue.X, newValue.Y, newValue.Z, newValue.W));
            return (null != result);
        }

        /// <summary>
        /// Writes nine values row by row (A, B, C, each X Y Z), the order ReadMatrix33Widget reads
        /// back; the string ends in a trailing space.
        /// </summary>
        public bool WriteMatrix33Widget(string widgetName, Matrix33f newValue)
        {
            string matrixValue = string.Format("{0} {1} {2} ", newValue.A.X, newValue.A.Y, newValue.A.Z) +
                                 string.Format("{0} {1} {2} ", newValue.B.X, newValue.B.Y, newValue.B.Z) +
                                 string.Format("{0} {1} {2} ", newValue.C.X, newValue.C.Y, newValue.C.Z);
                
            string result = SendWidgetCommand(widgetName, matrixValue);
            return (null != result);
        }

        public bool WriteMatrix34Widget(string widgetName, Matrix34f newValue)
        {
            string matrixValue = string.Format("{0} {1} {2} ", newValue.A.X, newValue.A.Y, newValue.A.Z) +
                                 string.Format("{0} {1} {2} ", newValue.B.X, newValue.B.Y, newValue.B.Z) +
                                 string.Format("{0} {1} {2} ", newValue.C.X, newValue.C.Y, newValue.C.Z) +
                                 string.Format("{0} {1} {2} ", newValue.D.X, newValue.D.Y, newValue.D.Z);

            string result = SendWidgetCommand(widgetName, matrixValue);
            return (null != result);
        }

        /// <summary>
        /// Sends the quoted name with no argument and no trailing space, unlike the Read* form, and
        /// returns true whenever a reply arrived.
        /// </summary>
        public bool PressWidgetButton(string widgetName)
        {
            string command = string.Format("widget \"{0}\"", widgetName);
            string result = SendCommand(command);
            if (null != result)
                return true;
            return false;
        }

        /// <summary>
        /// Sends only when a client exists and its last-known Connected state is true. Otherwise it
        /// returns true without sending, so a missing connection is not reported as failure.
        /// RemoveUpdates follows the same rule with off.
        /// </summary>
        public bool AddUpdates(string bankName)
        {
            if ((m_Client != null) && (m_Client.Connected))
            {
                string command = string.Format("getupdates \"{0}\" on", bankName);
                string result = SendCommand(command);
                return (null != result);
            }
            else
            {
                return true;
            }
        }

        public bool RemoveUpdates(string bankName)
        {
            if ((m_Client != null) && (m_Client.Connected))
            {
                string command = string.Format("getupdates \"{0}\" off", bankName);
                string result = SendCommand(command);
                return (null != result);
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Compares the reply with "true", ignoring case; a null reply compares as different, so a
        /// failed command reads as the widget not existing.
        /// </summary>
        public bool WidgetExists(string widgetName)
        {
            string command = string.Format("widget_exists \"{0}\"", widgetName);
            string result = SendCommand(command);
            if (0 == String.Compare(result, "true", true))
                return true;
            return false;
        }

        /// <summary>
        /// Requests a listing of parentDir and parses one widget per newline-separated line. A null
        /// reply yields an empty list, so an empty result can mean either no widgets or no
        /// connection.
        /// </summary>
        public System.Collections.Generic.List<WidgetEntry> ListWidgets(string parentDir)
        {
            string result = SendCommand(string.Format("dir -t \"{0}\"", parentDir));

            System.Collections.Generic.List<WidgetEntry> widgetsList = new System.Collections.Generic.List<WidgetEntry>();
            // SendCommand returns null when not connected or when the connection drops.
            if (null == result)
                return widgetsList;

            string[] separator = new string[1];
            separator[0] = "\n";
            string[] lineEntries = result.Split(separator, StringSplitOptions.RemoveEmptyEntries);
            foreach (string widgetLine in lineEntries)
            {
                // Parse this line of the api response
                string[] tabseparator = new string[1];
                tabseparator[0] = "\t";
                string[] widgetCols = widgetLine.Split(tabseparator, StringSplitOptions.None);

                WidgetEntry newEntry = new WidgetEntry();
                newEntry.m_Name = widgetCols[0];
                // Substring(0, 4) requires the second tab column to hold at least four characters.
                newEntry.m_RawType = widgetCols[1].Substring(0, 4);
                newEntry.m_EffectiveType = FindEffectiveType(newEntry.m_RawType);

                widgetsList.Add(newEntry);
            }

            return widgetsList;
        }

        /// <summary>
        /// Maps a four-character type code to its EffectiveType by exact, case-sensitive match.
        /// Codes listed as unknown and codes not listed both give TYPE_UNKNOWN.
        /// </summary>
        static public EffectiveType FindEffectiveType(string rawType)
        {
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
    }
}
