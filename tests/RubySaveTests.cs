/*
 * Each test copies Ruby save fixtures into a temporary GameFolder, opens the save as the app does,
 * and checks the listed values. After saving, a test checks that only the edited value's bytes
 * changed, that an unedited save keeps every byte, or that reopening shows the edits. Item names
 * come either from the Data folder or from archives that MakeVxArchive and MakeVxAceArchive build
 * in memory from the fixture data. The last test checks that an unknown extension is refused.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RpgMakerSaveEdit.Vx;
using Xunit;

namespace RpgMakerSaveEdit.Tests
{
	/// <summary>
	/// The .rxdata, .rvdata and .rvdata2 saves, on fixtures from make_ruby_fixtures.rb.
	/// </summary>
	public sealed class RubySaveTests : IDisposable
	{
		private readonly GameFolder game = new GameFolder();

		public void Dispose() => this.game.Dispose();

		[Fact]
		public void PartyIsListedAndAnEditedValueIsPatchedIntoTheFile()
		{
			var path = this.game.Add("ace/save/Save01.rvdata2", "save/Save01.rvdata2");
			// The bytes before saving are kept, so the length and the positions of changed bytes
			// can be compared.
			var original = File.ReadAllBytes(path);
			var saved = GameFolder.Open(path);

			var party = saved.GetParty();
			Assert.Equal(
				new[]
				{
					"Party: Gold = 1500", "Eric: Class 1 XP = 1200", "Eric: Bonus HP = 0", "Eric: Bonus MP = 0",
					"Eric: Bonus ATK = 150", "Eric: Bonus DEF = 0", "Eric: Bonus MAT = 0", "Eric: Bonus MDF = 0",
					"Eric: Bonus AGI = 0", "Eric: Bonus LUK = 0",
				},
				GameFolder.Show(party));

			party[0].Value = 2000;
			saved.Save();

			Assert.Equal(2000, GameFolder.Open(path).GetParty()[0].Value);
			var patched = File.ReadAllBytes(path);
			Assert.Equal(original.Length, patched.Length);
			// StartPosition and EndPosition bound the gold value's bytes in the file; every
			// changed byte must lie within them, and the length must stay the same.
			var gold = ((RbIntegerProxy)party[0]).ProxiedValue;
			var changed = Enumerable.Range(0, original.Length).Where(i => original[i] != patched[i]).ToList();
			Assert.NotEmpty(changed);
			Assert.All(changed, i => Assert.InRange(i, gold.StartPosition, gold.EndPosition - 1));
		}

		[Fact]
		public void XpSaveWithoutDataKeepsItsBytesWhenSavedUnedited()
		{
			// No Data folder is laid out, so names for switches are unavailable and
			// CanEditVariables is false.
			var path = this.game.Add("xp/Save1.rxdata", "Save1.rxdata");
			var original = File.ReadAllBytes(path);
			var saved = GameFolder.Open(path);

			// @maxhp_plus is -16777217, which takes 4 bytes after a length of -4.
			Assert.Equal(
				new[]
				{
					"Party: Gold = 1500", "Aluxes: XP = 5000", "Aluxes: Bonus HP = -16777217", "Aluxes: Bonus MP = 0",
					"Aluxes: Bonus AGI = 0", "Aluxes: Bonus DEX = 0", "Aluxes: Bonus STR = 200", "Aluxes: Bonus INT = 0",
				},
				GameFolder.Show(saved.GetParty()));
			Assert.False(saved.CanEditVariables);

			saved.Save();

			// With no edits, saving reproduces the file byte for byte.
			Assert.Equal(original, File.ReadAllBytes(path));
		}

		[Fact]
		public void ItemsAreNamedFromDataFilesAndAnEditedCountIsSaved()
		{
			var path = this.game.Add("ace/save/Save01.rvdata2", "save/Save01.rvdata2");
			// Armors.rvdata2 is left out, so GetItems reports one error and lists no armor.
			this.game.Add("ace/Data/Items.rvdata2", "Data/Items.rvdata2");
			this.game.Add("ace/Data/Weapons.rvdata2", "Data/Weapons.rvdata2");
			var saved = GameFolder.Open(path);
			var errors = new List<string>();

			var items = saved.GetItems(errors);

			Assert.Equal(new[] { @"Unable to find Data\Armors.rvdata2." }, errors);
			Assert.Equal(new[] { "Items: 1: Potion = 3", "Items: 2: Hi-Potion = 1", "Weapons: 1: Hand Axe = 1" }, GameFolder.Show(items));
			// Unlike the JSON saves, a count set to 0 is still listed after reopening.
			items[0].Value = 0;
			items[1].Value = 12;
			saved.Save();

			// The armor that had no name is still owned.
			this.game.Add("ace/Data/Armors.rvdata2", "Data/Armors.rvdata2");
			Assert.Equal(
				new[] { "Items: 1: Potion = 0", "Items: 2: Hi-Potion = 12", "Weapons: 1: Hand Axe = 1", "Armors: 1: Casual Clothes = 1" },
				GameFolder.Show(GameFolder.Open(path).GetItems(errors)));
		}

		[Theory]
		[InlineData("vx/Save1.rvdata", "Save1.rvdata", "Game.rgss2a", "Items: 1: Potion = 2|Weapons: 1: Club = 1|Armors: 1: Leather Shield = 0")]
		[InlineData("ace/save/Save01.rvdata2", "save/Save01.rvdata2", "Game.rgss3a", "Items: 1: Potion = 3|Items: 2: Hi-Potion = 1|Weapons: 1: Hand Axe = 1|Armors: 1: Casual Clothes = 1")]
		public void ItemsAreNamedFromTheEncryptedArchive(string fixture, string path, string archive, string expected)
		{
			// Keys take the form "Data\Items.rvdata2", as the error at 820 shows; the fixture
			// folder is "vx" or "ace".
			var dataFiles = Directory.GetFiles(GameFolder.Fixture(fixture.Split('/')[0] + "/Data"))
				.ToDictionary(file => @"Data\" + Path.GetFileName(file), File.ReadAllBytes);
			// The data files exist only inside the archive, so an empty error list shows the names
			// were read from it.
			this.game.Write(archive, archive == "Game.rgss2a" ? MakeVxArchive(dataFiles) : MakeVxAceArchive(dataFiles));
			var saved = GameFolder.Open(this.game.Add(fixture, path));
			var errors = new List<string>();

			var items = saved.GetItems(errors);

			Assert.Empty(errors);
			Assert.Equal(expected.Split('|'), GameFolder.Show(items));
		}

		[Fact]
		public void SwitchesAndVariablesAreNamedFromSystemAndEditsAreSaved()
		{
			var path = this.game.Add("vx/Save1.rvdata", "Save1.rvdata");
			this.game.Add("vx/Data/System.rvdata", "Data/System.rvdata");
			var saved = GameFolder.Open(path);
			Assert.True(saved.CanEditVariables);

			var variables = saved.GetVariables();

			// The save holds fewer switches than System names; the array grows to hold them.
			Assert.Equal(new[] { "1: Door open = True", "3: Bridge down = False" }, GameFolder.Show(variables.Switches));
			Assert.Equal(new[] { "1: Steps = 150", "2: Coins = 7" }, GameFolder.Show(variables.Variables));
			variables.Switches[1].Value = true;
			variables.Variables[1].Value = 1000;
			// A second call maps the same values, and Save still patches each of them once.
			Assert.Equal(new[] { "1: Steps = 150", "2: Coins = 1000" }, GameFolder.Show(saved.GetVariables().Variables));
			saved.Save();

			var reread = GameFolder.Open(path).GetVariables();
			Assert.Equal(new[] { "1: Door open = True", "3: Bridge down = True" }, GameFolder.Show(reread.Switches));
			Assert.Equal(new[] { "1: Steps = 150", "2: Coins = 1000" }, GameFolder.Show(reread.Variables));
		}

		[Fact]
		public void AnotherFileTypeIsRefused()
		{
			// A zero-byte file is enough, since it is refused by its extension.
			var exception = Assert.Throws<NotSupportedException>(() => GameFolder.Open(this.game.Write("notes.txt", new byte[0])));

			Assert.Equal("Can't edit files of type .txt.", exception.Message);
		}

		/// <summary>
		/// Game.rgssad and Game.rgss2a: each name's length, the name and the size are xored with a
		/// key that advances after every int and name byte; the data is xored from the key reached.
		/// </summary>
		private static byte[] MakeVxArchive(Dictionary<string, byte[]> files)
		{
			// unchecked lets the hexadecimal literal become a negative int; nextKey returns the
			// current key and then sets it to key * 7 + 3.
			var key = unchecked((int)0xDEADCAFE);
			int nextKey()
			{
				var current = key;
				key = key * 7 + 3;
				return current;
			}

			using (var output = new MemoryStream())
			using (var writer = new BinaryWriter(output))
			{
				// The "RGSSAD" magic, a zero byte and version 1.
				writer.Write(Encoding.Ascii.GetBytes("RGSSAD\0\x01"));
				foreach (var file in files)
				{
					var name = Encoding.Utf8.GetBytes(file.Key);
					// Length, name and size each use fresh keys, one per int and one per name
					// byte, and a name byte uses the low byte of its key.
					writer.Write(name.Length ^ nextKey());
					writer.Write(name.Select(b => (byte)(b ^ (byte)nextKey())).ToArray());
					writer.Write(file.Value.Length ^ nextKey());
					var data = (byte[])file.Value.Clone();
					// The data starts from the key reached after the size; Clone leaves the
					// caller's arrays unchanged.
					CryptoUtil.XorBytes(data, key);
					writer.Write(data);
				}
				return output.ToArray();
			}
		}

		/// <summary>
		/// Game.rgss3a: a table of offset, size, data key and name, all xored with one key, and
		/// ended by a zero offset; each file's data is xored from its own key.
		/// </summary>
		private static byte[] MakeVxAceArchive(Dictionary<string, byte[]> files)
		{
			const int Seed = 5;
			// Key is 5 * 9 + 3 = 48, and the header stores only Seed.
			const int Key = Seed * 9 + 3;
			var keyBytes = BitConverter.GetBytes(Key);
			// The first data offset is the 8-byte magic plus the 4-byte seed, then 16 bytes and
			// the name for each entry, then the 4-byte end marker; one file named
			// "Data\Items.rvdata2" (18 characters) gives 12 + 34 + 4 = 50.
			var offset = 12 + files.Sum(file => 16 + file.Key.Length) + 4;

			using (var output = new MemoryStream())
			using (var writer = new BinaryWriter(output))
			{
				writer.Write(Encoding.Ascii.GetBytes("RGSSAD\0\x03"));
				writer.Write(Seed);
				// Data keys count up from 1000 in the dictionary's order; the second loop restarts
				// at 1000, so each file's data uses the key written in its entry.
				var fileKey = 1000;
				foreach (var file in files)
				{
					writer.Write(offset ^ Key);
					writer.Write(file.Value.Length ^ Key);
					writer.Write(fileKey++ ^ Key);
					writer.Write(file.Key.Length ^ Key);
					// Name bytes are xored with the four bytes BitConverter gives for Key, in
					// turn.
					writer.Write(Encoding.Ascii.GetBytes(file.Key).Select((b, i) => (byte)(b ^ keyBytes[i % 4])).ToArray());
					// The data is written in the same order after the table, so each file starts
					// where the previous one ends.
					offset += file.Value.Length;
				}
				// A zero offset, xored like the rest, ends the table.
				writer.Write(0 ^ Key);

				fileKey = 1000;
				foreach (var file in files)
				{
					var data = (byte[])file.Value.Clone();
					CryptoUtil.XorBytes(data, fileKey++);
					writer.Write(data);
				}
				return output.ToArray();
			}
		}
	}
}
