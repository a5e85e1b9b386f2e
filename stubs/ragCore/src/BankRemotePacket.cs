// Stand-in for ragCore.BankRemotePacket of the engine's RAG tool library: one message between the game's widget
// banks and the tools, a command for one widget (type GUID and id) followed by its values.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ragCore
{
    /// <summary>
    /// A bank packet. Written with Begin(command, guid, id), the Write_ calls and Send(); read by a
    /// handler with Begin(), the Read_ calls (in the order they were written) and End().
    /// Values are little-endian; a string is a 16-bit length plus one (0 for null) and its UTF-8
    /// bytes.
    /// </summary>
    public class BankRemotePacket
    {
        /// <summary>
        /// The commands a packet carries. What a command beyond CREATE, DESTROY and CHANGED means is
        /// up to each widget type, and widget types name the same command in their own words, so
        /// several names share a value.
        /// </summary>
        public enum EnumPacketType : byte
        {
            CREATE = 0,
            Create = CREATE,
            CREATE_WIDGET = CREATE,

            DESTROY = 1,

            CHANGED = 2,
            UpdateValue = CHANGED,
            SET_DATA = CHANGED,
            WIDGET_DATA_CHANGED = CHANGED,

            USER_0 = 3,
            UPDATE_INFO = USER_0,
            WIDGET_SLIDER_LIMITS_CHANGED = USER_0,
            UpdateAddData = USER_0,
            EVENT = USER_0,

            USER_1 = 4,
            UPDATE_INCREMENT = USER_1,
            WIDGET_SLIDER_STEP_CHANGED = USER_1,
            UpdateWidgetData = USER_1,
            WIDGETGROUPEVENT = USER_1
        }

        private readonly List<Byte> m_Payload = new List<Byte>();
        private Int32 m_ReadPosition;

        public BankRemotePacket(BankPipe pipe)
        {
            BankPipe = pipe;
        }

        public BankPipe BankPipe { get; private set; }
        public EnumPacketType BankCommand { get; private set; }
        public Int32 Guid { get; private set; }
        public UInt32 Id { get; private set; }

        #region Writing
        /// <summary>
        /// Starts a new packet: the command for the widget of type guid with id.
        /// </summary>
        public void Begin(EnumPacketType command, Int32 guid, UInt32 id)
        {
            BankCommand = command;
            Guid = guid;
            Id = id;
            m_Payload.Clear();
            m_ReadPosition = 0;
        }

        public void Write_u8(Byte value) { m_Payload.Add(value); }
        public void Write_s8(SByte value) { m_Payload.Add((Byte)value); }
        public void Write_bool(Boolean value) { m_Payload.Add(value ? (Byte)1 : (Byte)0); }
        public void Write_u16(UInt16 value) { m_Payload.AddRange(BitConverter.GetBytes(value)); }
        public void Write_s16(Int16 value) { m_Payload.AddRange(BitConverter.GetBytes(value)); }
        public void Write_u32(UInt32 value) { m_Payload.AddRange(BitConverter.GetBytes(value)); }
        public void Write_s32(Int32 value) { m_Payload.AddRange(BitConverter.GetBytes(value)); }
        public void Write_float(Single value) { m_Payload.AddRange(BitConverter.GetBytes(value)); }
        public void Write_bkWidget(UInt32 id) { Write_u32(id); }

        public void Write_const_char(String value)
        {
            if (value == null)
            {
                Write_u16(0);
                return;
            }
            Byte[] bytes = Encoding.UTF8.GetBytes(value);
            Write_u16((UInt16)(bytes.Length + 1));
            m_Payload.AddRange(bytes);
        }

        /// <summary>
        /// Sends the packet down its pipe: command, GUID, id, payload length and payload.
        /// </summary>
        public void Send()
        {
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.Write((Byte)BankCommand);
                writer.Write(Guid);
                writer.Write(Id);
                writer.Write((UInt16)m_Payload.Count);
                writer.Write(m_Payload.ToArray());
                writer.Flush();
                BankPipe.Send(stream.ToArray());
            }
        }
        #endregion // Writing

        #region Reading
        /// <summary>
        /// Starts reading the values from the first.
        /// </summary>
        public void Begin()
        {
            m_ReadPosition = 0;
        }

        /// <summary>
        /// Ends reading; values left unread are skipped.
        /// </summary>
        public void End()
        {
            m_ReadPosition = m_Payload.Count;
        }

        public Byte Read_u8() { return (Take(1)[0]); }
        public SByte Read_s8() { return ((SByte)Take(1)[0]); }
        public Boolean Read_bool() { return (Take(1)[0] != 0); }
        public UInt16 Read_u16() { return (BitConverter.ToUInt16(Take(2), 0)); }
        public Int16 Read_s16() { return (BitConverter.ToInt16(Take(2), 0)); }
        public UInt32 Read_u32() { return (BitConverter.ToUInt32(Take(4), 0)); }
        public Int32 Read_s32() { return (BitConverter.ToInt32(Take(4), 0)); }
        public Single Read_float() { return (BitConverter.ToSingle(Take(4), 0)); }
        public UInt32 Read_bkWidget() { return (Read_u32()); }

        public String Read_const_char()
        {
            UInt16 length = Read_u16();
            return (length == 0 ? null : Encoding.UTF8.GetString(Take(length - 1)));
        }

        private Byte[] Take(Int32 count)
        {
            if (m_ReadPosition + count > m_Payload.Count)
            {
                throw new EndOfStreamException(String.Format("Read past the end of a {0} packet for widget {1}.", BankCommand, Id));
            }
            Byte[] bytes = m_Payload.GetRange(m_ReadPosition, count).ToArray();
            m_ReadPosition += count;
            return (bytes);
        }
        #endregion // Reading
    }
}
