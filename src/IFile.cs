/*
 * Abstractions over directories and files, so save loading can navigate folders and open streams
 * without calling System.IO directly.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace RpgMakerSaveEdit
{
    public interface IDirectory
    {
        string Name { get; }
        IDirectory Directory { get; }
        IFile GetFile(string path);
        IDirectory GetDirectory(string path);
    }

    public interface IFile
    {
        string Name { get; }
        string Extension { get; }
        IDirectory Directory { get; }
        Stream OpenRead();
        Stream OpenReadWrite();
        string[] ReadAllLines();
    }
}
