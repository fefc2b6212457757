using System;
using System.Collections.Generic;
using System.Text;

namespace RpgMakerSaveEdit.Mv
{
	/// <summary>
	/// The lz-string compressToBase64 format that MV saves use: an LZW code stream, written least
	/// significant bit first in 6-bit base64 characters and padded with '='.
	/// </summary>
	internal static class LZString
	{
		private const string Base64Chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/=";

		public static string CompressToBase64(string input)
		{
			var output = new StringBuilder();
			var bitValue = 0;
			var bitCount = 0;

			void Write(int value, int numBits)
			{
				for (var i = 0; i < numBits; i++)
				{
					bitValue = (bitValue << 1) | ((value >> i) & 1);
					if (++bitCount == 6)
					{
						output.Append(Base64Chars[bitValue]);
						bitValue = 0;
						bitCount = 0;
					}
				}
			}

			// Codes 0, 1 and 2 announce an 8-bit character, a 16-bit character and the end.
			var dictionary = new Dictionary<string, int>(StringComparer.Ordinal);
			var charsToAnnounce = new HashSet<string>(StringComparer.Ordinal);
			var dictSize = 3;
			var numBits = 2;
			var enlargeIn = 2;

			void WritePhrase(string phrase)
			{
				if (charsToAnnounce.Remove(phrase))
				{
					var isWide = phrase[0] >= 256;
					Write(isWide ? 1 : 0, numBits);
					Write(phrase[0], isWide ? 16 : 8);
					CountCode(ref enlargeIn, ref numBits);
				}
				else
				{
					Write(dictionary[phrase], numBits);
				}
				CountCode(ref enlargeIn, ref numBits);
			}

			var w = "";
			foreach (var c in input)
			{
				var s = c.ToString();
				if (!dictionary.ContainsKey(s))
				{
					dictionary[s] = dictSize++;
					charsToAnnounce.Add(s);
				}

				var wc = w + s;
				if (dictionary.ContainsKey(wc))
				{
					w = wc;
				}
				else
				{
					WritePhrase(w);
					dictionary[wc] = dictSize++;
					w = s;
				}
			}

			if (w.Length > 0)
			{
				WritePhrase(w);
			}

			Write(2, numBits);

			// Zero bits fill the last character, or make a whole one when none is begun.
			Write(0, 6 - bitCount);

			return output.Append('=', (4 - output.Length % 4) % 4).ToString();
		}

		/// <summary>
		/// Codes grow by a bit once a code of the current width has been counted for each value.
		/// </summary>
		private static void CountCode(ref int enlargeIn, ref int numBits)
		{
			if (--enlargeIn == 0)
			{
				enlargeIn = 1 << numBits;
				numBits++;
			}
		}

		/// <summary>
		/// Returns null when the data is no valid code stream.
		/// </summary>
		public static string DecompressFromBase64(string input)
		{
			var index = 0;
			var bitValue = 0;
			var bitMask = 0;

			// Characters past the end, and '=', read as zero bits.
			int Read(int numBits)
			{
				var result = 0;
				for (var i = 0; i < numBits; i++)
				{
					if (bitMask == 0)
					{
						bitValue = index < input.Length ? Math.Max(Base64Chars.IndexOf(input[index]), 0) & 63 : 0;
						index++;
						bitMask = 32;
					}
					if ((bitValue & bitMask) != 0)
					{
						result |= 1 << i;
					}
					bitMask >>= 1;
				}
				return result;
			}

			var dictionary = new List<string> { null, null, null };
			var numBits = 3;
			var enlargeIn = 4;

			string ReadChar(int code) => code == 2 ? null : ((char)Read(code == 0 ? 8 : 16)).ToString();

			var w = ReadChar(Read(2));
			if (w == null)
			{
				return "";
			}
			dictionary.Add(w);
			var result = new StringBuilder(w);

			while (index <= input.Length)
			{
				var code = Read(numBits);
				if (code == 2)
				{
					return result.ToString();
				}
				if (code < 2)
				{
					dictionary.Add(ReadChar(code));
					code = dictionary.Count - 1;
					CountCode(ref enlargeIn, ref numBits);
				}

				string entry;
				if (code < dictionary.Count)
				{
					entry = dictionary[code];
				}
				else if (code == dictionary.Count)
				{
					entry = w + w[0];
				}
				else
				{
					return null;
				}

				result.Append(entry);
				dictionary.Add(w + entry[0]);
				CountCode(ref enlargeIn, ref numBits);
				w = entry;
			}

			return null;
		}
	}
}
