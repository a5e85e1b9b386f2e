/*
 * Implements a combo-box widget that holds one integer selection from a list of item strings and
 * keeps it in step with the remote side of a BankPipe. AddHandlers registers one static handler
 * per integer width and sign. A Create packet builds the widget. UpdateAddData packets fill in the
 * item strings one index at a time, and UpdateValue and UpdateWidgetData packets overwrite the
 * selection. Local changes from code, text commands, JSON or raw bytes all go through the Value
 * setter, which stores the raw value and sends it back with UpdateRemote. The stored value is raw,
 * and Value subtracts m_Offset from it so that it can index m_Items.
 */
using System;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Drawing;

using ragCore;
using LitJson;

namespace ragWidgets
{
	public class WidgetCombo : Widget
	{
		/// <summary>
		/// Carries the widget, the item index and the item string that SetItem passes to
		/// WidgetItemSet.
		/// </summary>
		public class WidgetComboItemEventArgs : EventArgs
		{
			public Widget Widget;
			public Int32 Item;
			public String Data;
			public WidgetComboItemEventArgs ( Widget widget, Int32 item, String data )
			{
				this.Widget = widget;
				this.Item = item;
				this.Data = data;
			}
		}

		public delegate void WidgetItemEventHandler ( Object sender, WidgetComboItemEventArgs e );

		/// <summary>
		/// Sets the width and signedness of the remote integer, which picks both the type GUID and
		/// the packet read and write calls used for the value.
		/// </summary>
		protected enum EnumType
		{
			U8,
			S8,
			U16,
			S16,
			U32,
			S32
		}
		private EnumType m_Type;
		/// <summary>
		/// Raw value as the remote side sees it, offset included. Value returns m_Value - m_Offset,
		/// so with offset 2 a raw value of 5 selects item 3.
		/// </summary>
		private Int64 m_Value;
		/// <summary>
		/// Raw value at creation. It is assigned only in the constructor, so IsModified and
		/// ResetToDefault always compare against the value from the Create packet.
		/// </summary>
		private Int64 m_DefaultValue;
		/// <summary>
		/// Set together with m_Value whenever an UpdateValue packet arrives.
		/// </summary>
		private Int64 m_PrevValue;
		/// <summary>
		/// Item count announced by the remote side. It bounds the indices that UpdateAddData
		/// accepts, and m_Items can be shorter than this until every item has arrived.
		/// </summary>
		private Int64 m_Count;
		private Int64 m_Offset;
		private List<String> m_Items = new List<String>();

		/// <summary>
		/// Shared ASCII encoder used by ReceiveData and SendData, so any character outside ASCII
		/// does not survive the round trip.
		/// </summary>
		static private ASCIIEncoding Encoder = new ASCIIEncoding ();

		/// <summary>
		/// Private, so instances come only from RemoteHandler when a Create packet arrives. The
		/// default starts equal to the initial value.
		/// </summary>
		private WidgetCombo ( BankPipe pipe, UInt32 id, EnumType type, String title, String memo,
			Int64 value, Int64 count, Int64 offset, Color fillColor, Boolean readOnly )
			: base ( pipe, id, title, memo, fillColor, readOnly )
		{
			this.m_Type = type;
			this.m_Value = value;
			this.m_DefaultValue = value;
			this.m_Count = count;
			this.m_Offset = offset;
		}

		public override int GetWidgetTypeGUID ()
		{
			return WidgetCombo.GetStaticGUID ( m_Type );
		}

		/// <summary>
		/// Builds the GUID from four characters. The codes match the ones AddHandlers registers, so
		/// outgoing packets are routed back to the handler for the same type. An unknown type gives
		/// 0.
		/// </summary>
		protected static int GetStaticGUID ( EnumType type )
		{
			switch ( type )
			{
				case EnumType.U8:
					return ragCore.Widget.ComputeGUID ( 'c', 'o', 'u', '8' );
				case EnumType.S8:
					return ragCore.Widget.ComputeGUID ( 'c', 'o', 's', '8' );
				case EnumType.U16:
					return ragCore.Widget.ComputeGUID ( 'c', 'o', 'u', '1' );
				case EnumType.S16:
					return ragCore.Widget.ComputeGUID ( 'c', 'o', 's', '1' );
				case EnumType.U32:
					return ragCore.Widget.ComputeGUID ( 'c', 'o', 'u', '3' );
				case EnumType.S32:
					return ragCore.Widget.ComputeGUID ( 'c', 'o', 's', '3' );
				default:
					return 0;
			}
		}

