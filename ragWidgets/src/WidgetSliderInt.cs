/*
 * Holds an integer slider value of one of six widths (U8 to S32) in 64-bit fields and keeps it in
 * step with a remote side over a bank pipe. Remote packets create the widget and then push new
 * values, limits or step sizes through the static handlers, which write the fields directly. Local
 * changes from commands, received bytes, JSON or reset go through the Value setter, which sends a
 * packet narrowed to the widget's type and then raises the change event. The type chosen at
 * creation fixes both the GUID and the byte width of every value read or written.
 */
namespace ragWidgets
{
    using System;
    using System.Linq;
    using System.Text;
    using System.IO;
    using System.Drawing;
    using ragCore;
    using System.Xml;
    using System.Diagnostics;
    using LitJson;

    /// Slider widget
    public class WidgetSliderInt : WidgetSlider
    {
        #region Member Variables

        /// <summary>
        /// Int64 is wide enough to hold every U32 and S32 value, so one set of fields serves all
        /// six widths.
        /// </summary>
        private Int64 m_Value;				// The current value for the data of the slider
        private Int64 m_PrevValue;			// The previous value for the data of the slider
        /// <summary>
        /// Fixed at construction, so IsModified and ResetToDefault compare against the creation
        /// value and not against later remote updates.
        /// </summary>
        private Int64 m_DefaultValue;		// The default value of the data of the slider
        private Int64 m_Mini;				// The minimum value for the slider
        private Int64 m_Maxi;				// The maximum value for the slider
        /// <summary>
        /// A step of zero makes ProcessCommand and ReceiveData refuse to set the value.
        /// </summary>
        private Int64 m_Step;				// The step used for stepping the slider increment/decrement buttons
        /// <summary>
        /// Only stored and exposed through Exponential in this class.
        /// </summary>
        private bool m_exponential;			// If true then this slider displays its values using an exponential scale

        #endregion

        #region Initialization

        /// <summary>
        /// Initializes a new instance of the WidgetSliderInt class.
        /// </summary>
        private WidgetSliderInt(BankPipe pipe, uint id, EnumType type, string title, string memo,
                                Int64 value, Int64 mini, Int64 maxi, Int64 step, Color fillColor, bool readOnly, bool exponential)
            : base(pipe, id, title, memo, fillColor, readOnly)
        {
            // All three start equal, so a new widget reports IsModified as false until the value
            // moves.
            m_Value = m_PrevValue = m_DefaultValue = value;
            m_Mini = mini;
            m_Maxi = maxi;
            m_Step = step;
            // m_Type selects the GUID and the width used for every packet read and write.
            m_Type = type;
            m_exponential = exponential;
        }

        #endregion

        #region Virtual overrides

        /// <summary>
        /// The GUID depends on the instance's width, so one class answers to six widget type codes.
        /// </summary>
        public override int GetWidgetTypeGUID()
        {
            return GetStaticGUID(m_Type);
        }

        /// <summary>
        /// Maps each width to the same four-character code that AddHandlers registers; 16-bit types
        /// use '1' and 32-bit types use '3'. Any other type yields 0.
        /// </summary>
        private static int GetStaticGUID(EnumType type)
        {
            if (type == EnumType.U8)
                return Widget.ComputeGUID('s', 'l', 'u', '8');
            if (type == EnumType.S8)
                return Widget.ComputeGUID('s', 'l', 's', '8');
            if (type == EnumType.U16)
                return Widget.ComputeGUID('s', 'l', 'u', '1');
            if (type == EnumType.S16)
                return Widget.ComputeGUID('s', 'l', 's', '1');
            if (type == EnumType.U32)
                return Widget.ComputeGUID('s', 'l', 'u', '3');
            if (type == EnumType.S32)
                return Widget.ComputeGUID('s', 'l', 's', '3');
            return 0;
        }

        public override void Serialize(XmlTextWriter writer, string path)
        {
            // The attribute is written and the element closed only when SerializeStart returns
            // true.
            if (base.SerializeStart(writer, ref path))
            {
                writer.WriteAttributeString("Value", this.m_Value.ToString());
                writer.WriteEndElement();
            }
        }

        public override void DeSerialize(XmlTextReader reader)
        {
            // Assigns the field directly, bypassing the Value setter, so loading XML sends no
            // packet and raises no change event. A missing attribute gives a null string, which
            // Convert.ToInt64 turns into 0.
            m_Value = Convert.ToInt64(reader["Value"]);
            base.DeSerializeShared();
        }

