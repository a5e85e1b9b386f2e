using System;
using System.IO;
using System.Text;
using LORVIVIO.Platform.Conversion;

namespace LORVIVIO.Platform.IO
{

    /// <summary>
    /// A simple wrapper around the standard <see cref="BinaryWriter"/> Class that adds support for non-little
    /// endian systems (eg. Mac systems use Big Endian and the standard Binary Writer only supports little)
    /// </summary>
    /// <seealso cref="System.IO.BinaryWriter"/>
    public class EndianBinaryWriter : BinaryWriter
    {
        /// <summary>
        /// The endian bit converter to use when writing primitive data
        /// </summary>
        private EndianBitConverter _endianConverter;

        /// <summary>
        /// A flag indicating if the stream is currently being disposed of
        /// </summary>
        /// <remarks>
        /// This is needed to prevent a conflict with the protected BaseStream field being null'ed out.
        /// If BaseStream is null and we try to flush as part of the Dispose process an exception will
        /// be thrown.
        /// </remarks>
        private bool _disposing;

        /// <summary>
        /// Initializes a new instance of the <see cref="EndianBinaryWriter"/> class based on the specified
        /// endianness bit converter.
        /// </summary>
        /// <param name="converter">
        /// The bit converter that provides the writer with an endianness setting.
        /// </param>
        public EndianBinaryWriter(EndianBitConverter converter)
            : this(converter, Stream.Null, Encoding.UTF8)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EndianBinaryWriter"/> class based on the specified
        /// endianness bit converter and stream.
        /// </summary>
        /// <param name="converter">
        /// The bit converter that provides the writer with an endianness setting.
        /// </param>
        /// <param name="stream">
        /// The stream the writer will write the data to that is wrapped around.
        /// </param>
        public EndianBinaryWriter(EndianBitConverter converter, Stream stream)
            : this(converter, stream, Encoding.UTF8)
        {
        }

        /// <summary>
        /// A buffer to use when writing data
        /// </summary>
        private byte[] _buffer = new byte[16];

        /// <summary>
        /// Initializes a new instance of the <see cref="EndianBinaryWriter"/> class based on the specified
        /// endianness bit converter, stream and character encoding.
        /// </summary>
        /// <param name="converter">
        /// The bit converter that provides the writer with an endianness setting.
        /// </param>
        /// <param name="stream">
        /// The stream the writer will write the data to that is wrapped around.
        /// </param>
        /// <param name="encoding">
        /// The character encoding the writer will write strings to.
        /// </param>
        public EndianBinaryWriter(EndianBitConverter converter, Stream stream, Encoding encoding)
            : base(stream, encoding)
        {
            // Checked after the base constructor has run, so a null converter is reported only
            // once the base writer has accepted the stream and encoding.
            if (converter == null)
            {
                throw new ArgumentNullException("converter");
            }

            // Every primitive Write override below goes through this converter, so it decides the
            // byte order of everything this class writes.
            _endianConverter = converter;
        }

        /// <summary>
        /// When overridden in a derived class, writes a Byte to the current stream and advances the current
        /// position of the stream by one byte.
        /// </summary>
        /// <param name="value">
        /// The Boolean in value representation to write
        /// </param>
        public override void Write(bool value)
        {
            // The converter fills the shared buffer from index 0, and only the first byte is sent
            // to the stream.
            _endianConverter.CopyBytes(value, _buffer, 0);
            WriteInternal(_buffer, 1);
        }

        /// <summary>
        /// Writes a 128 bit decimal value of 16 bytes converted base on the endianness of the system.
        /// </summary>
        /// <param name="value">
        /// The decimal to write.
        /// </param>
        public override void Write(decimal value)
        {
            // Uses all 16 bytes of the shared buffer, which is why the buffer is sized to 16.
            _endianConverter.CopyBytes(value, _buffer, 0);
            WriteInternal(_buffer, 16);
        }

        /// <summary>
        /// Writes a eight-byte floating-point value to the current stream and advances the current position of
        /// the stream by eight bytes converted base on the endianness of the system.
        /// </summary>
        /// <param name="value">
        /// The eight-byte floating-point value to write.
        /// </param>
        public override void Write(double value)
        {
            // Each override writes only the leading bytes for its own type; bytes left over in the
            // buffer from an earlier, larger value are never sent.
            _endianConverter.CopyBytes(value, _buffer, 0);
            WriteInternal(_buffer, 8);
        }