		/// <summary>
		/// Writes nothing when SerializeStart returns false. Otherwise it stores the raw m_Value,
		/// offset included, and closes the element that SerializeStart opened.
		/// </summary>
		public override void Serialize ( XmlTextWriter writer, String path )
		{
			if ( !SerializeStart ( writer, ref path ) )
			{
				return;
			}

			writer.WriteAttributeString ( "Value", m_Value.ToString () );
			writer.WriteEndElement ();
		}

		/// <summary>
		/// Assigns the raw field directly and skips the Value setter, so loading neither sends an
		/// update nor raises OnValueChanged. A missing attribute gives null, which Convert.ToInt64
		/// turns into 0.
		/// </summary>
		public override void DeSerialize ( XmlTextReader reader )
		{
			this.m_Value = Convert.ToInt64 ( reader["Value"] );
			base.DeSerializeShared ();
		}



		public override Boolean AllowPersist
		{
			get
			{
				return true;
			}
		}


		/// <summary>
		/// Stores the item string rather than the number, so the saved data still matches if the
		/// numbering shifts. The default is added only when it differs. The current index must fall
		/// inside m_Items, otherwise the list indexer throws.
		/// </summary>
		public override bool SerializeToJSON ( JsonData data )
		{
			data["value"] = m_Items[(int)Value];

			if ( IsModified () )
			{
				data["default"] = m_Items[(int)( m_DefaultValue - m_Offset )];
			}

			return true;
		}

		/// <summary>
		/// Uses an exact, case-sensitive match through IndexOf. A name that is not in the list
		/// leaves the selection unchanged, and a match goes through the setter, which sends the new
		/// value to the remote side.
		/// </summary>
		public override void DeSerializeFromJSON ( JsonData data )
		{
			int found = m_Items.IndexOf ( (string)data["value"] );
			if ( found >= 0 )
			{
				Value = found;
			}
		}


		/// <summary>
		/// With no arguments it returns the current item name. With one argument it selects that
		/// item and returns an empty string on success or an error text on failure.
		/// </summary>
		public override String ProcessCommand ( String[] args )
		{
			if ( args.Length > 0 && args[0] == "-help" )
			{
				return ( "TYPE: " + this.GetType ().ToString () + "\nARGUMENTS: [combo selection]\n\n\t[combo selection]     the string to select" );
			}
			if ( args.Length == 0 )
			{
				return ( m_Items[(int)Value] );
			}
			if ( args.Length != 1 )
			{
				return ( "Incorrect # of arguments: pass in one string for the combo item that you wish to select" );
			}

			// Linear, case-insensitive search. If two items have the same name, the first one
			// wins.
			for ( int i = 0; i < m_Items.Count; ++i )
			{
				string str = m_Items[i];
				if ( str.ToLower () == args[0].ToLower () )
				{
					Value = i;
					return "";
				}
			}

			return ( "couldn't find item '" + args[0] + "'" );
		}

		/// <summary>
		/// Treats the bytes as an ASCII item name and selects the first item that matches it
		/// case-insensitively. A name that matches nothing is ignored without any error.
		/// </summary>
		public override void ReceiveData ( Byte[] bytes )
		{
			if ( bytes.Length == 0 )
				return;

			String finder = Encoder.GetString ( bytes, 0, bytes.Length );

			for ( int i = 0; i < m_Items.Count; ++i )
			{
				string str = m_Items[i];
				if ( str.ToLower () == finder.ToLower () )
				{
					Value = i;
					return;
				}
			}
		}

		/// <summary>
		/// Writes a 4-byte Int32 length prefix from BitConverter, in machine byte order, followed
		/// by the ASCII bytes. Because ASCII uses one byte per character, the character count
		/// equals the byte count.
		/// </summary>
		public override void SendData ( Stream stream )
		{
			String str = m_Items[(int)Value];

			Byte[] len = BitConverter.GetBytes ( str.Length );
			stream.Write ( BitConverter.GetBytes ( str.Length ), 0, len.Length );

			Byte[] buff = Encoder.GetBytes ( str );
			stream.Write ( buff, 0, buff.Length );
		}


