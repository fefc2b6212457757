/*
 * Holds one loaded Ruby-marshal save: the parsed object graph, a private copy of the file's bytes,
 * and the list of values that Save patches back in. Subclasses give the data file names and pick
 * the data directory, which is either the game folder or an archive read through it. Party values
 * come in through the constructor. Switches, variables and items are mapped on demand from the
 * graph, using names read from the game's data files, and these calls add their patchable values
 * to the shared list. Save rebuilds the whole file from the copied bytes with every registered
 * value spliced in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RpgMakerSaveEdit.Editing;

namespace RpgMakerSaveEdit.Vx
{
	public abstract class RbSavedGame : SavedGame
	{
		private readonly IReadOnlyList<IGameValue<int>> values;

		protected abstract string SystemFilePath { get; }

		protected abstract string ItemsFilePath { get; }

		protected abstract string WeaponsFilePath { get; }

		protected abstract string ArmorsFilePath { get; }

		protected RbSavedGame(
			IFile file,
			object[] graph,
			Stream originalBytes,
			IReadOnlyList<RbIntegerProxy> mappings)
			: base(file)
		{
			// Every party value is registered for patching right away, so Save writes them even
			// when nothing else has been mapped.
			this.Proxies.AddRange(mappings.Select(m => m.ProxiedValue));
			this.values = mappings.ToList();
			this.Graph = graph;
			// The stream is rewound and copied because the Create methods dispose it after
			// construction; Save patches from this copy, not from the file on disk.
			this.OriginalBytes = new MemoryStream();
			originalBytes.Position = 0;
			originalBytes.CopyTo(this.OriginalBytes);
		}

		public override bool CanEditVariables
		{
			get
			{
				// Any failure while locating the game folder or opening an archive counts as not
				// editable instead of propagating.
				try
				{
					var gameDirectory = this.GetGameDirectory();
					var dataDirectory = GetDataDirectory(gameDirectory);
					return dataDirectory.GetFile(this.SystemFilePath) != null;
				}
				catch
				{
					return false;
				}
			}
		}

		public override IReadOnlyList<IGameValue<int>> GetParty() => this.values;

		/// <summary>
		/// Shared list of values that Save splices into the bytes; the code here only ever adds to
		/// it.
		/// </summary>
		private List<IPatchableRbValue> Proxies { get; } = new List<IPatchableRbValue>();

		protected object[] Graph { get; }

		private MemoryStream OriginalBytes { get; }

		protected abstract IDirectory GetDataDirectory(IDirectory gameDirectory);

		public override void Save()
		{
			this.OriginalBytes.Position = 0;
			// Patch builds a new array from the untouched copy, so each save re-applies all
			// current values to the original bytes.
			var patched = RbWriter.Patch(this.OriginalBytes, this.Proxies.ToArray());

			using (var fileStream = File.OpenReadWrite())
			{
				fileStream.Position = 0;
				// The file is truncated first, so a patched result shorter than the old file
				// leaves no trailing old bytes.
				fileStream.SetLength(0);
				fileStream.Write(patched, 0, patched.Length);
			}
		}

		public override GameVariables GetVariables()
		{
			var gameDirectory = GetGameDirectory();
			var dataDirectory = GetDataDirectory(gameDirectory);
			var data = ReadGameData(dataDirectory.GetFile(this.SystemFilePath));
			var switchNames = VxMapper.GetSwitchNames(data);
			var variableNames = VxMapper.GetVariableNames(data);
			var switches = VxMapper.GetSwitches(this.Graph, switchNames);
			var variables = VxMapper.GetVariables(this.Graph, variableNames);

			// Registers the switch array and the variables so that the next Save writes them. A
			// repeated call maps the same values, which are registered already.
			if (!this.Proxies.Contains(switches.Item1))
			{
				this.Proxies.Add(switches.Item1);
				this.Proxies.AddRange(variables.Select(v => v.ProxiedValue));
			}

			return new GameVariables(switches.Item2, variables);
		}

		public override IReadOnlyList<IGameValue<int>> GetItems(IList<string> errorMessagesOut)
		{
			try
			{
				var gameDirectory = GetGameDirectory();
				var dataDirectory = GetDataDirectory(gameDirectory);

				// A missing data file yields an empty name list plus an error message instead of
				// an exception, so the other item kinds can still be listed.
				string[] getNames(string path)
				{
					var file = dataDirectory.GetFile(path);
					if (file != null)
					{
						return VxMapper.GetItemNames(ReadGameData(file) as object[]);
					}
					else
					{
						errorMessagesOut.Add("Unable to find " + path + ".");
					}

					return new string[0];
				}

				var itemNames = getNames(ItemsFilePath);
				var weaponNames = getNames(WeaponsFilePath);
				var armorNames = getNames(ArmorsFilePath);

				var itemsAndPatches = VxMapper.GetItems(this.Graph, itemNames, weaponNames, armorNames);
				// The three item-hash patches join the shared list so that the next Save rewrites
				// them.
				this.Proxies.AddRange(itemsAndPatches.Item2);
				return itemsAndPatches.Item1;
			}
			catch (Exception ex)
			{
				Log.LogException(ex);
				errorMessagesOut.Add(ex.Message);
			}

			return new IGameValue<int>[0];
		}

		private static object ReadGameData(IFile file)
		{
			using (var stream = file.OpenRead())
			{
				var reader = new RbReader(stream);
				return reader.ReadFile();
			}
		}

		private IDirectory GetGameDirectory()
		{
			// A save inside a folder named save, in any case, belongs to the game in that folder's
			// parent; otherwise the save's own folder is treated as the game folder.
			var parent = this.File.Directory;
			if ("save".Equals(parent.Name, StringComparison.OrdinalIgnoreCase))
			{
				return parent.Directory;
			}

			return parent;
		}
	}
}
