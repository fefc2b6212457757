/*
 * Save type for rxdata data files, read like VxSavedGame with the graph kept as parsed. Create
 * maps the save while the stream is open, and the base constructor copies its bytes before the
 * stream is disposed. When Game.rgssad is in the game folder, data files are read from it through
 * VxArchive; otherwise they come directly from the folder.
 */
using System.Collections.Generic;
using System.IO;

namespace RpgMakerSaveEdit.Vx
{
	public class XpSavedGame : RbSavedGame
	{
		public XpSavedGame(IFile file, object[] graph, Stream originalBytes, IReadOnlyList<RbIntegerProxy> mappings)
			: base(file, graph, originalBytes, mappings)
		{
		}

		protected override string SystemFilePath => @"Data\System.rxdata";

		protected override string ItemsFilePath => @"Data\Items.rxdata";

		protected override string WeaponsFilePath => @"Data\Weapons.rxdata";

		protected override string ArmorsFilePath => @"Data\Armors.rxdata";

		public static XpSavedGame Create(IFile file)
		{
			using (var fileStream = file.OpenReadWrite())
			{
				var graph = Read(fileStream);
				var mappings = VxMapper.GetMappings(graph);
				return new XpSavedGame(file, graph, fileStream, mappings);
			}
		}

		protected static object[] Read(Stream stream)
		{
			stream.Position = 0;
			return new RbReader(stream).ReadFile();
		}

		protected override IDirectory GetDataDirectory(IDirectory gameDirectory)
		{
			var archiveFile = gameDirectory.GetFile("Game.rgssad");
			if (archiveFile == null)
			{
				return gameDirectory;
			}

			return new VxArchive(archiveFile);
		}
	}
}
