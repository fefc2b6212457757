/*
 * Reads Ruby marshal primitives straight from a stream. The stream's own position is the read
 * position, so callers can record byte offsets from it.
 */
using System.IO;

namespace RpgMakerSaveEdit.Vx
{
    public class RbPrimitiveReader
    {
        public RbPrimitiveReader(Stream stream)
        {
            Stream = stream;
        }
        
        /// <summary>
        /// Uses Length, so the stream must be seekable.
        /// </summary>
        public bool AtEof => Stream.Position == Stream.Length;

        public long Position => Stream.Position;

        private Stream Stream { get; }

        public int ReadInteger()
        {
            var first = (sbyte)ReadByte();
            if (first == 0)
            {
                return 0;
            }
            // Single-byte positive form: bytes 5 to 127 give 0 to 122, for example 10 gives 5.
            if (first > 4)
            {
                return first - 5;
            }
            // Single-byte negative form: bytes -128 to -5 give -123 to 0, for example -10 gives
            // -5.
            if (first < -4)
            {
                return first + 5;
            }
            // read bytes and reassemble into an int
            var numBytes = first > 0 ? first : -first;
            // Otherwise first is the number of little-endian bytes that follow. For a negative
            // count the bits above them start as ones, so the result is sign-extended. For
            // example, 2, 0x2C, 0x01 gives 300, and -1, 0x00 gives -256.
            var num = first > 0 ? 0 : (int)(-1L << (numBytes * 8));
            for (var i = 0; i < numBytes; ++i)
            {
                num |= ReadByte() << (i * 8);
            }
            return num;
        }
        
        public byte ReadByte()
        {
            var buffer = new byte[1];
            if (Stream.Read(buffer, 0, 1) == 0)
            {
                throw new System.IO.EndOfStreamException("Unexpected end of stream.");
            }
            return buffer[0];
        }

        public byte[] ReadBytes(int count) => Stream.ReadBytes(count);

        /// <summary>
        /// Moves forward without reading, so the stream must support seeking.
        /// </summary>
        public void Skip(int count)
        {
            Stream.Position += count;
        }
    }
}
