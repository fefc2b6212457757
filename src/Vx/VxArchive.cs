/*
 * Reads single files out of an archive whose entries follow one another, each stored as a
 * length-prefixed name, a size and the data. The key restarts from a fixed value on every lookup.
 * It then advances, times 7 plus 3, after every int and every name byte, so entries must be read
 * strictly in order. Entries that do not match are skipped by their size.
 */
using System.IO;

namespace RpgMakerSaveEdit.Vx
{
	public class VxArchive : IDirectory
	{
		public VxArchive(IFile file)
		{
			this.File = file;
		}

		public string Name => throw new System.NotSupportedException();

		public IDirectory Directory => throw new System.NotSupportedException();

		public IFile File { get; }

		private int Key { get; set; }

		public IDirectory GetDirectory(string path)
		{
			throw new System.NotSupportedException();
		}

		public IFile GetFile(string path)
		{
			Key = -559035650;

			using (var fileStream = File.OpenRead())
			using (var reader = new BinaryReader(fileStream))
			{
				fileStream.Position += 8;

				while (fileStream.Position < fileStream.Length)
				{
					var name = ReadName(reader);
					var size = XorInt(reader.ReadInt32());
					// Captured after the size has advanced the key; the matching data is XORed
					// starting from this key.
					var key = Key;

					if (string.Equals(name, path, System.StringComparison.OrdinalIgnoreCase))
					{
						var bytes = reader.ReadBytes(size);
						CryptoUtil.XorBytes(bytes, key);
						return new ArchiveFile(bytes);
					}

					fileStream.Position += size;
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
			for (int i = 0; i < bytes.Length; i++)
			{
				bytes[i] ^= (byte)Key;
				Key *= 7;
				Key += 3;
			}
		}

		private int XorInt(int value)
		{
			int result = value ^ Key;
			Key *= 7;
			Key += 3;
			return result;
		}
	}
}