		/// <summary>
		/// Compares raw values, so the offset cancels out.
		/// </summary>
		public override Boolean IsModified ()
		{
			return ( m_DefaultValue != m_Value );
		}

		/// <summary>
		/// Converts the raw default back into an index because the setter adds the offset again.
		/// With default 7 and offset 2, Value becomes 5 and m_Value ends up at 7.
		/// </summary>
		public override void ResetToDefault ()
		{
			Value = m_DefaultValue - m_Offset;
		}

		/// <summary>
		/// Sends the raw m_Value cast to the width of m_Type, so the packet layout matches what
		/// RemoteHandler reads for the same type.
		/// </summary>
		public override void UpdateRemote ()
		{
			BankRemotePacket packet = new BankRemotePacket ( this.Pipe );

			packet.Begin ( BankRemotePacket.EnumPacketType.UpdateValue, GetWidgetTypeGUID (), this.Id );
			switch ( m_Type )
			{
				case EnumType.U8:
					packet.Write_u8 ( (Byte)m_Value );
					break;
				case EnumType.S8:
					packet.Write_s8 ( (SByte)m_Value );
					break;
				case EnumType.U16:
					packet.Write_u16 ( (UInt16)m_Value );
					break;
				case EnumType.S16:
					packet.Write_s16 ( (Int16)m_Value );
					break;
				case EnumType.U32:
					packet.Write_u32 ( (UInt32)m_Value );
					break;
				case EnumType.S32:
					packet.Write_s32 ( (Int32)m_Value );
					break;
			}
			packet.Send ();
		}

		/// <summary>
		/// Each of these wrappers binds one EnumType, so the shared RemoteHandler knows the width
		/// without a field in the packet.
		/// </summary>
		static public Boolean RemoteHandler_U8 ( BankRemotePacket packet, out String errorMessage )
		{
			return RemoteHandler ( packet, out errorMessage, EnumType.U8 );
		}
		static public Boolean RemoteHandler_S8 ( BankRemotePacket packet, out String errorMessage )
		{
			return RemoteHandler ( packet, out errorMessage, EnumType.S8 );
		}
		static public Boolean RemoteHandler_U16 ( BankRemotePacket packet, out String errorMessage )
		{
			return RemoteHandler ( packet, out errorMessage, EnumType.U16 );
		}
		static public Boolean RemoteHandler_S16 ( BankRemotePacket packet, out String errorMessage )
		{
			return RemoteHandler ( packet, out errorMessage, EnumType.S16 );
		}
		static public Boolean RemoteHandler_U32 ( BankRemotePacket packet, out String errorMessage )
		{
			return RemoteHandler ( packet, out errorMessage, EnumType.U32 );
		}
		static public Boolean RemoteHandler_S32 ( BankRemotePacket packet, out String errorMessage )
		{
			return RemoteHandler ( packet, out errorMessage, EnumType.S32 );
		}