        public override bool AllowPersist
        {
            get
            {
                // Always persistable, regardless of type or value.
                return true;
            }
        }

        public override bool SerializeToJSON(JsonData data)
        {
            data["value"] = this.Value;
            // The default is written only when it differs from the current value.
            if (IsModified())
            {
                data["default"] = m_DefaultValue;
            }
            return true;
        }

        public override void DeSerializeFromJSON(JsonData data)
        {
            // Goes through the Value setter, so a different value is sent to the remote side and
            // the change event fires.
            Value = (int)data["value"];
        }

        //
        // Command:  	set
        // Argument:	-help			Prints out the following information
        //				<value>			value to set the slider to
        //				-min			value is empty this gets the minimum bound
        //				-max			value is empty this gets the maximum bound
        //
        public override string ProcessCommand(string[] args)
        {
            //
            // Prints out the following information for the help command:
            //
            //TYPE: WidgetSliderInt						// Specific widget type
            //ARGUMENTS: [integer value]			    // arguments for this command
            //											    // each argument will have a brief description
            if (args.Length > 0 && args[0] == "-help")
            {
                // "-help" is checked before the argument count and matched case-sensitively,
                // unlike "-min" and "-max" below.
                return "TYPE: " + this.GetType().ToString() +
                       "\nARGUMENTS: [integer value]\n\n\t[integer value]     the slider value to set" +
                                                        "\n\t[-min]              gets the minimum value that can be set" +
                                                        "\n\t[-max]              gets the maximum value that can be set";
            }
            else if (args.Length == 0)
            {
                return this.Value.ToString();
            }
            else if (args.Length == 1)
            {
                // Lower-casing lets "-MIN" and "-Max" match. Any other text falls through and is
                // parsed as a number.
                switch (args[0].ToLower())
                {
                    case "-min":
                        return this.Minimum.ToString();

                    case "-max":
                        return this.Maximum.ToString();

                    default: break;
                }


                // read the slider argument value
                Int64 value;
                try
                {
                    // Non-numeric or out-of-Int64 text throws, and the exception's message is
                    // returned as the command result instead of an error code.
                    value = Convert.ToInt64(args[0]);
                }
                catch (Exception ex)
                {
                    return ex.Message;
                }
                // check that it is within the range
                if (value < this.Minimum || value > this.Maximum)
                {
                    // The bounds are inclusive. For example, with limits 0 to 10, "10" is accepted
                    // and "11" returns this message.
                    return "value '" + value + "' is not with the limits (" + this.Minimum + " - " + this.Maximum + ")";
                }

                // The range check runs first, so an out-of-range value reports the limits even on
                // a zero-step slider.
                if (Step == 0)
                {
                    return "widget is read only";
                }

                // set the value
                Value = (value);

                // no error
                return "";
            }
            // error
            return "Incorrect # of arguments: only one argument required for int slider";
        }

        //
        // Data comes into the GUI side as an array of bytes.  We need to interpret that
        // to the right values
        //
        public override void ReceiveData(byte[] bytes)
        {
            // An empty payload is ignored without touching the value.
            if (bytes.Length == 0)
            {
                return;
            }

            Int64 value;

            // ToInt32 reads only the first four bytes. A payload shorter than four bytes throws,
            // and the catch below ignores it silently.
            try
            {
                // get the widget argument value.
                value = BitConverter.ToInt32(bytes, 0);

                // make sure it is within the range
                if (value < this.Minimum || value > this.Maximum)
                {
                    // Out-of-range values are dropped without any report, unlike the command path.
                    return;
                }
            }
            catch (Exception)
            {
                return;
            }

            // Zero step blocks updates here as it does in ProcessCommand.
            if (Step == 0)
            {
                return;
            }

            // set the value
            Value = value;
        }

        public override void SendData(Stream stream)
        {
            // Value is Int64, so this is always eight bytes in the machine's byte order.
            byte[] bits = BitConverter.GetBytes(this.Value);

            // write the number of bytes
            stream.Write(BitConverter.GetBytes(bits.Length), 0, sizeof(int));

            // write the data
            stream.Write(bits, 0, bits.Length);
        }

