/*
 * Holds widget types that the game creates through bank packets: a four-by-four matrix, an
 * abstract base for numeric sliders, a read-only title line, a placeholder for widgets that were
 * not found, and a float slider. Each concrete type registers its static RemoteHandler under its
 * four-character GUID in AddHandlers. The handler builds the widget on CREATE, binds its id with
 * Associate and adds it to its parent, and passes packets it does not handle to the base handler.
 * The float slider keeps its value in step with the game both ways, and reads and writes it as
 * XML, JSON, console commands and raw bytes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;


using System.IO;
using System.Xml;
using System.Runtime.Serialization.Formatters.Binary;

using System.Drawing;
using System.Text;

using LitJson;


namespace ragWidgets
{
    /// <summary>
    /// Fixes the matrix kind to Matrix44 and gives it its own GUID; construction and packet parsing
    /// belong to WidgetMatrix.
    /// </summary>
    public class WidgetMatrix44 : WidgetMatrix
    {
        public WidgetMatrix44(ragCore.BankPipe pipe, uint id, string title, string memo, float[][] matrix, float min, float max, float step, Color fillColor, bool readOnly)
            : base(pipe, id, title, memo, matrix, EnumType.Matrix44, min, max, step, fillColor, readOnly)
        {

        }

        public override int GetWidgetTypeGUID() { return GetStaticGUID(); }

        public static int GetStaticGUID()
        {
            return ComputeGUID('m', 't', 'x', '6');
        }

        private static bool RemoteHandler(ragCore.BankRemotePacket packet, out string errorMessage)
        {
            // Passes the matrix kind and this type's GUID to the shared WidgetMatrix handler.
            return WidgetMatrix.RemoteHandler(packet, out errorMessage, EnumType.Matrix44, GetStaticGUID());
        }

        public static new void AddHandlers(ragCore.BankRemotePacketProcessor packetProcessor)
        {
            packetProcessor.AddType(GetStaticGUID(), RemoteHandler);
        }
    }

    /// <summary>
    /// Base for numeric sliders: each subclass sets m_Type to its number type and implements
    /// UpdateEdit.
    /// </summary>
    public abstract class WidgetSlider : ragCore.Widget
    {
        public WidgetSlider(ragCore.BankPipe pipe, uint id, string title, string memo, Color fillColor, bool readOnly)
            : base(pipe, id, title, memo, fillColor, readOnly)
        {

        }
        protected enum EnumType
        {
            FLOAT, U8, S8, U16, S16, U32, S32
        };


        /// <summary>
        /// Raised when the game changes a slider's limits or step, apart from ValueChanged, which
        /// only value changes raise.
        /// </summary>
        public event System.EventHandler SliderInfoChanged;
        protected void OnSliderInfoChanged()
        {
            if (SliderInfoChanged != null)
            {
                SliderInfoChanged(this, EventArgs.Empty);
            }
        }

        protected EnumType m_Type;

        public abstract void UpdateEdit();
    }

    /// <summary>
    /// A read-only line of text in a bank, where the title also serves as the shown string.
    /// </summary>
    public class WidgetTitle : ragCore.Widget
    {
        /// <summary>
        /// The base always gets a null memo, whatever the packet carried, so a search with
        /// checkHelpDesc never matches on a title's memo.
        /// </summary>
        protected WidgetTitle(ragCore.BankPipe pipe, uint id, string title, string memo, Color fillColor, bool readOnly)
            : base(pipe, id, title, null, fillColor, readOnly)
        {
            m_String = title;
        }

        public override int GetWidgetTypeGUID() { return GetStaticGUID(); }

        public static int GetStaticGUID()
        {
            return ComputeGUID('t', 'i', 't', 'l');
        }

        /// <summary>
        /// These empty overrides and AllowPersist false keep titles out of saved XML.
        /// </summary>
        public override void Serialize(XmlTextWriter writer, string path)
        {
        }
        public override void DeSerialize(XmlTextReader reader)
        {
        }
        public override bool AllowPersist { get { return false; } }

        public string String
        {
            get
            {
                return m_String;
            }
        }

        public override void UpdateRemote()
        {
        }
        protected string m_String;

        public static bool RemoteHandler(ragCore.BankRemotePacket packet, out string errorMessage)
        {
            bool success = false;
            if (packet.BankCommand == ragCore.BankRemotePacket.EnumPacketType.CREATE)
            {
                packet.Begin();

                uint parent = packet.Read_bkWidget();
                string title = packet.Read_const_char();
                // The memo is still read so that the fill colour and read-only flag after it come
                // from the right position.
                string memo = packet.Read_const_char();
                Color fillColor = ragCore.Widget.DeserializeColor(packet.Read_const_char());
                bool readOnly = packet.Read_bool();
                packet.End();

                ragCore.Widget anyParent;
                if (packet.BankPipe.RemoteToLocal<ragCore.Widget>(parent, out anyParent, out errorMessage))
                {
                    WidgetTitle widget = new WidgetTitle(packet.BankPipe, packet.Id, title, memo, fillColor, readOnly);
                    packet.BankPipe.Associate(packet.Id, widget);
                    anyParent.AddChild(widget);
                    success = true;
                }
            }
            else
            {
                success = ragCore.Widget.RemoteHandlerBase(packet, GetStaticGUID(), out errorMessage);
            }
            return success;
        }

        // PURPOSE: Set up remote packet handlers for this type
        // PARAMS:
        //	packetProcessor - the packet processor to attach handlers to
        public static new void AddHandlers(ragCore.BankRemotePacketProcessor packetProcessor)
        {
            packetProcessor.AddType(GetStaticGUID(), RemoteHandler);
        }
    }

    /// <summary>
    /// A widget to hold place in the tree when a widget has been removed.
    /// </summary>
    public class WidgetPlaceholder : WidgetTitle
    {
        /// <summary>
        /// Path segments from the bank down to the missing widget, without backslashes.
        /// </summary>
        List<string> m_fullPath = new List<string> { };

        /// <summary>
        /// Gets a new pipe of its own and id 0, and is read-only. Splitting keeps empty segments:
        /// "\Bank\Speed" gives "", "Bank" and "Speed", which BuildFullPath joins back into the same
        /// text.
        /// </summary>
        public WidgetPlaceholder(string actualPath, Color fillColor)
            : base(new ragCore.BankPipe(), 0, actualPath + " (not found)", null, fillColor, true)
        {
            m_fullPath.AddRange(actualPath.Split('\\'));
        }
        /// <summary>
        /// The base receives an empty title because ActualPath needs m_fullPath, which is only set
        /// in the body; the title and string are filled in after that.
        /// </summary>
        public WidgetPlaceholder(List<string> fullPath, Color fillColor)
            : base(new ragCore.BankPipe(), 0, String.Empty, null, fillColor, true)
        {
            // The caller's list is kept by reference, so later changes to it show in ActualPath
            // and ActualFullPath.
            m_fullPath = fullPath;
            m_Title = ActualPath + " (not found)";
            m_String = m_Title;
        }

        public string ActualPath
        {
            get
            {
                return BuildFullPath(m_fullPath);
            }
        }

        public List<string> ActualFullPath
        {
            get
            {
                return m_fullPath;
            }
        }

        /// <summary>
        /// Joins the segments with backslashes and adds none at either end, so "Bank", "Group",
        /// "Speed" gives "Bank\Group\Speed"; a null or empty list gives an empty string.
        /// </summary>
        public static string BuildFullPath(List<string> path)
        {
            StringBuilder sb = new StringBuilder();
            if (path != null && path.Count > 0)
            {
                sb.Append(path[0]);
                for (int i = 1; i < path.Count; i++)
                {
                    sb.Append("\\");
                    sb.Append(path[i]);
                }
            }
            return sb.ToString();
        }
    }



    /// <summary>
    /// A float slider whose value the game sets through packets, and whose value here is set
    /// through Value, console commands, XML or JSON.
    /// </summary>
    public class WidgetSliderFloat : WidgetSlider
    {
        protected WidgetSliderFloat(ragCore.BankPipe pipe, uint id, string title, string memo, float value, float mini, float maxi, float step, Color fillColor, bool readOnly, bool exponential)
            : base(pipe, id, title, memo, fillColor, readOnly)
        {
            // Value, previous value and default start out equal, so IsModified stays false until
            // the value moves.
            m_Value = m_PrevValue = m_DefaultValue = value;
            m_Mini = mini;
            m_Maxi = maxi;
            m_Step = step;
            m_Type = EnumType.FLOAT;
            m_exponential = exponential;
        }

        public override int GetWidgetTypeGUID() { return GetStaticGUID(); }

        public static int GetStaticGUID()
        {
            return ComputeGUID('s', 'l', 'f', 'l');
        }

        public override void Serialize(XmlTextWriter writer, string path)
        {
            // Writes nothing unless the widget persists; here AllowPersist is true, so the element
            // gets Path and Value.
            if (SerializeStart(writer, ref path))
            {
                writer.WriteAttributeString("Value", m_Value.ToString());
                writer.WriteEndElement();
            }
        }
        public override void DeSerialize(XmlTextReader reader)
        {
            // Assigned to the field and not to Value, so DeSerializeShared sends it and raises
            // ValueChanged even when it equals the old value.
            m_Value = Convert.ToSingle(reader["Value"]);
            DeSerializeShared();
        }
        public override bool AllowPersist { get { return true; } }

        public override bool SerializeToJSON(JsonData data)
        {
            // Stored as double; "default" is written only when IsModified, so a slider left
            // untouched records just its value.
            data["value"] = (double)this.Value;
            if (IsModified())
            {
                data["default"] = (double)m_DefaultValue;
            }
            return true;
        }

        public override void DeSerializeFromJSON(JsonData data)
        {
            // Only "value" is read back; going through Value sends it and raises ValueChanged only
            // when it differs.
            this.Value = (float)(double)data["value"];
        }

        public override string ProcessCommand(string[] args)
        {
            // -help as the first argument wins even when more arguments follow.
            if ((args.Length > 0) && (args[0] == "-help"))
            {
                return ("TYPE: " + this.GetType().ToString() + "\nARGUMENTS: [float value] [-min] [-max]\n\n\t[float value]     the slider value to set\n\t[-min]            gets the minimum value that can be set\n\t[-max]            gets the maximum value that can be set");
            }

            if (args.Length == 0)
            {
                // With no arguments the command is a query; the "r" format gives text that parses
                // back to the same float.
                return this.Value.ToString("r");
            }

            if (args.Length != 1)
            {
                return "Incorrect # of arguments: only one argument required for float slider";
            }

            float userValue;

            // -min and -max match in any letter case and report the limits without setting
            // anything.
            switch (args[0].ToLower())
            {
                case "-min":
                    return Minimum.ToString("r");
                case "-max":
                    return Maximum.ToString("r");
            }

            try
            {
                // When parsing fails, the exception message becomes the reply.
                userValue = (float)Convert.ToSingle(args[0]);
            }
            catch (Exception e)
            {
                return e.Message;
            }

            // The limits are inclusive: with Min 0 and Max 10, "10" passes while "10.5" gets the
            // limits message.
            if ((userValue < this.Minimum) || (userValue > this.Maximum))
            {
                return "value '" + userValue + "' is not with the limits (" + this.Minimum + " - " + this.Maximum + ")";
            }

            // A step of 0 marks the slider read-only; this is checked after the limits, so an
            // out-of-range value still reports them.
            if (this.Step == 0.0f)
            {
                return ("widget is read only");
            }

            // An empty reply means the value was set; the setter sends it to the game only if it
            // changed.
            this.Value = userValue;
            return "";
        }

        public override void ReceiveData(byte[] bytes)
        {
            // Integer division lets 4 to 7 bytes through: with 6 bytes count is 1 and only the
            // first four are read.
            int count = bytes.Length / 4;
            if (count != 1)
            {
                return;
            }
            float val;
            try
            {
                // Reads in the machine's byte order, the same order SendData writes in.
                val = BitConverter.ToSingle(bytes, 0);
            }
            catch (Exception)
            {
                return;
            }
            // Uses the same rules as ProcessCommand, but a failure is dropped without a reply.
            if ((val < this.Minimum) || (val > this.Maximum))
            {
                return;
            }
            if (this.Step == 0.0f)
            {
                return;
            }
            this.Value = val;
        }

        public override void SendData(Stream stream)
        {
            // Writes 8 bytes: the length 4 as an int, then the float. A buffer that still has the
            // prefix is 8 bytes long, gives count 2 and is ignored by ReceiveData.
            byte[] array = BitConverter.GetBytes(this.Value);
            stream.Write(BitConverter.GetBytes(array.Length), 0, 4);
            stream.Write(array, 0, array.Length);
        }

        public override void UpdateEdit()
        {
            // Only brings the previous value up to date with the current one.
            if (m_Value != m_PrevValue)
            {
                m_PrevValue = m_Value;
            }
        }
        public override void UpdateRemote()
        {
            // This flag is static and so shared by all float sliders: while it is set, no change
            // made here goes back to the game.
            if (sm_UpdatingFromRemote)
            {
                return;
            }

            ragCore.BankRemotePacket packet = new ragCore.BankRemotePacket(Pipe);
            // Sends SET_DATA with this type's GUID and the widget id, followed by the value as a
            // float.
            packet.Begin(ragCore.BankRemotePacket.EnumPacketType.SET_DATA, GetStaticGUID(), Id);
            packet.Write_float(m_Value);
            packet.Send();
        }
        public static bool RemoteHandler(ragCore.BankRemotePacket packet, out string errorMessage)
        {
            bool success = false;
            if (packet.BankCommand == ragCore.BankRemotePacket.EnumPacketType.CREATE)
            {
                packet.Begin();

                uint parent = packet.Read_bkWidget();
                string title = packet.Read_const_char();
                string memo = packet.Read_const_char();
                Color fillColor = ragCore.Widget.DeserializeColor(packet.Read_const_char());
                bool readOnly = packet.Read_bool();
                // The value, limits, step and exponential flag follow the common fields in this
                // order.
                float val = packet.Read_float();
                float mini = packet.Read_float();
                float maxi = packet.Read_float();
                float step = packet.Read_float();
                bool exponential = packet.Read_bool();
                packet.End();

                ragCore.Widget anyParent;
                if (packet.BankPipe.RemoteToLocal<ragCore.Widget>(parent, out anyParent, out errorMessage))
                {
                    WidgetSliderFloat widget = new WidgetSliderFloat(packet.BankPipe, packet.Id, title, memo, val, mini, maxi, step, fillColor, readOnly, exponential);
                    packet.BankPipe.Associate(packet.Id, widget);
                    anyParent.AddChild(widget);
                    success = true;
                }
            }
            else if (packet.BankCommand == ragCore.BankRemotePacket.EnumPacketType.SET_DATA)
            {
                packet.Begin();
                WidgetSliderFloat widget;
                // Fails when the id belongs to no float slider, and the error comes from the
                // lookup.
                if (packet.BankPipe.RemoteToLocal<WidgetSliderFloat>(packet.Id, out widget, out errorMessage))
                {
                    float val = packet.Read_float();
                    // A NaN is ignored, yet the packet still counts as handled.
                    if (!float.IsNaN(val))
                    {
                        // The fields are set directly and not through Value, so UpdateRemote is
                        // not called and the value is not sent back to the game; the previous
                        // value matches as well.
                        widget.m_Value = widget.m_PrevValue = val;
                        packet.End();
                        widget.OnValueChanged();
                    }
                    success = true;
                }
            }
            else if (packet.BankCommand == ragCore.BankRemotePacket.EnumPacketType.UPDATE_INFO)
            {
                packet.Begin();
                WidgetSliderFloat widget;
                if (packet.BankPipe.RemoteToLocal<WidgetSliderFloat>(packet.Id, out widget, out errorMessage))
                {
                    // Minimum is read first, then maximum; the current value is left alone even if
                    // it now lies outside them.
                    widget.m_Mini = packet.Read_float();
                    widget.m_Maxi = packet.Read_float();
                    widget.OnSliderInfoChanged();
                    success = true;
                }
            }
            else if (packet.BankCommand == ragCore.BankRemotePacket.EnumPacketType.UPDATE_INCREMENT)
            {
                packet.Begin();
                WidgetSliderFloat widget;
                if (packet.BankPipe.RemoteToLocal<WidgetSliderFloat>(packet.Id, out widget, out errorMessage))
                {
                    // A step of 0 received here makes the slider read-only for ProcessCommand and
                    // ReceiveData.
                    widget.m_Step = packet.Read_float();
                    widget.OnSliderInfoChanged();
                    success = true;
                }
            }
            else
            {
                // DESTROY removes the widget; any other packet type fails with an error naming
                // this GUID.
                success = ragCore.Widget.RemoteHandlerBase(packet, GetStaticGUID(), out errorMessage);
            }
            return success;
        }
        /// <summary>
        /// Compares the value exactly against the one given at creation.
        /// </summary>
        public override bool IsModified() { return m_DefaultValue != m_Value; }
        /// <summary>
        /// Goes through Value, so the game is told only when the value actually changes.
        /// </summary>
        public override void ResetToDefault() { Value = m_DefaultValue; }

        /// <summary>
        /// A title of "Speed" with limits 0 and 10 gives "Speed (Min=0, Max=10)".
        /// </summary>
        public override string HelpTitle { get { return Title + " (Min=" + Minimum + ", Max=" + Maximum + ")"; } }

        /// <summary>
        /// Only a real change sends SET_DATA, unless UpdatingFromRemote is set, and then raises
        /// ValueChanged.
        /// </summary>
        public float Value { get { return m_Value; } set { if (m_Value != value) { m_Value = value; UpdateRemote(); OnValueChanged(); } } }
        static bool sm_UpdatingFromRemote;
        private float m_Value, m_PrevValue, m_DefaultValue;
        /// <summary>
        /// A write-only switch for the flag that UpdateRemote checks.
        /// </summary>
        public static bool UpdatingFromRemote { set { sm_UpdatingFromRemote = value; } }

        public float Minimum { get { return m_Mini; } }
        public float Maximum { get { return m_Maxi; } }
        public float Step { get { return m_Step; } }
        /// <summary>
        /// Taken from the CREATE packet and only exposed here.
        /// </summary>
        public bool Exponential { get { return m_exponential; } }
        private float m_Mini, m_Maxi, m_Step;
        private bool m_exponential;

        // PURPOSE: Set up remote packet handlers for this type
        // PARAMS:
        //	packetProcessor - the packet processor to attach handlers to
        public static new void AddHandlers(ragCore.BankRemotePacketProcessor packetProcessor)
        {
            packetProcessor.AddType(GetStaticGUID(), RemoteHandler);
        }
    }
} // namespace ragWidgets
