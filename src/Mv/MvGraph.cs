using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RpgMakerSaveEdit.Editing;

namespace RpgMakerSaveEdit.Mv
{
	/// <summary>
	/// The save's JSON graph, with objects as Dictionary&lt;string, object&gt; and arrays as object[].
	/// An array member may be wrapped as {"@c": id, "@a": [...]}, and keys that start with "@"
	/// are no ids.
	/// </summary>
	public class MvGraph
	{
		private readonly object root;

		private readonly List<Action> itemExports = new List<Action>();

		public MvGraph(object root)
		{
			this.root = root;
		}

		/// <summary>
		/// Writes the item counts edited since GetItems back into the graph before handing it out.
		/// </summary>
		public object Root
		{
			get
			{
				this.itemExports.ForEach(export => export());
				return this.root;
			}
		}

		private Dictionary<string, object> GetRootMember(string key) => (Dictionary<string, object>)((Dictionary<string, object>)this.root)[key];

		public IReadOnlyList<IGameValue<int>> GetParty()
		{
			var values = new List<IGameValue<int>>();
			var party = this.GetRootMember("party");
			AddValue(values, "Gold", new GameValueGrouping("Party"), "_gold", party);

			var actors = GetArray(this.GetRootMember("actors"), "_data");
			foreach (var actor in actors.OfType<Dictionary<string, object>>())
			{
				// As for the Ruby saves, bonus stats are read only for actors that have XP.
				if (actor.TryGetValueOfType("_name", out string name)
					&& actor.TryGetValueOfType("_exp", out Dictionary<string, object> xpByClass))
				{
					var grouping = new GameValueGrouping(name);
					foreach (var classId in xpByClass.Keys.Where(IsId))
					{
						AddValue(values, $"Class {classId} XP", grouping, classId, xpByClass);
					}

					var stats = GetArray(actor, "_paramPlus");
					if (stats?.Length == RpgStats.Names.Length)
					{
						for (var i = 0; i < stats.Length; i++)
						{
							if (ArrayValueProxy<int>.TryCreate("Bonus " + RpgStats.Names[i], i, stats, out var stat))
							{
								stat.Group = grouping;
								values.Add(stat);
							}
						}
					}
				}
			}

			return values;
		}

		public GameVariables GetVariables(string[] switchNames, string[] variableNames)
		{
			var switchesKey = "_data";
			var switchesHolder = Unwrap(this.GetRootMember("switches"), ref switchesKey);
			var switchValues = (object[])switchesHolder[switchesKey];
			var switches = RpgSwitches.Create(ref switchValues, 0, switchNames);
			// The array may have grown to hold every named switch.
			switchesHolder[switchesKey] = switchValues;

			var variables = new List<IGameValue<int>>();
			var variableValues = GetArray(this.GetRootMember("variables"), "_data");
			for (var i = 0; i < variableNames.Length; i++)
			{
				// Unnamed variables, and those that hold no integer, are left out.
				if (!string.IsNullOrEmpty(variableNames[i])
					&& ArrayValueProxy<int>.TryCreate($"{i}: {variableNames[i]}", i, variableValues, out var variable))
				{
					variables.Add(variable);
				}
			}

			return new GameVariables(switches, variables);
		}

		public IReadOnlyList<IGameValue<int>> GetItems(string[] itemNames, string[] weaponNames, string[] armorNames)
		{
			var party = this.GetRootMember("party");
			var items = new List<IGameValue<int>>();
			items.AddRange(this.GetItems(party, "_items", new GameValueGrouping("Items"), itemNames));
			items.AddRange(this.GetItems(party, "_weapons", new GameValueGrouping("Weapons"), weaponNames));
			items.AddRange(this.GetItems(party, "_armors", new GameValueGrouping("Armors"), armorNames));
			return items;
		}

		private IEnumerable<IGameValue<int>> GetItems(Dictionary<string, object> party, string member, GameValueGrouping group, string[] names)
		{
			var counts = (Dictionary<string, object>)party[member];
			var rpgItems = RpgItems.Create(
				counts.Where(kv => IsId(kv.Key)).Select(kv => new KeyValuePair<object, object>(kv.Key, kv.Value)),
				group,
				names);
			this.itemExports.Add(() => Export(rpgItems, counts));
			return rpgItems.GetModel(0);
		}

		/// <summary>
		/// Ids that are still owned keep their places and the others are dropped, as the game drops
		/// them; new ids come last.
		/// </summary>
		private static void Export(RpgItems rpgItems, Dictionary<string, object> counts)
		{
			var exported = rpgItems.Export().ToDictionary(kv => kv.Key.ToString(CultureInfo.InvariantCulture), kv => kv.Value);
			var kept = counts.Where(kv => !IsId(kv.Key) || exported.ContainsKey(kv.Key)).ToList();
			counts.Clear();
			kept.ForEach(kv => counts.Add(kv.Key, kv.Value));
			foreach (var kv in exported)
			{
				counts[kv.Key] = kv.Value;
			}
		}

		private static void AddValue(List<IGameValue<int>> values, string name, GameValueGrouping group, string key, Dictionary<string, object> holder)
		{
			if (DictionaryValueProxy.TryCreate<string, int, object>(name, key, holder, out var proxy))
			{
				proxy.Group = group;
				values.Add(proxy);
			}
		}

		private static object[] GetArray(Dictionary<string, object> owner, string key)
		{
			var holder = Unwrap(owner, ref key);
			return holder.TryGetValueOfType(key, out object[] array) ? array : null;
		}

		/// <summary>
		/// Gives the object that holds the member's array, and its key there: the wrapper's "@a" if
		/// the member is wrapped.
		/// </summary>
		private static Dictionary<string, object> Unwrap(Dictionary<string, object> owner, ref string key)
		{
			if (owner.TryGetValueOfType(key, out Dictionary<string, object> wrapper) && wrapper.ContainsKey("@a"))
			{
				key = "@a";
				return wrapper;
			}

			return owner;
		}

		private static bool IsId(string key) => !key.StartsWith("@", StringComparison.Ordinal);
	}
}