        // PURPOSE: To update the GUI with new changes from the local side
        public override void UpdateEdit()
        {
            // Only records the current value as the previous one; nothing else is updated here.
            if (m_Value != m_PrevValue)
            {
                m_PrevValue = m_Value;
            }
        }

        // PURPOSE: To update the remote side with new changes from the GUI
        public override void UpdateRemote()
        {
            // send the update packet
            BankRemotePacket packet = new BankRemotePacket(this.Pipe);
            // The header carries this widget's width-specific GUID and Id so the remote side can
            // route the packet.
            packet.Begin(BankRemotePacket.EnumPacketType.WIDGET_DATA_CHANGED, GetWidgetTypeGUID(), this.Id);
            // The cast narrows to the declared width, unchecked by default in C#. For example, a
            // U8 slider holding 300 would write 44, since 300 mod 256 = 44.
            switch (m_Type)
            {
                case EnumType.U8: packet.Write_u8((byte)m_Value); break;
                case EnumType.S8: packet.Write_s8((sbyte)m_Value); break;
                case EnumType.U16: packet.Write_u16((ushort)m_Value); break;
                case EnumType.S16: packet.Write_s16((short)m_Value); break;
                case EnumType.U32: packet.Write_u32((uint)m_Value); break;
                case EnumType.S32: packet.Write_s32((int)m_Value); break;
                default: Debug.Assert(false); break;
            }
            packet.Send();
        }

