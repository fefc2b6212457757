using System;
using System.IO;
using System.IO.Compression;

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
			using (var input = new MemoryStream(Convert.FromBase64String(data)))
			using (var deflate = new DeflateStream(input, CompressionMode.Decompress))
			using (var sr = new StreamReader(deflate, Encoding.Utf8))
			{
				return sr.ReadToEnd();
			}
		}
	}
}
