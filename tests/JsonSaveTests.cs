/*
 * Each test copies fixtures into its own temporary GameFolder, opens the save through
 * GameFolder.Open, edits values through the returned proxies, saves, and compares the decoded file
 * with the fixture JSON after the expected text replacements. MV saves are decoded with
 * LZString.DecompressFromBase64 and MZ saves with DeflateUtil.DecompressZlib. Which data files a
 * test lays out decides which names appear, which errors are reported and whether variables can be
 * edited.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RpgMakerSaveEdit.Mv;
using Xunit;

namespace RpgMakerSaveEdit.Tests
{
	/// <summary>
	/// The .rpgsave and .rmmzsave saves, on fixtures from make_json_fixtures.js, which uses the
	/// npm package lz-string and zlib as the game does.
	/// </summary>
	public sealed class JsonSaveTests : IDisposable
	{
		private static readonly string[] DataFiles = { "System.json", "Items.json", "Weapons.json", "Armors.json" };

		/// <summary>
		/// xUnit creates a new instance for each test, so every test gets a fresh folder, which
		/// Dispose deletes.
		/// </summary>
		private readonly GameFolder game = new GameFolder();

		public void Dispose() => this.game.Dispose();

		/// <summary>
		/// The plain JSON that the MV fixture holds; the tests expect the saved file to decode to
		/// it with only the edited values changed.
		/// </summary>
		private static string Json => File.ReadAllText(GameFolder.Fixture("json/file1.json"));

		/// <summary>
		/// Lays out a deployed MV game: www/save/file1.rpgsave and the named files in www/data.
		/// </summary>
		private string AddMvGame(string save, params string[] dataFiles)
		{
			foreach (var dataFile in dataFiles)
			{
				this.game.Add("json/data/" + dataFile, "www/data/" + dataFile);
			}
			return this.game.Add("json/" + save, "www/save/file1.rpgsave");
		}

		private static string ReadSavedJson(string path) => LZString.DecompressFromBase64(File.ReadAllText(path));

		[Fact]
		public void PartyIsListedAndAnEditIsSavedWithTheRestOfTheJsonAsItWas()
		{
			var path = this.AddMvGame("file1.rpgsave", DataFiles);
			var saved = GameFolder.Open(path);

			var party = saved.GetParty();

			Assert.Equal(
				new[]
				{
					"Party: Gold = 1200", "ハロルド: Class 1 XP = 1200", "ハロルド: Bonus HP = 0", "ハロルド: Bonus MP = 0",
					"ハロルド: Bonus ATK = 15", "ハロルド: Bonus DEF = 0", "ハロルド: Bonus MAT = 0", "ハロルド: Bonus MDF = 0",
					"ハロルド: Bonus AGI = 0", "ハロルド: Bonus LUK = 0",
				},
				GameFolder.Show(party));
			// Index 0 is Gold and index 4 is Bonus ATK in the list above, so the only changes
			// expected are "_gold" and the 15 in "_paramPlus".
			party[0].Value = 5000;
			party[4].Value = 20;
			saved.Save();

			Assert.Equal(
				Json.Replace("\"_gold\":1200", "\"_gold\":5000").Replace("[0,0,15,", "[0,0,20,"),
				ReadSavedJson(path));
			// Reopening checks that the written LZString text reads back.
			Assert.Equal(5000, GameFolder.Open(path).GetParty()[0].Value);
		}

		[Fact]
		public void ItemsAreNamedFromDataFilesAndEditedCountsAreSavedInTheGraph()
		{
			var path = this.AddMvGame("file1.rpgsave", "Items.json", "Weapons.json");
			var saved = GameFolder.Open(path);
			var errors = new List<string>();

			var items = saved.GetItems(errors);

			// Without System.json, HasSystemData is false.
			Assert.False(saved.CanEditVariables);
			Assert.Equal(new[] { @"Unable to find data\Armors.json." }, errors);
			Assert.Equal(
				new[] { "Items: 1: Potion = 3", "Items: 2: Magic Water = 1", "Items: 3: Ether = 0", "Weapons: 1: Sword = 1" },
				GameFolder.Show(items));
			// Setting Potion to 0 drops key "1", Magic Water keeps its place as 5, and Ether, at 0
			// before, appears as a new key "3".
			items[0].Value = 0;
			items[1].Value = 5;
			items[2].Value = 2;
			saved.Save();

			// A count dropped to 0 leaves the object, as in the game; a new one comes after "@c".
			Assert.Equal(
				Json.Replace("\"_items\":{\"1\":3,\"2\":1,\"@c\":11}", "\"_items\":{\"2\":5,\"@c\":11,\"3\":2}"),
				ReadSavedJson(path));
		}

		[Fact]
		public void SwitchesAndVariablesAreNamedFromSystemJsonAndEditsAreSaved()
		{
			var path = this.AddMvGame("file1.rpgsave", "System.json");
			var saved = GameFolder.Open(path);
			Assert.True(saved.CanEditVariables);

			var variables = saved.GetVariables();

			// The switches are wrapped in "@a" and fewer than the names; the variables are plain.
			Assert.Equal(new[] { "1: Door open = True", "3: Bridge down = False" }, GameFolder.Show(variables.Switches));
			Assert.Equal(new[] { "1: Steps = 150", "2: Coins = 7" }, GameFolder.Show(variables.Variables));
			// Switches[1] is switch 3, Bridge down, beyond the two slots of the saved array, so
			// "@a" grows to four entries.
			variables.Switches[1].Value = true;
			variables.Variables[1].Value = 1000;
			saved.Save();

			Assert.Equal(
				Json.Replace("\"@a\":[null,true]", "\"@a\":[null,true,null,true]").Replace("[null,150,7]", "[null,150,1000]"),
				ReadSavedJson(path));
		}

		[Fact]
		public void MarkedDeflateSaveOpensAndIsSavedAsTheGameWritesLZString()
		{
			// No data files are laid out; the test only needs the gold value and the saved text.
			var path = this.AddMvGame("file1-marked.rpgsave");
			var saved = GameFolder.Open(path);
			Assert.Equal(1200, saved.GetParty()[0].Value);

			saved.Save();

			// Saving writes the same text as the plain LZString fixture, whichever form the save
			// was read in.
			Assert.Equal(File.ReadAllText(GameFolder.Fixture("json/file1.rpgsave")), File.ReadAllText(path));
		}

		[Fact]
		public void MzSaveOpensFromItsGameFolderAndIsSavedAsZlibWithItsChecksum()
		{
			// MZ keeps data and save side by side, with no www folder.
			foreach (var dataFile in DataFiles)
			{
				this.game.Add("json/data/" + dataFile, "data/" + dataFile);
			}
			var path = this.game.Add("json/file1.rmmzsave", "save/file1.rmmzsave");
			// The decoded JSON before editing is kept so that the expected JSON can be built from
			// it.
			var mzJson = DeflateUtil.DecompressZlib(File.ReadAllText(path));
			var saved = GameFolder.Open(path);
			var errors = new List<string>();

			Assert.Equal("Items: 1: Potion = 3", GameFolder.Show(saved.GetItems(errors)).First());
			var variables = saved.GetVariables().Variables;
			Assert.Equal(new[] { "1: Steps = 150", "2: Coins = 7" }, GameFolder.Show(variables));
			variables[1].Value = 1000;
			saved.Save();

			// Each character of the file stands for one byte of zlib data.
			var bytes = File.ReadAllText(path).Select(c => (byte)c).ToArray();
			// The two zlib header bytes, read as a big-endian 16-bit number, must be a multiple of
			// 31.
			Assert.Equal(0, (bytes[0] * 256 + bytes[1]) % 31);
			var json = DeflateUtil.DecompressZlib(File.ReadAllText(path));
			// The named switch that the save lacked is written as false, as for MV.
			Assert.Equal(mzJson.Replace("[null,true]", "[null,true,null,false]").Replace("[null,150,7]", "[null,150,1000]"), json);
			// Adler-32 of the UTF-8 JSON, with modulus 65521; zlib stores it big-endian in the
			// last four bytes.
			uint a = 1, b = 0;
			foreach (var value in Encoding.Utf8.GetBytes(json))
			{
				a = (a + value) % 65521;
				b = (b + a) % 65521;
			}
			Assert.Equal((b << 16) | a, (uint)bytes[bytes.Length - 4] << 24 | (uint)bytes[bytes.Length - 3] << 16 | (uint)bytes[bytes.Length - 2] << 8 | bytes[bytes.Length - 1]);
			Assert.Equal(1000, GameFolder.Open(path).GetVariables().Variables[1].Value);
		}
	}
}
