/*
 * Wraps a directory path for IDirectory, resolving child files and directories relative to it.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace RpgMakerSaveEdit.FileSystem
{
    [ExcludeFromCodeCoverage]
    public class DirectoryAdapter : FileSystemItemAdapter, IDirectory
    {
        public DirectoryAdapter(string path)
            : base(path)
        {
        }

        public IFile GetFile(string path)
        {
            var combined = System.IO.Path.Combine(this.Path, path);
            // Returns null instead of throwing when nothing exists at the combined path.
            // GetGameDirectory relies on this, using ?? to fall back.
            return File.Exists(combined)
                       ? new FileAdapter(combined)
                       : null;
        }

        public IDirectory GetDirectory(string path)
        {
            var combined = System.IO.Path.Combine(this.Path, path);
            return System.IO.Directory.Exists(combined)
                       ? new DirectoryAdapter(combined)
                       : null;
        }
    }
}