		/// <summary>
		/// Dispatches on the packet command. It returns true only when the packet was applied, and
		/// errorMessage comes from RemoteToLocal, from a range or type check, or from
		/// RemoteHandlerBase.
		/// </summary>
		static private Boolean RemoteHandler ( BankRemotePacket packet, out String errorMessage, EnumType type )
		{
			Boolean ret = false;
			if ( packet.BankCommand == BankRemotePacket.EnumPacketType.Create )
			{
				// The fields must be read in exactly the order the sender wrote them: parent,
				// title, memo, colour, read-only flag, value, count, offset.
				packet.Begin ();

				UInt32 parentId = packet.Read_bkWidget ();
				String title = packet.Read_const_char ();
				String memo = packet.Read_const_char ();
				Color fillColor = DeserializeColor ( packet.Read_const_char () );
				Boolean readOnly = packet.Read_bool ();
				Int64 value = 0L;
				switch ( type )
				{
					case EnumType.U8:
						value = packet.Read_u8 ();
						break;
					case EnumType.S8:
						value = packet.Read_s8 ();
						break;
					case EnumType.U16:
						value = packet.Read_u16 ();
						break;
					case EnumType.S16:
						value = packet.Read_s16 ();
						break;
					case EnumType.U32:
						value = packet.Read_u32 ();
						break;
					case EnumType.S32:
						value = packet.Read_s32 ();
						break;
				}
				// Count and offset are always 32-bit signed, whatever the width of the value.
				Int64 count = packet.Read_s32 ();
				Int64 offset = packet.Read_s32 ();

				packet.End ();

				Widget parent;
				// If the parent id cannot be resolved, the packet has already been read in full
				// but no widget is created, and false is returned.
				if ( packet.BankPipe.RemoteToLocal<Widget> ( parentId, out parent, out errorMessage ) )
				{
					WidgetCombo widget = new WidgetCombo ( packet.BankPipe, packet.Id, type, title, memo, value, count, offset, fillColor, readOnly );

					packet.BankPipe.Associate ( packet.Id, widget );
					parent.AddChild ( widget );

					ret = true;
				}
			}
			else if ( packet.BankCommand == BankRemotePacket.EnumPacketType.UpdateValue )
			{
				// Writes the fields directly instead of using the Value setter, so a value
				// arriving from the remote side is not echoed back through UpdateRemote.
				packet.Begin ();

				WidgetCombo widget;
				if ( packet.BankPipe.RemoteToLocal<WidgetCombo> ( packet.Id, out widget, out errorMessage ) )
				{
					// A widget created under another type GUID is rejected with false and keeps
					// its value.
					if ( widget.m_Type != type )
					{
						errorMessage = String.Format ( "Type mismatch.  Expected {0} but received {1}.", widget.m_Type, type );
					}
					else
					{
						switch ( widget.m_Type )
						{
							case EnumType.U8:
								widget.m_Value = widget.m_PrevValue = packet.Read_u8 ();
								break;
							case EnumType.S8:
								widget.m_Value = widget.m_PrevValue = packet.Read_s8 ();
								break;
							case EnumType.U16:
								widget.m_Value = widget.m_PrevValue = packet.Read_u16 ();
								break;
							case EnumType.S16:
								widget.m_Value = widget.m_PrevValue = packet.Read_s16 ();
								break;
							case EnumType.U32:
								widget.m_Value = widget.m_PrevValue = packet.Read_u32 ();
								break;
							case EnumType.S32:
								widget.m_Value = widget.m_PrevValue = packet.Read_s32 ();
								break;
							default:
								throw new ArgumentException ( "Unknown combo widget type." );
						}
						packet.End ();
						widget.OnValueChanged ();

						ret = true;
					}
				}
			}
			else if ( packet.BankCommand == BankRemotePacket.EnumPacketType.UpdateAddData )
			{
				// Reads one item: its index, then its string. The index must lie in 0 to m_Count -
				// 1.
				packet.Begin ();

				Int32 index = packet.Read_s32 ();

				String str = packet.Read_const_char ();

				packet.End ();

				WidgetCombo widget;
				if ( packet.BankPipe.RemoteToLocal<WidgetCombo> ( packet.Id, out widget, out errorMessage ) )
				{
					if ( index < 0 || index >= widget.m_Count )
					{
						errorMessage = String.Format ( "Item index {0} is out of range.  Expected 0 to {1}.", index, widget.m_Count - 1 );
					}
					else
					{
						widget.SetItem ( (int)index, str );
						// Raises OnValueChanged only when the last index arrives, so listeners
						// normally see the complete list. With count 3 it fires on index 2,
						// whatever order the items came in.
						if ( index + 1 == widget.m_Count )
						{
							widget.OnValueChanged ();
						}

						ret = true;
					}
				}
			}
			else if ( packet.BankCommand == BankRemotePacket.EnumPacketType.UpdateWidgetData )
			{
				packet.Begin ();

				WidgetCombo widget;
				if ( packet.BankPipe.RemoteToLocal<WidgetCombo> ( packet.Id, out widget, out errorMessage ) )
				{
					// Replaces title, memo, value, count and offset, then clears the items. The
					// new strings are expected to follow as UpdateAddData packets. The value width
					// comes from the handler's type, not from widget.m_Type.
					widget.m_Title = packet.Read_const_char ();
					widget.m_Memo = packet.Read_const_char ();

					switch ( type )
					{
						case EnumType.U8:
							widget.m_Value = packet.Read_u8 ();
							break;
						case EnumType.S8:
							widget.m_Value = packet.Read_s8 ();
							break;
						case EnumType.U16:
							widget.m_Value = packet.Read_u16 ();
							break;
						case EnumType.S16:
							widget.m_Value = packet.Read_s16 ();
							break;
						case EnumType.U32:
							widget.m_Value = packet.Read_u32 ();
							break;
						case EnumType.S32:
							widget.m_Value = packet.Read_s32 ();
							break;
						default:
							throw new ArgumentException ( "Unknown combo widget type." );
					}
					long oldCount = widget.m_Count;
					widget.m_Count = packet.Read_s32 ();
					widget.m_Offset = packet.Read_s32 ();

					packet.End ();

					widget.m_Items.Clear ();

					// A shrinking or empty list fires OnValueChanged at once. A list that grows
					// waits for its last item in UpdateAddData. For example, going from 5 items to
					// 3 fires now, while going from 3 to 5 fires when index 4 arrives.
					if ( widget.m_Count < oldCount )
					{
						widget.OnValueChanged ();
					}
					else
					{
						if ( widget.m_Count <= 0 )
						{
							widget.OnValueChanged ();
						}
					}

					ret = true;
				}
			}
			else
			{
				// Any other command goes to the base handler under this type's GUID.
				ret = RemoteHandlerBase ( packet, GetStaticGUID ( type ), out errorMessage );
			}

			return ret;
		}

