/*
 * Reads exactly count bytes, looping because Read may return fewer than asked; if the stream ends
 * first, it throws EndOfStreamException.
 */
using System.IO;

namespace RpgMakerSaveEdit
{
	internal static class StreamExtensions
	{
		public static byte[] ReadBytes(this Stream stream, int count)
		{
			var bytes = new byte[count];
			var pos = 0;
			while (pos < count)
			{
				var read = stream.Read(bytes, pos, count - pos);
				if (read == 0)
				{
					throw new EndOfStreamException("Unexpected end of stream.");
				}
				pos += read;
			}
			return bytes;
		}
	}
}