        /// <summary>
        /// Writes a four-byte floating-point value to the current stream and advances the current position of
        /// the stream by four bytes converted base on the endianness of the system.
        /// </summary>
        /// <param name="value">
        /// The four-byte floating-point value to write.
        /// </param>
        public override void Write(float value)
        {
            _endianConverter.CopyBytes(value, _buffer, 0);
            WriteInternal(_buffer, 4);
        }

        /// <summary>
        /// Writes a four-byte signed integer to the current stream and advances the stream position by four
        /// bytes converted base on the endianness of the system.
        /// </summary>
        /// <param name="value">
        /// The four-byte signed integer to write.
        /// </param>
        public override void Write(int value)
        {
            // The byte order of these four bytes comes from the converter, not from the machine
            // running the code.
            _endianConverter.CopyBytes(value, _buffer, 0);
            WriteInternal(_buffer, 4);
        }

        /// <summary>
        /// Writes an eight-byte signed integer to the current stream and advances the stream position by
        /// eight bytes converted base on the endianness of the system.
        /// </summary>
        /// <param name="value">
        /// The eight-byte signed integer to write.
        /// </param>
        public override void Write(long value)
        {
            _endianConverter.CopyBytes(value, _buffer, 0);
            WriteInternal(_buffer, 8);
        }

        /// <summary>
        /// Writes a two-byte signed integer to the current stream and advances the stream position by two
        /// bytes converted base on the endianness of the system.
        /// </summary>
        /// <param name="value">
        /// The two-byte signed integer to write.
        /// </param>
        public override void Write(short value)
        {
            _endianConverter.CopyBytes(value, _buffer, 0);
            WriteInternal(_buffer, 2);
        }

        /// <summary>
        /// Writes a four-byte unsigned integer to the current stream and advances the stream position by four
        /// bytes converted base on the endianness of the system.
        /// </summary>
        /// <param name="value">
        /// The four-byte unsigned integer to write.
        /// </param>
        public override void Write(uint value)
        {
            _endianConverter.CopyBytes(value, _buffer, 0);
            WriteInternal(_buffer, 4);
        }

        /// <summary>
        /// Writes an eight-byte unsigned integer to the current stream and advances the stream position by
        /// eight bytes converted base on the endianness of the system.
        /// </summary>
        /// <param name="value">
        /// The eight-byte unsigned integer to write.
        /// </param>
        public override void Write(ulong value)
        {
            _endianConverter.CopyBytes(value, _buffer, 0);
            WriteInternal(_buffer, 8);
        }

        /// <summary>
        /// Writes a two-byte unsigned integer to the current stream and advances the stream position by two
        /// bytes converted base on the endianness of the system.
        /// </summary>
        /// <param name="value">
        /// The two-byte unsigned integer to write.
        /// </param>
        public override void Write(ushort value)
        {
            _endianConverter.CopyBytes(value, _buffer, 0);
            WriteInternal(_buffer, 2);
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="BinaryWriter"/> and optionally releases the
        /// managed resources.
        /// </summary>
        /// <param name="disposing">
        /// true to release both managed and unmanaged resources; false to release only unmanaged resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // The flag is set before the base class runs, so any write made while the base is
            // disposing fails in CheckDisposed instead of reaching the stream.
            _disposing = true;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Checks to see whether the stream is currently alive and performs an exception
        /// if it is not.
        /// </summary>
        private void CheckDisposed()
        {
            // The only state checked here is the flag set in Dispose.
            if (_disposing)
            {
                throw new ObjectDisposedException("EndianBinaryWriter");
            }
        }

        /// <summary>
        /// Writes the internal data to the stream whilst checking it hasn't been disposed of.
        /// </summary>
        /// <param name="data">
        /// The data to write to the stream.
        /// </param>
        /// <param name="size">
        /// The amount of data inside the data array.
        /// </param>
        private void WriteInternal(byte[] data, int size)
        {
            CheckDisposed();
            // Writes straight to the underlying stream with the first size bytes of the shared
            // buffer. The buffer is reused on every call, so one instance must not be written from
            // two threads at once.
            BaseStream.Write(data, 0, size);
        }
    } // LORVIVIO.Platform.IO.EndianBinaryWriter {Class}
} // LORVIVIO.Platform.IO {Namespace}