		/// <summary>
		/// Returns the live list itself, so changes made by the caller affect the widget.
		/// </summary>
		public List<String> Items
		{
			get
			{
				return m_Items;
			}
		}

		public event WidgetItemEventHandler WidgetItemSet;
		/// <summary>
		/// Pads the list with "&lt;no name&gt;" up to the index before assigning it. Setting item 2
		/// on an empty list creates three entries and then replaces entry 2. A null string leaves
		/// the placeholder in place, but WidgetItemSet still fires.
		/// </summary>
		private void SetItem ( Int32 item, String str )
		{
			while ( m_Items.Count < item + 1 )
			{
				m_Items.Add ( "<no name>" );
			}
			if ( str != null )
			{
				m_Items[item] = str;
			}

			if ( WidgetItemSet != null )
			{
				WidgetItemSet ( this, new WidgetComboItemEventArgs ( this, item, str ) );
			}
		}


		/// <summary>
		/// Reads and writes an item index. The setter adds the offset back, and only an actual
		/// change sends the value and raises OnValueChanged. It does no range check against
		/// m_Items.
		/// </summary>
		public Int64 Value
		{
			get
			{
				return m_Value - m_Offset;
			}
			set
			{
				if ( m_Value != value + m_Offset )
				{
					m_Value = value + m_Offset;
					this.UpdateRemote ();
					OnValueChanged ();
				}
			}
		}

		public Int64 Count
		{
			get
			{
				return m_Count;
			}
		}

		public Int64 Offset
		{
			get
			{
				return m_Offset;
			}
		}

        /// <summary>
        /// Registers one handler per type GUID, using the same codes that GetStaticGUID returns.
        /// </summary>
        static public void AddHandlers(BankRemotePacketProcessor packetProcessor)
        {
            packetProcessor.AddType(Widget.ComputeGUID('c', 'o', 'u', '8'), new BankRemotePacketProcessor.HandlerDel(RemoteHandler_U8));
            packetProcessor.AddType(Widget.ComputeGUID('c', 'o', 's', '8'), new BankRemotePacketProcessor.HandlerDel(RemoteHandler_S8));
            packetProcessor.AddType(Widget.ComputeGUID('c', 'o', 'u', '1'), new BankRemotePacketProcessor.HandlerDel(RemoteHandler_U16));
            packetProcessor.AddType(Widget.ComputeGUID('c', 'o', 's', '1'), new BankRemotePacketProcessor.HandlerDel(RemoteHandler_S16));
            packetProcessor.AddType(Widget.ComputeGUID('c', 'o', 'u', '3'), new BankRemotePacketProcessor.HandlerDel(RemoteHandler_U32));
            packetProcessor.AddType(Widget.ComputeGUID('c', 'o', 's', '3'), new BankRemotePacketProcessor.HandlerDel(RemoteHandler_S32));
        }
	}
}
