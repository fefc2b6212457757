using System.Collections.Generic;
using RpgMakerSaveEdit.Editing;

namespace RpgMakerSaveEdit.Mv
{
	/// <summary>
	/// Base for the JSON saves. The proxies edit Graph in place, and Save writes Graph.Root.
	/// </summary>
	public abstract class JsonSavedGame : SavedGame
	{
		protected JsonSavedGame(IFile file, MvGraph graph, MvSystem system)
			: base(file)
		{
			this.Graph = graph;
			this.System = system;
		}

		public override bool CanEditVariables => this.System.HasSystemData;

		protected MvGraph Graph { get; }

		private MvSystem System { get; }

		public override IReadOnlyList<IGameValue<int>> GetParty() => this.Graph.GetParty();

		public override GameVariables GetVariables()
		{
			return this.Graph.GetVariables(this.System.SwitchNames, this.System.VariableNames);
		}

		public override IReadOnlyList<IGameValue<int>> GetItems(IList<string> errorMessagesOut)
		{
			// A missing data file adds a message and gives no names; its counts are still kept.
			string[] getNames(string path)
			{
				var names = this.System.GetItemNames(path);
				if (names == null)
				{
					errorMessagesOut.Add("Unable to find " + path + ".");
				}

				return names ?? new string[0];
			}

			return this.Graph.GetItems(getNames(@"data\Items.json"), getNames(@"data\Weapons.json"), getNames(@"data\Armors.json"));
		}
	}
}
