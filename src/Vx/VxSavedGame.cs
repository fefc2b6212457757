/*
 * Save type whose data files use the rvdata names and whose graph is kept as parsed, with nothing
 * removed. Create parses and maps the save while its stream is open. The base constructor copies
 * the bytes before the using block disposes the stream. Data files come from Game.rgss2a through
 * VxArchive when that archive is in the game folder, otherwise directly from the folder.
 */
using System.Collections.Generic;
using System.IO;
using RpgMakerSaveEdit.Editing;

namespace RpgMakerSaveEdit.Vx
{
	public class VxSavedGame : RbSavedGame
	{
		public VxSavedGame(IFile file, object[] graph, Stream originalBytes, IReadOnlyList<RbIntegerProxy> mappings)
			: base(file, graph, originalBytes, mappings)
		{
		}

		protected override string SystemFilePath => @"Data\System.rvdata";

		protected override string ItemsFilePath => @"Data\Items.rvdata";

		protected override string WeaponsFilePath => @"Data\Weapons.rvdata";

		protected override string ArmorsFilePath => @"Data\Armors.rvdata";

		public static VxSavedGame Create(IFile file)
		{
			using (var fileStream = file.OpenReadWrite())
			{
				var graph = Read(fileStream);
				var mappings = VxMapper.GetMappings(graph);
				return new VxSavedGame(file, graph, fileStream, mappings);
			}
		}

		protected static object[] Read(Stream stream)
		{
			stream.Position = 0;
			return new RbReader(stream).ReadFile();
		}

		protected override IDirectory GetDataDirectory(IDirectory gameDirectory)
		{
			var archiveFile = gameDirectory.GetFile("Game.rgss2a");
			if (archiveFile == null)
			{
				return gameDirectory;
			}

			return new VxArchive(archiveFile);
		}
	}
}
