/*
 * Implements a widget that holds a raw byte buffer and exchanges it with the remote side in
 * chunked UpdateValue packets. Local writes through ProcessCommand, ReceiveData or SetValue copy
 * into m_data, raise DataReceived and AllDataReceived, and then send the whole buffer through
 * RemoteUpdate. RemoteUpdate splits the buffer into chunks of at most 492 bytes and raises
 * DataSent. Incoming UpdateValue packets fill m_data at the offset they give, and AllDataReceived
 * fires on sequence number zero, which the sender gives to its last chunk because it counts down.
 * A MaxLength of zero lets the buffer grow to fit, and any other value fixes the buffer at
 * MaxLength bytes.
 */
using System;
using System.IO;

using ragCore;


namespace ragWidgets
{
	public class WidgetData : Widget
	{
		/// <summary>
		/// Describes which bytes were touched, as an offset and a count, and whether the buffer was
		/// newly allocated for the change.
		/// </summary>
		public class WidgetDataChangedEventArgs : EventArgs
		{
            public UInt16 Offset;
            public UInt16 Count;
            public Boolean AllocatedData;
            public WidgetDataChangedEventArgs(UInt16 offset, UInt16 count, Boolean allocatedData)
			{
				this.Offset = offset;
				this.Count = count;
				this.AllocatedData = allocatedData;
			}
		}

		public delegate void DataChangedEventHandler ( Object sender, WidgetDataChangedEventArgs e );

		/// <summary>
		/// Protected; in this file instances are created only by RemoteHandler on a Create packet.
		/// </summary>
		protected WidgetData ( BankPipe pipe, UInt32 id, String title, String memo, UInt16 maxLength, Boolean showDataView, System.Drawing.Color fillColor, Boolean readOnly )
			: base ( pipe, id, title, memo, fillColor, readOnly )
		{
			this.m_maxLength = maxLength;
            this.m_showDataView = showDataView;
        }

		public UInt16 MaxLength
		{
			get
			{
				return this.m_maxLength;
			}
		}
        /// <summary>
        /// Zero means the buffer is reallocated larger whenever more data arrives. Any other value
        /// means the buffer is allocated once at this size and input is cut to fit.
        /// </summary>
        private UInt16 m_maxLength;

		public Byte[] Data
		{
			get
			{
				return this.m_data;
			}
			set
			{
				this.m_data = value;
			}
		}
		/// <summary>
		/// Null until the first data arrives. It becomes null again when the remote side sends a
		/// total size of zero.
		/// </summary>
		private Byte[] m_data;
        private Boolean m_showDataView;

        public Boolean ShowDataView
        {
            get
            {
                return m_showDataView;
            }
        }

        public event DataChangedEventHandler DataReceived;
		public event EventHandler AllDataReceived;
		public event DataChangedEventHandler DataSent;

        public override void UpdateRemote()
        {
            RemoteUpdate();
        }

		public override int GetWidgetTypeGUID ()
		{
			return WidgetData.GetStaticGUID ();
		}

		public override Boolean AllowPersist
		{
			get { return false; }
		}

		/// <summary>
		/// With no arguments it maps each byte of the whole buffer to a char, so any bytes after a
		/// terminator are included. With one argument it stores the string's characters as bytes.
		/// </summary>
		public override string ProcessCommand ( string[] args )
		{
			if ( args.Length > 0 && args[0] == "-help" )
			{
				return ( "TYPE: " + this.GetType ().ToString () + "\nARGUMENTS: [string]\n\n\t[string]     the string value to set" );
			}
			if ( args.Length == 0 )
			{
				char[] chars = new char[Data.Length];
				for ( int i = 0; i < Data.Length; ++i )
				{
					chars[i] = (char)Data[i];
				}
				return new string ( chars );
			}
			if ( args.Length != 1 )
			{
				return "Incorrect # of arguments: only one argument required for text widget";
			}
			else
			{
				int byteCount = args[0].Length;
				Boolean allocatedData = false;
				// Allocates when there is no buffer yet, or when the buffer may grow and is too
				// small. A fixed-size buffer is never replaced. For example, with MaxLength 8 and
				// a 10-character argument, an 8-byte buffer is made and byteCount is cut to 8.
				if ( Data == null || ( ( MaxLength == 0 ) && ( m_data.Length < byteCount ) ) )
				{
					if ( MaxLength == 0 )
					{
						Data = new Byte[byteCount];
					}
					else
					{
						Data = new Byte[MaxLength];
						if ( byteCount > MaxLength )
						{
							byteCount = MaxLength;
						}
					}
					allocatedData = true;
				}
				Int32 length = Math.Min ( args[0].Length, ( MaxLength == 0 ) ? Data.Length : (Int32)MaxLength );
				for ( Int32 i = 0; i < length; ++i )
				{
					// Convert.ToByte throws OverflowException for any character above 255.
					Data[i] = System.Convert.ToByte ( args[0][i] );
				}

				// Writes a zero terminator only when there is room. A shorter value written into a
				// larger existing buffer leaves the older bytes after that terminator.
				if ( length < Data.Length )
				{
					Data[length] = (byte)'\0';
				}

				// Listeners are notified of the new data before it is sent remotely, and
				// OnValueChanged comes last.
				this.OnDataReceived ( new WidgetDataChangedEventArgs ( 0, (UInt16)byteCount, allocatedData ) );
				this.OnAllDataReceived ( EventArgs.Empty );
				this.UpdateRemote ();
				this.OnValueChanged ();

				return "";
			}
		}

