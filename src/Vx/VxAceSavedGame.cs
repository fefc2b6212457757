/*
 * Save type whose graph loses its leading object through VxAceMapper and whose data files use the
 * rvdata2 names. Create parses and maps the save while its stream is open. The base constructor
 * copies the bytes before the using block disposes the stream. Data files are read from
 * Game.rgss3a through VxAceArchive when that file exists in the game folder, otherwise directly
 * from the folder.
 */
using System.Collections.Generic;
using System.IO;

namespace RpgMakerSaveEdit.Vx
{
	public class VxAceSavedGame : RbSavedGame
	{
		public VxAceSavedGame(IFile file, object[] graph, Stream originalBytes, IReadOnlyList<RbIntegerProxy> mappings)
			: base(file, graph, originalBytes, mappings)
		{
		}

		protected override string SystemFilePath => @"Data\System.rvdata2";

		protected override string ItemsFilePath => @"Data\Items.rvdata2";

		protected override string WeaponsFilePath => @"Data\Weapons.rvdata2";

		protected override string ArmorsFilePath => @"Data\Armors.rvdata2";

		public static VxAceSavedGame Create(IFile file)
		{
			using (var fileStream = file.OpenReadWrite())
			{
				var graph = Read(fileStream);
				var mappings = VxMapper.GetMappings(graph);
				return new VxAceSavedGame(file, graph, fileStream, mappings);
			}
		}

		protected static object[] Read(Stream stream)
		{
			stream.Position = 0;
			return VxAceMapper.SkipHeader(new RbReader(stream).ReadFile());
		}

		protected override IDirectory GetDataDirectory(IDirectory gameDirectory)
		{
			var archiveFile = gameDirectory.GetFile("Game.rgss3a");
			if (archiveFile == null)
			{
				return gameDirectory;
			}

			return new VxAceArchive(archiveFile);
		}
	}
}
