/*
 * Wraps a byte array as an IFile so in-memory contents can be read through the same stream
 * interface as a file. Only Contents and OpenRead work, with OpenRead giving a non-writable
 * MemoryStream over the array; every other member throws NotSupportedException.
 */
using RpgMakerSaveEdit.Editing;

using System;
using System.IO;
using System.Diagnostics.CodeAnalysis;

namespace RpgMakerSaveEdit.Vx
{
    public class ArchiveFile : IFile
    {
        public ArchiveFile(byte[] contents)
        {
            Contents = contents;
        }

        public byte[] Contents { get; }

        public string Name => throw new NotSupportedException();

        public string Extension => throw new NotSupportedException();

        public IDirectory Directory => throw new NotSupportedException();

        public Stream OpenRead()
        {
            return new MemoryStream(Contents, writable: false);
        }

        public Stream OpenReadWrite()
        {
            throw new NotSupportedException();
        }

        public string[] ReadAllLines()
        {
            throw new NotSupportedException();
        }
    }
}