        /// <summary>
        /// Each entry point binds one width and forwards to the shared handler. AddHandlers
        /// registers them against the matching GUIDs.
        /// </summary>
        public static bool RemoteHandler_U8(BankRemotePacket packet, out String errorMessage) { return RemoteHandler(packet, out errorMessage, EnumType.U8); }
        public static bool RemoteHandler_S8(BankRemotePacket packet, out String errorMessage) { return RemoteHandler(packet, out errorMessage, EnumType.S8); }
        public static bool RemoteHandler_U16(BankRemotePacket packet, out String errorMessage) { return RemoteHandler(packet, out errorMessage, EnumType.U16); }
        public static bool RemoteHandler_S16(BankRemotePacket packet, out String errorMessage) { return RemoteHandler(packet, out errorMessage, EnumType.S16); }
        public static bool RemoteHandler_U32(BankRemotePacket packet, out String errorMessage) { return RemoteHandler(packet, out errorMessage, EnumType.U32); }
        public static bool RemoteHandler_S32(BankRemotePacket packet, out String errorMessage) { return RemoteHandler(packet, out errorMessage, EnumType.S32); }
        /// <summary>
        /// Dispatches on the packet command. Unrecognised commands go to the base widget handler
        /// under this width's GUID. The result is true only when the target widget or parent
        /// resolved and the packet was applied.
        /// </summary>
        private static bool RemoteHandler(BankRemotePacket packet, out String errorMessage, EnumType type)
        {
            bool ok = false;
            if (packet.BankCommand == BankRemotePacket.EnumPacketType.CREATE_WIDGET)
            {
                // Fields must be read in exactly the sender's order: parent, title, memo, colour,
                // read-only flag, the four numbers, then the exponential flag.
                packet.Begin();
                uint parentId = packet.Read_bkWidget();
                string title = packet.Read_const_char();
                string memo = packet.Read_const_char();
                Color fillColor = Widget.DeserializeColor(packet.Read_const_char());
                bool readOnly = packet.Read_bool();
                Int64 value = 0, mini = 0, maxi = 0, step = 0;
                // The width decides how many bytes each of value, min, max and step takes. Signed
                // reads widen with sign into the Int64 fields.
                switch (type)
                {
                    case EnumType.U8: value = packet.Read_u8(); mini = packet.Read_u8(); maxi = packet.Read_u8(); step = packet.Read_u8(); break;
                    case EnumType.S8: value = packet.Read_s8(); mini = packet.Read_s8(); maxi = packet.Read_s8(); step = packet.Read_s8(); break;
                    case EnumType.U16: value = packet.Read_u16(); mini = packet.Read_u16(); maxi = packet.Read_u16(); step = packet.Read_u16(); break;
                    case EnumType.S16: value = packet.Read_s16(); mini = packet.Read_s16(); maxi = packet.Read_s16(); step = packet.Read_s16(); break;
                    case EnumType.U32: value = packet.Read_u32(); mini = packet.Read_u32(); maxi = packet.Read_u32(); step = packet.Read_u32(); break;
                    case EnumType.S32: value = packet.Read_s32(); mini = packet.Read_s32(); maxi = packet.Read_s32(); step = packet.Read_s32(); break;
                    default: Debug.Assert(false); break;
                }
                bool exponential = packet.Read_bool();
                packet.End();
                Widget parent;
                // The widget is built only if the parent Id resolves. Otherwise ok stays false and
                // errorMessage comes from the lookup.
                if (packet.BankPipe.RemoteToLocal(parentId, out parent, out errorMessage))
                {
                    WidgetSliderInt newWidget = new WidgetSliderInt(packet.BankPipe, packet.Id, type, title, memo, value, mini, maxi, step, fillColor, readOnly, exponential);
                    // Associating the packet Id lets later packets for this Id find the new widget
                    // through RemoteToLocal.
                    packet.BankPipe.Associate(packet.Id, newWidget);
                    parent.AddChild(newWidget);
                    ok = true;
                }
            }
            else if (packet.BankCommand == BankRemotePacket.EnumPacketType.WIDGET_DATA_CHANGED)
            {
                packet.Begin();
                WidgetSliderInt widget;
                // Updates apply only to an existing widget of this class under the packet's Id.
                if (packet.BankPipe.RemoteToLocal(packet.Id, out widget, out errorMessage))
                {

                    // A handler registered for one width must not decode a widget created with
                    // another, since the byte counts would differ.
                    if (widget.m_Type != type)
                    {
                        errorMessage = string.Format("Type mismatch.  Expected {0} but received {1}.", widget.m_Type, type);
                    }
                    else
                    {
                        switch (widget.m_Type)
                        {
                            // Setting both fields directly skips the Value setter, so the incoming
                            // value is not echoed back to the remote side. Only the change event
                            // fires.
                            case EnumType.U8: widget.m_Value = widget.m_PrevValue = packet.Read_u8(); break;
                            case EnumType.S8: widget.m_Value = widget.m_PrevValue = packet.Read_s8(); break;
                            case EnumType.U16: widget.m_Value = widget.m_PrevValue = packet.Read_u16(); break;
                            case EnumType.S16: widget.m_Value = widget.m_PrevValue = packet.Read_s16(); break;
                            case EnumType.U32: widget.m_Value = widget.m_PrevValue = packet.Read_u32(); break;
                            case EnumType.S32: widget.m_Value = widget.m_PrevValue = packet.Read_s32(); break;
                            default: Debug.Assert(false); break;
                        }
                        packet.End();
                        widget.OnValueChanged();
                        ok = true;
                    }
                }
            }

            else if (packet.BankCommand == BankRemotePacket.EnumPacketType.WIDGET_SLIDER_LIMITS_CHANGED)
            {
                // Minimum is read before maximum. The current value is not clamped to the new
                // limits.
                packet.Begin();
                WidgetSliderInt widget;
                if (packet.BankPipe.RemoteToLocal(packet.Id, out widget, out errorMessage))
                {
                    switch (widget.m_Type)
                    {
                        case EnumType.U8: widget.m_Mini = packet.Read_u8(); widget.m_Maxi = packet.Read_u8(); break;
                        case EnumType.S8: widget.m_Mini = packet.Read_s8(); widget.m_Maxi = packet.Read_s8(); break;
                        case EnumType.U16: widget.m_Mini = packet.Read_u16(); widget.m_Maxi = packet.Read_u16(); break;
                        case EnumType.S16: widget.m_Mini = packet.Read_s16(); widget.m_Maxi = packet.Read_s16(); break;
                        case EnumType.U32: widget.m_Mini = packet.Read_u32(); widget.m_Maxi = packet.Read_u32(); break;
                        case EnumType.S32: widget.m_Mini = packet.Read_s32(); widget.m_Maxi = packet.Read_s32(); break;
                        default: Debug.Assert(false); break;
                    }
                    // Notifies listeners that limits changed rather than the value.
                    widget.OnSliderInfoChanged();
                    ok = true;
                }
            }

            else if (packet.BankCommand == BankRemotePacket.EnumPacketType.WIDGET_SLIDER_STEP_CHANGED)
            {
                packet.Begin();
                WidgetSliderInt widget;
                if (packet.BankPipe.RemoteToLocal(packet.Id, out widget, out errorMessage))
                {
                    switch (widget.m_Type)
                    {
                        // A new step of zero makes the slider refuse command and byte-stream
                        // updates from then on.
                        case EnumType.U8: widget.m_Step = packet.Read_u8(); break;
                        case EnumType.S8: widget.m_Step = packet.Read_s8(); break;
                        case EnumType.U16: widget.m_Step = packet.Read_u16(); break;
                        case EnumType.S16: widget.m_Step = packet.Read_s16(); break;
                        case EnumType.U32: widget.m_Step = packet.Read_u32(); break;
                        case EnumType.S32: widget.m_Step = packet.Read_s32(); break;
                        default: Debug.Assert(false); break;
                    }
                    widget.OnSliderInfoChanged();
                    ok = true;
                }
            }
            else
            {
                ok = Widget.RemoteHandlerBase(packet, GetStaticGUID(type), out errorMessage);
            }
            return ok;
        }

