using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RpgMakerSaveEdit.Editing;
using RpgMakerSaveEdit.FileSystem;

namespace RpgMakerSaveEdit.Tests
{
	/// <summary>
	/// A temporary game folder, laid out from the fixtures.
	/// </summary>
	internal sealed class GameFolder : IDisposable
	{
		private static readonly string Fixtures = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Fixtures");

		public string Root { get; } = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

		public static string Fixture(string path) => Path.Combine(Fixtures, path);

		/// <summary>
		/// Opens the save as App does.
		/// </summary>
		public static SavedGame Open(string path) => SavedGameFactory.Create(new FileAdapter(path));

		/// <summary>
		/// Copies the fixture to the path in this folder, and gives the full path.
		/// </summary>
		public string Add(string fixture, string path) => this.Write(path, File.ReadAllBytes(Fixture(fixture)));

		public string Write(string path, byte[] contents)
		{
			var fullPath = Path.Combine(this.Root, path);
			Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
			File.WriteAllBytes(fullPath, contents);
			return fullPath;
		}

		/// <summary>
		/// Gives each value as "group: name = value", or "name = value" when it has no group.
		/// </summary>
		public static IEnumerable<string> Show<T>(IEnumerable<IGameValue<T>> values)
			=> values.Select(v => (v.Group == null ? "" : v.Group.Name + ": ") + v.Name + " = " + v.Value);

		public void Dispose() => Directory.Delete(this.Root, true);
	}
}
