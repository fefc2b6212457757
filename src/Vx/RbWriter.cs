/*
 * Builds a new copy of a Ruby-marshal file in which each patchable value's byte span is replaced
 * by a fresh encoding of its current value. Values are handled in order of start position. Bytes
 * between them are copied unchanged, and the rest of the source follows the last value. Integers,
 * switch arrays and item hashes are written with their type marker and a length-prefixed integer
 * encoding.
 */
using System;
using System.IO;
using System.Linq;


namespace RpgMakerSaveEdit.Vx
{
	public class RbWriter
	{
		public static byte[] Patch(Stream sourceStream, params IPatchableRbValue[] values)
		{
			sourceStream.Position = 0;
			using (var patchedFile = new MemoryStream())
			{
				foreach (var value in values.OrderBy(v => v.StartPosition))
				{
					// A span that starts before the current read position overlaps an earlier one,
					// so the patch is refused rather than written out of order.
					if (value.StartPosition < sourceStream.Position || value.EndPosition < sourceStream.Position)
						throw new InvalidOperationException();

					CopyToPosition(sourceStream, value.StartPosition, patchedFile);
					WriteValue(patchedFile, value);
					// Skips the old encoding, whose length can differ from the new one.
					sourceStream.Position = value.EndPosition;
				}

				CopyToPosition(sourceStream, sourceStream.Length, patchedFile);

				return patchedFile.ToArray();
			}
		}

		private static void WriteValue(Stream targetStream, IPatchableRbValue value)
		{
			void WriteInt(int o)
			{
				targetStream.WriteByte((byte)'i');
				WriteEncodedInteger(o);
			}

			void WriteArray(object[] values)
			{
				targetStream.WriteByte((byte)'[');
				WriteEncodedInteger(values.Length);
				// Elements are read as nullable bools: null writes the nil marker, and anything
				// else writes true or false.
				foreach (bool? item in values)
				{
					if (item == null)
					{
						targetStream.WriteByte((byte)'0');
					}
					else if (item is bool b)
					{
						targetStream.WriteByte((byte)(b ? 'T' : 'F'));
					}
				}
			}

			void WritePatchable(PatchableItems items)
			{
				targetStream.WriteByte((byte)'{');
				// The hash is written as its pair count followed by each key and value as tagged
				// integers.
				var kvps = items.Items.Export().ToArray();
				WriteEncodedInteger(kvps.Length);
				foreach (var kvp in kvps)
				{
					WriteInt(kvp.Key);
					WriteInt(kvp.Value);
				}
			}

			void WriteEncodedInteger(int integer)
			{
				// Zero is written as the single byte 0.
				if (integer == 0)
				{
					targetStream.WriteByte(0);
					return;
				}

				var temp = integer;
				var bytes = new byte[5];

				int encodedByteCount;
				// The first byte is the count of little-endian bytes, negated for negatives. For
				// example, 300 gives 02 2C 01, and -2 gives FF FE because the shifted value
				// reaches -1 after one byte.
				for (encodedByteCount = 1; encodedByteCount <= 4; encodedByteCount++)
				{
					bytes[encodedByteCount] = (byte)(temp & 0xFF);
					temp >>= 8;

					if (temp == 0)
					{
						bytes[0] = (byte)encodedByteCount;
						break;
					}

					if (temp == -1)
					{
						bytes[0] = (byte)-encodedByteCount;
						break;
					}
				}

				targetStream.Write(bytes, 0, encodedByteCount + 1);
			}

			if (value is RbInteger rbInteger)
			{
				WriteInt(rbInteger.Value);
			}
			else if (value is RbArray rbArray)
			{
				WriteArray(rbArray.Value);
			}
			else if (value is PatchableItems patchableItems)
			{
				WritePatchable(patchableItems);
			}
		}

		private static void CopyToPosition(Stream sourceStream, long position, Stream targetStream)
		{
			// The gap is read in one piece; nothing is copied when the source is already at or
			// past the position.
			var byteCount = (int)(position - sourceStream.Position);

			if (byteCount > 0)
			{
				var originalBytes = sourceStream.ReadBytes(byteCount);
				targetStream.Write(originalBytes, 0, byteCount);
			}
		}
	}
}