		/// <summary>
		/// Raw bytes from outside take the same path as SetValue, including sending them to the
		/// remote side.
		/// </summary>
		public override void ReceiveData ( Byte[] bytes )
		{
			SetValue ( bytes );
		}

		/// <summary>
		/// Writes the entire buffer with no length prefix, including any unused bytes after a
		/// terminator.
		/// </summary>
		public override void SendData ( Stream stream )
		{
			Byte[] bytes = Data;
			stream.Write ( bytes, 0, bytes.Length );
		}

		/// <summary>
		/// Uses the same allocation, truncation and terminator rules as ProcessCommand, and raises
		/// the same event sequence.
		/// </summary>
		public void SetValue ( Byte[] value )
		{
			int byteCount = value.Length;
			Boolean allocatedData = false;

			if ( Data == null || ( ( MaxLength == 0 ) && ( m_data.Length < byteCount ) ) )
			{
				if ( MaxLength == 0 )
				{
					Data = new Byte[byteCount];
				}
				else
				{
					Data = new Byte[MaxLength];
					if ( byteCount > MaxLength )
					{
						byteCount = MaxLength;
					}
				}
				allocatedData = true;
			}
			Int32 length = Math.Min ( value.Length, ( MaxLength == 0 ) ? Data.Length : (Int32)MaxLength );
			for ( Int32 i = 0; i < length; ++i )
			{
				Data[i] = value[i];
			}

			if ( length < Data.Length )
			{
				Data[length] = (byte)'\0';
			}

			this.OnDataReceived ( new WidgetDataChangedEventArgs ( 0, (ushort)byteCount, allocatedData ) );
			this.OnAllDataReceived ( EventArgs.Empty );
			this.UpdateRemote ();
			this.OnValueChanged ();
		}


		public void SetValue ( Stream dataStream )
		{
			// Sizes the array by the stream's Length, so it needs a stream that reports its
			// length, and reads it in one call.
			Byte[] bytes = new Byte[dataStream.Length];
			dataStream.Read ( bytes, 0, (Int32)dataStream.Length );

			this.SetValue ( bytes );
		}


		/// <summary>
		/// Sends the whole buffer starting at offset 0, or the empty form when there is no buffer.
		/// </summary>
		public void RemoteUpdate ()
		{
			this.RemoteUpdate ( (ushort)0, (ushort)( m_data != null ? m_data.Length : 0 ), false );
		}
        public void RemoteUpdate ( Boolean allocatedData )
        {
            this.RemoteUpdate ( (ushort)0, (ushort)( m_data != null ? m_data.Length : 0 ), allocatedData );
        }
		/// <summary>
		/// Sends one packet per chunk. Each chunk has a header of total length, chunk size, offset
		/// and a sequence number that counts down. A 1000-byte buffer gives index 2 and three
		/// packets of 492, 492 and 16 bytes with sequences 2, 1 and 0, so the receiver sees zero on
		/// the last chunk.
		/// </summary>
		public void RemoteUpdate ( ushort offset, ushort count, Boolean allocatedData )
		{
			BankRemotePacket packet = new BankRemotePacket ( this.Pipe );
			if ( m_data != null )
			{
				// Clamps count to the buffer, because the loop reads m_data from offset up to
				// count.
				if ( count > m_data.Length )
				{
					count = (ushort)m_data.Length;
				}
				ushort maxCount = 492;
                Int32 index = (Int32)Math.Ceiling((decimal)Data.Length / (decimal)maxCount)-1;
				while ( index >= 0 )
				{
					packet.Begin ( BankRemotePacket.EnumPacketType.UpdateValue, GetStaticGUID (), this.Id );
					ushort curCount = (ushort) ( ( ( count - offset ) > maxCount ) ? maxCount : ( count - offset ) );
					packet.Write_u16 ( (UInt16)m_data.Length );
					packet.Write_u16 ( curCount );
					packet.Write_u16 ( offset );
					packet.Write_u16 ( (UInt16)index );
					for ( int i = 0; i < curCount; ++i )
					{
						packet.Write_u8 ( m_data[offset + i] );
					}
					packet.Send ();
					offset += curCount;
                    index--;
				}
			}
			else
			{
				// Sends a single all-zero header. The receiver reads a total size of zero as
				// clearing its buffer.
				packet.Begin ( BankRemotePacket.EnumPacketType.UpdateValue, GetStaticGUID (), this.Id );
				packet.Write_u16 ( 0 );
				packet.Write_u16 ( 0 );
				packet.Write_u16 ( 0 );
				packet.Write_u16 ( 0 );
				packet.Send ();
			}
			// By this point offset has moved past the last byte sent, so for a full send it equals
			// the buffer length.
			this.OnDataSent ( new WidgetDataChangedEventArgs ( offset, count, allocatedData ) );
		}

