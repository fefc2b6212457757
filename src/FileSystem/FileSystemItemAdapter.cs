/*
 * Shared base holding an item's full path, from which its name and parent directory are derived.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace RpgMakerSaveEdit.FileSystem
{
    [ExcludeFromCodeCoverage]
    public abstract class FileSystemItemAdapter
    {
        protected FileSystemItemAdapter(string path)
        {
            this.Path = path;
        }

        public string Path { get; private set; }

        public IDirectory Directory
        {
            // Builds a new adapter from the parent path on every access.
            get { return new DirectoryAdapter(System.IO.Path.GetDirectoryName(this.Path)); }
        }

        public string Name
        {
            get { return System.IO.Path.GetFileName(this.Path); }
        }
    }
}