        /// <summary>
        /// PURPOSE - To see if the values has changed and needs saving.
        /// </summary>
        /// <returns>
        /// TRUE - if the value has changed.
        /// FALSE - if the value has not changed.
        /// </returns>
        public override bool IsModified()
        {
            // Compares against the creation-time default, not m_PrevValue.
            return (m_DefaultValue != m_Value);
        }

        // PURPOSE: To reset the state back to its default condition
        public override void ResetToDefault()
        {
            // Routed through the setter, so a reset sends a packet and raises the event only if
            // the value actually changes.
            Value = m_DefaultValue;
        }

        // PURPOSE: To get the help information for this widget
        public override string HelpTitle
        {
            get
            {
                // For example, a slider titled "Speed" with limits 0 and 10 shows "Speed (Min=0,
                // Max=10)".
                return Title + " (Min=" + Minimum + ", Max=" + Maximum + ")";
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the Value.
        /// </summary>
        /// <value>The Value.</value>
        public Int64 Value
        {
            get
            {
                return m_Value;
            }
            // No range or step check here. ProcessCommand and ReceiveData validate before calling.
            set
            {
                // Setting the same value does nothing, which avoids redundant packets and events.
                if (this.m_Value != value)
                {
                    m_Value = value;
                    // The remote side is updated before local listeners are notified.
                    UpdateRemote();
                    this.OnValueChanged();
                }
            }
        }

        /// <summary>
        /// Gets the Minimum.
        /// </summary>
        /// <value>The Minimum.</value>
        public Int64 Minimum
        {
            get
            {
                // Changed only by the limits packet handler; there is no setter.
                return m_Mini;
            }
        }

        /// <summary>
        /// Gets the Maximum.
        /// </summary>
        /// <value>The Maximum.</value>
        public Int64 Maximum
        {
            get
            {
                return m_Maxi;
            }
        }

        /// <summary>
        /// Gets the step value.
        /// </summary>
        /// <value>The step value</value>
        public Int64 Step
        {
            get
            {
                // Changed only by the step packet handler. Zero here means the slider is treated
                // as read-only.
                return m_Step;
            }
        }

        public bool Exponential
        {
            get
            {
                return m_exponential;
            }
        }

        #endregion

        #region Static members

        //
        // Name:		AddHandlers
        // Description:	Add remote handling map event handlers for this widget type
        // Arguments:	packetProcessor - remote packet processor
        //
        public static void AddHandlers(BankRemotePacketProcessor packetProcessor)
        {
            // These codes must match GetStaticGUID so that packets sent by UpdateRemote reach the
            // handler for the same width.
            packetProcessor.AddType(Widget.ComputeGUID('s', 'l', 'u', '8'), RemoteHandler_U8);
            packetProcessor.AddType(Widget.ComputeGUID('s', 'l', 's', '8'), RemoteHandler_S8);
            packetProcessor.AddType(Widget.ComputeGUID('s', 'l', 'u', '1'), RemoteHandler_U16);
            packetProcessor.AddType(Widget.ComputeGUID('s', 'l', 's', '1'), RemoteHandler_S16);
            packetProcessor.AddType(Widget.ComputeGUID('s', 'l', 'u', '3'), RemoteHandler_U32);
            packetProcessor.AddType(Widget.ComputeGUID('s', 'l', 's', '3'), RemoteHandler_S32);
        }

        #endregion
    }
}