		static public Boolean RemoteHandler ( BankRemotePacket packet, out String errorMessage )
		{
			Boolean ret = false;
			if ( packet.BankCommand == BankRemotePacket.EnumPacketType.Create )
			{
				packet.Begin ();

				UInt32 parentId = packet.Read_bkWidget ();
				String title = packet.Read_const_char ();
				String memo = packet.Read_const_char ();
				System.Drawing.Color fillColor = DeserializeColor ( packet.Read_const_char () );
				Boolean readOnly = packet.Read_bool ();
				// These two fields follow the fields common to all widgets and must be read in
				// this order.
				UInt16 maxLength = packet.Read_u16 ();
				Boolean showDataView = packet.Read_bool ();

				packet.End ();

                Widget parent;
				if ( packet.BankPipe.RemoteToLocal<Widget> ( parentId, out parent, out errorMessage ) )
				{
					WidgetData widget = new WidgetData ( packet.BankPipe, packet.Id, title, memo, maxLength, showDataView, fillColor, readOnly );

					packet.BankPipe.Associate ( packet.Id, widget );
					parent.AddChild ( widget );

					ret = true;
				}
			}
			else if ( packet.BankCommand == BankRemotePacket.EnumPacketType.UpdateValue )
			{
				packet.Begin ();

				WidgetData widget;
				if ( packet.BankPipe.RemoteToLocal<WidgetData> ( packet.Id, out widget, out errorMessage ) )
				{
					UInt16 totalSize = packet.Read_u16 ();
					UInt16 packetSize = packet.Read_u16 ();
					UInt16 offset = packet.Read_u16 ();
					UInt16 seq = packet.Read_u16 ();
					Boolean allocatedData = false;
					// A total size of zero drops the buffer, and because m_data is then null, no
					// data events are raised.
					if ( totalSize == 0 )
					{
						widget.m_data = null;
					}
					else if ( widget.m_data == null || ( ( widget.MaxLength == 0 ) && ( widget.m_data.Length < totalSize ) ) )
					{
						if ( widget.m_maxLength == 0 )
						{
							widget.m_data = new Byte[totalSize];
						}
						else
						{
							widget.m_data = new Byte[widget.m_maxLength];
							if ( totalSize > widget.m_maxLength )
							{
								totalSize = widget.m_maxLength;
							}
						}
						allocatedData = true;
					}
					if ( widget.m_data != null )
					{
						// Copies only inside the total size. A chunk at offset 492 with size 492
						// and total size 1000 fills indices 492 to 983.
						for ( int i = offset; i < offset + packetSize && i < totalSize; ++i )
						{
							widget.m_data[i] = packet.Read_u8 ();
						}
						widget.OnDataReceived ( new WidgetDataChangedEventArgs ( offset, packetSize, allocatedData ) );
						// The sender counts sequence numbers down to zero, so zero marks the final
						// chunk and the point where the whole buffer is present.
						if ( seq == 0 )
						{
							widget.OnAllDataReceived ( EventArgs.Empty );
						}
					}
					packet.End ();

					ret = true;
				}
			}
			else
			{
				ret = RemoteHandlerBase ( packet, GetStaticGUID (), out errorMessage );
			}

			return ret;
		}

        static public void AddHandlers(BankRemotePacketProcessor packetProcessor)
        {
            packetProcessor.AddType(GetStaticGUID(), new BankRemotePacketProcessor.HandlerDel(RemoteHandler));
        }

		/// <summary>
		/// Builds the four-character GUID under which AddHandlers registers RemoteHandler, and with
		/// which outgoing packets are tagged.
		/// </summary>
		public static Int32 GetStaticGUID ()
		{
			return Widget.ComputeGUID ( 'd', 'a', 't', 'a' );
		}



		/// <summary>
		/// These helpers raise their event only when at least one handler is attached.
		/// </summary>
		private void OnDataReceived ( WidgetDataChangedEventArgs e )
		{
			if ( DataReceived != null )
			{
				DataReceived ( this, e );
			}
		}

		private void OnAllDataReceived ( EventArgs e )
		{
			if ( AllDataReceived != null )
			{
				AllDataReceived ( this, e );
			}
		}

		private void OnDataSent ( WidgetDataChangedEventArgs e )
		{
			if ( DataSent != null )
			{
				DataSent ( this, e );
			}
		}
	}
}
