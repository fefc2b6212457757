/*
 * Loads a compressed JSON save file into a mutable object graph and writes it back. Create opens
 * the file read-write, decodes it with ReadSaveFile and pairs the graph with system data found
 * through GetGameDirectory. Save reopens the file and rewrites it through Write. Reading accepts
 * two encodings, chosen by a fixed text prefix, but writing always produces the LZString base64
 * form.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using RpgMakerSaveEdit.Editing;

namespace RpgMakerSaveEdit.Mv
{
    public class MvSavedGame : JsonSavedGame
    {
        public MvSavedGame(IFile file, MvGraph graph, MvSystem system)
            : base(file, graph, system)
        {
        }

        public static MvSavedGame Create(IFile file)
        {
            using (var stream = file.OpenReadWrite())
            {
                var graph = new MvGraph(ReadSaveFile(stream));

                // MV's www directory is usually one directory up from the save file.
                var system = new MvSystem(GetGameDirectory(file.Directory));

                return new MvSavedGame(file, graph, system);
            }
        }

        public override void Save()
        {
            using (var stream = this.File.OpenReadWrite())
            {
                Write(stream, this.Graph.Root);
            }
        }
        
        private static object ReadSaveFile(Stream stream)
        {
            // Rewinds in case the stream was already advanced. The reader leaves the stream open
            // (last argument true), so the caller's using block disposes it.
            stream.Position = 0;
            using (var reader = new StreamReader(stream, Encoding.Ascii, false, 4096, true))
            {
                var raw = reader.ReadToEnd();
                
                string json;
                // Content that starts with the marker prefix is deflate-decompressed once the
                // prefix is stripped; any other content is read as LZString base64.
                if (raw.StartsWith("@@__BRARALIX_PROSAVE__@@"))
                {
                    json = DeflateUtil.DecompressDeflated(raw.Substring("@@__BRARALIX_PROSAVE__@@".Length));
                }
                else
                {
                    json = LZString.DecompressFromBase64(raw);
                }

                return JsonUtil.DeserializeMutable(json);
            }
        }

        private static void Write(Stream stream, object graph)
        {
            var serialized = JsonUtil.CreateSerializer().Serialize(graph);
            var compressed = LZString.CompressToBase64(serialized);

            // Round-trips the compressed text before the file is touched, so a failed check throws
            // while the old save is still intact.
            if (serialized != LZString.DecompressFromBase64(compressed))
            {
                throw new Exception("Compression generated invalid data.");
            }

            stream.Position = 0;
            // Truncates the file so that no tail of a longer previous save is left after the new
            // text.
            stream.SetLength(0);
            using (var writer = new StreamWriter(stream, Encoding.Ascii, 4096, true))
            {
                writer.Write(compressed);
            }
        }

        /// <summary>
        /// Determines the directory that holds the www directory, navigating the directory structure as necessary.
        /// </summary>
        internal static IDirectory GetGameDirectory(IDirectory current)
        {
            // Example: from ".../Game/www/save" the parent ".../Game/www" is tried. It has no www
            // child, so it is returned itself. From ".../Game/save", ".../Game/www" would be
            // returned.
            if ("save".Equals(current.Name, StringComparison.OrdinalIgnoreCase))
            {
                return GetGameDirectory(current.Directory);
            }

            return current.GetDirectory("www") ?? current;
        }
    }
}
