using System.IO;

namespace RpgMakerSaveEdit.Mv
{
	/// <summary>
	/// MZ saves: the JSON in zlib, with each byte of the zlib data stored as one character of
	/// UTF-8 text.
	/// </summary>
	public class MzSavedGame : JsonSavedGame
	{
		public MzSavedGame(IFile file, MvGraph graph, MvSystem system)
			: base(file, graph, system)
		{
		}

		public static MzSavedGame Create(IFile file)
		{
			using (var reader = new StreamReader(file.OpenRead(), Encoding.Utf8))
			{
				var graph = new MvGraph(JsonUtil.DeserializeMutable(DeflateUtil.DecompressZlib(reader.ReadToEnd())));

				// MZ keeps the save folder beside data, with no www directory.
				var system = new MvSystem(MvSavedGame.GetGameDirectory(file.Directory));

				return new MzSavedGame(file, graph, system);
			}
		}

		public override void Save()
		{
			var compressed = DeflateUtil.CompressZlib(JsonUtil.CreateSerializer().Serialize(this.Graph.Root));

			using (var stream = this.File.OpenReadWrite())
			{
				// Truncating keeps a shorter output from leaving old bytes at the end.
				stream.SetLength(0);
				using (var writer = new StreamWriter(stream, Encoding.Utf8))
				{
					writer.Write(compressed);
				}
			}
		}
	}
}
