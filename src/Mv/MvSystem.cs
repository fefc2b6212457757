using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RpgMakerSaveEdit.Mv
{
	/// <summary>
	/// The game's data files, in the data folder of the game directory. Their arrays are indexed
	/// by id.
	/// </summary>
	public class MvSystem
	{
		private const string SystemFilePath = @"data\System.json";

		public MvSystem(IDirectory gameDirectory)
		{
			this.GameDirectory = gameDirectory;
		}

		public bool HasSystemData => this.GameDirectory.GetFile(SystemFilePath) != null;

		public string[] SwitchNames => this.GetSystemNames("switches");

		public string[] VariableNames => this.GetSystemNames("variables");

		private IDirectory GameDirectory { get; }

		/// <summary>
		/// Returns null when the file is missing. Entries that aren't objects have no name.
		/// </summary>
		public string[] GetItemNames(string path)
		{
			var items = (object[])this.Read(path);
			return items?.Select(item => (item as Dictionary<string, object>)?["name"] as string).ToArray();
		}

		private string[] GetSystemNames(string key)
		{
			var system = (Dictionary<string, object>)this.Read(SystemFilePath);
			return ((object[])system[key]).Select(name => name as string).ToArray();
		}

		private object Read(string path)
		{
			var file = this.GameDirectory.GetFile(path);
			if (file == null)
			{
				return null;
			}

			using (var reader = new StreamReader(file.OpenRead(), Encoding.Utf8))
			{
				return JsonUtil.DeserializeMutable(reader.ReadToEnd());
			}
		}
	}
}
