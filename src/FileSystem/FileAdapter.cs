/*
 * Wraps a file path for IFile, handing extension lookup and stream opening to System.IO.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace RpgMakerSaveEdit.FileSystem
{
    [ExcludeFromCodeCoverage]
    public class FileAdapter : FileSystemItemAdapter, IFile
    {
        public FileAdapter(string path)
            : base(path)
        {
        }

        public string Extension
        {
            // Includes the leading dot, so "a.json" gives ".json".
            get { return System.IO.Path.GetExtension(this.Path); }
        }

        public Stream OpenRead()
        {
            return File.OpenRead(this.Path);
        }

        public Stream OpenReadWrite()
        {
            // FileMode.Open throws if the file is missing rather than creating it. FileShare.Read
            // lets other readers open the file meanwhile.
            return File.Open(
                this.Path,
                FileMode.Open,
                FileAccess.ReadWrite,
                FileShare.Read);
        }

        public string[] ReadAllLines()
        {
            return File.ReadAllLines(this.Path, Encoding.Utf8);
        }
    }
}
