/*
 * Reads single files out of a packed game archive by walking its index of entries. Each lookup
 * reopens the archive and derives a key from the int after the first 8 bytes. That key is XORed
 * with each entry's offset, size, per-file key and name. A name match, ignoring case, returns the
 * entry's bytes XORed with that entry's own key; a zero offset or the end of the stream ends the
 * search with null.
 */
using System;
using System.IO;

namespace RpgMakerSaveEdit.Vx
{
	public class VxAceArchive : IDirectory
	{
		public VxAceArchive(IFile file)
		{
			this.File = file;
		}

		public string Name => throw new NotSupportedException();

		public IDirectory Directory => throw new NotSupportedException();

		public IFile File { get; }

		private int Key { get; set; }

		public IDirectory GetDirectory(string path)
		{
			throw new NotSupportedException();
		}

		public IFile GetFile(string path)
		{
			using (var fileStream = File.OpenRead())
			using (var reader = new BinaryReader(fileStream))
			{
				// The key for the whole index is this int times 9 plus 3.
				fileStream.Position += 8;
				Key = reader.ReadInt32();
				Key *= 9;
				Key += 3;

				while (fileStream.Position < fileStream.Length)
				{
					var offset = XorInt(reader.ReadInt32());
					// A zero offset marks the end of the index.
					if (offset == 0)
						return null;

					var size = XorInt(reader.ReadInt32());
					var fileKey = XorInt(reader.ReadInt32());
					var name = ReadName(reader);

					if (string.Equals(name, path, StringComparison.OrdinalIgnoreCase))
					{
						// Jumps to the entry's data; the index is not read any further after a
						// match.
						fileStream.Position = offset;

						var bytes = reader.ReadBytes(size);
						CryptoUtil.XorBytes(bytes, fileKey);
						return new ArchiveFile(bytes);
					}
				}
			}

			return null;
		}

		private string ReadName(BinaryReader binaryReader)
		{
			var length = XorInt(binaryReader.ReadInt32());
			var rawName = binaryReader.ReadBytes(length);
			XorString(rawName);

			return Encoding.Utf8.GetString(rawName);
		}

		private void XorString(byte[] bytes)
		{
			// Name bytes are XORed with the key's four bytes in the machine's byte order,
			// repeating every four bytes.
			var keyBytes = BitConverter.GetBytes(Key);

			for (int i = 0; i < bytes.Length; i++)
			{
				bytes[i] ^= keyBytes[i % 4];
			}
		}

		private int XorInt(int value)
		{
			return value ^ Key;
		}
	}
}
