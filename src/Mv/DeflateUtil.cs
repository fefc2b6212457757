using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace RpgMakerSaveEdit.Mv
{
	internal static class DeflateUtil
	{
		/// <summary>
		/// Input is base64 of raw deflate data with no zlib header, and the output is decoded as
		/// UTF-8. Invalid base64 throws a FormatException.
		/// </summary>
		public static string DecompressDeflated(string data)
		{
			return Inflate(Convert.FromBase64String(data), 0);
		}

		/// <summary>
		/// Input is zlib data with one character for each byte: the 2-byte header, raw deflate and
		/// the Adler-32, which is not checked. The output is decoded as UTF-8.
		/// </summary>
		public static string DecompressZlib(string data)
		{
			return Inflate(data.Select(c => (byte)c).ToArray(), 2);
		}

		/// <summary>
		/// Gives the UTF-8 of the text as zlib data, one character for each byte, ending in the
		/// big-endian Adler-32 that the game checks.
		/// </summary>
		public static string CompressZlib(string text)
		{
			var bytes = Encoding.Utf8.GetBytes(text);
			using (var output = new MemoryStream())
			{
				// Deflate with a 32K window, default compression; the header is a multiple of 31.
				output.WriteByte(0x78);
				output.WriteByte(0x9C);
				using (var deflate = new DeflateStream(output, CompressionMode.Compress, true))
				{
					deflate.Write(bytes, 0, bytes.Length);
				}

				uint a = 1, b = 0;
				foreach (var value in bytes)
				{
					a = (a + value) % 65521;
					b = (b + a) % 65521;
				}
				output.Write(new[] { (byte)(b >> 8), (byte)b, (byte)(a >> 8), (byte)a }, 0, 4);

				return new string(output.ToArray().Select(value => (char)value).ToArray());
			}
		}

		private static string Inflate(byte[] data, int offset)
		{
			using (var input = new MemoryStream(data, offset, data.Length - offset))
			using (var deflate = new DeflateStream(input, CompressionMode.Decompress))
			using (var sr = new StreamReader(deflate, Encoding.Utf8))
			{
				return sr.ReadToEnd();
			}
		}
	}
}
