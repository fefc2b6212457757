/*
 * Finds editable values in a parsed Ruby-marshal graph by searching for objects with given class
 * names, and wraps them as named proxies. GetMappings gathers gold and actor stats for the party
 * list. Switches, variables and items are mapped separately, with display names read from the
 * game's System and item data files. The search is depth-first through objects, arrays, hash
 * values and plain object arrays, so results come in the order they appear in the graph.
 */
using RpgMakerSaveEdit.Editing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RpgMakerSaveEdit.Vx
{
	public class VxMapper
	{
		public static List<RbIntegerProxy> GetMappings(params object[] graph)
		{
			var mappings = new List<RbIntegerProxy>();
			GetParty(graph, mappings);
			GetActors(graph, mappings);
			return mappings;
		}

		public static string[] GetSwitchNames(object graph)
			=> GetSystemNames(graph, "@switches");

		public static string[] GetVariableNames(object graph)
			=> GetSystemNames(graph, "@variables");

		public static Tuple<RbArray, IReadOnlyList<IGameValue<bool>>> GetSwitches(object[] graph, params string[] switchNames)
		{
			// Only the first Game_Switches object found is used.
			var switchArray = FindAll("Game_Switches", graph).FirstOrDefault();

			if (switchArray == null || !switchArray.TryGetMember("@data", out RbArray data))
				throw new InvalidOperationException("Can't find switches in save file!");

			var switchValues = data.Value;
			// RpgSwitches.Create may replace the array through ref, so the result is stored back
			// into the RbArray that Save patches.
			var switches = RpgSwitches.Create(ref switchValues, 0, switchNames);
			data.Value = switchValues;
			return new Tuple<RbArray, IReadOnlyList<IGameValue<bool>>>(data, switches);
		}

		public static IReadOnlyList<RbIntegerProxy> GetVariables(object[] graph, params string[] variableNames)
		{
			var mappings = new List<RbIntegerProxy>();
			var gameVariables = FindAll("Game_Variables", graph).FirstOrDefault();
			if (gameVariables != null && gameVariables.TryGetMember<RbArray>("@data", out var data))
			{
				// Stops at the shorter of the name list and the data array. Entries with no name
				// or a non-integer value are skipped, and each label puts the index first, as in
				// 3: Gold.
				for (int i = 0; i < variableNames.Length && i < data.Length; i++)
				{
					var variableName = variableNames[i];
					if (!string.IsNullOrEmpty(variableName) && data[i] is RbInteger integer)
					{
						mappings.Add(new RbIntegerProxy($"{i}: {variableName}", integer));

					}
				}
			}

			return mappings;
		}

		public static string[] GetItemNames(object[] graph)
		{
			// An item data file is read as an array first. Entries that are not objects, or that
			// have no string name, stay null so every name keeps its array index.
			var items = (RbArray)graph[0];
			var result = new string[items.Length];
			for (int i = 0; i < items.Length; i++)
			{
				var item = items[i] as RbObject;
				if (item != null && item.TryGetString("@name", out var name))
				{
					result[i] = name;
				}
			}

			return result;
		}

		public static Tuple<IReadOnlyList<IGameValue<int>>, ICollection<PatchableItems>> GetItems(object[] graph, string[] itemNames, string[] weaponNames, string[] armorNames)
		{
			// First() throws when there is no party. GetItems in RbSavedGame catches it, logs it and
			// adds its message to the errors.
			var gameParty = FindAll("Game_Party", graph).First();
			var items = GetItems(gameParty, new GameValueGrouping("Items"), itemNames, "@items");
			var weapons = GetItems(gameParty, new GameValueGrouping("Weapons"), weaponNames, "@weapons");
			var armors = GetItems(gameParty, new GameValueGrouping("Armors"), armorNames, "@armors");

			var itemsList = new List<IGameValue<int>>();
			// Flattens the three groups in the order items, weapons, armors.
			itemsList.AddRange(items.Item1.GetModel(0));
			itemsList.AddRange(weapons.Item1.GetModel(0));
			itemsList.AddRange(armors.Item1.GetModel(0));

			ICollection<PatchableItems> saveInfo = new[] { items.Item2, weapons.Item2, armors.Item2 };

			return Tuple.Create<IReadOnlyList<IGameValue<int>>, ICollection<PatchableItems>>(itemsList, saveInfo);
		}

		private static Tuple<RpgItems, PatchableItems> GetItems(RbObject party, GameValueGrouping group, string[] itemNames, string member)
		{
			if (!party.TryGetMember(member, out RbHash items))
				throw new InvalidOperationException("Could not find " + member + " in party.");

			var kvps = new List<KeyValuePair<object, object>>();
			foreach (var kvp in items.KeyValuePairs)
			{
				// Only integer-to-integer pairs are kept, unwrapped to plain ints; any other pair
				// is dropped.
				if (kvp.Key is RbInteger k && kvp.Value is RbInteger v)
				{
					kvps.Add(new KeyValuePair<object, object>(k.Value, v.Value));
				}
			}

			var rpgItems = RpgItems.Create(kvps, group, itemNames);

			// The patch is placed at the member's offset in the file and carries the RpgItems
			// model whose exported pairs RbWriter writes.
			return Tuple.Create(rpgItems, new PatchableItems(party.GetMemberOffset(member), rpgItems));
		}

		private static string[] GetSystemNames(object graph, string key)
		{
			var system = FindAll("RPG::System", graph).FirstOrDefault();
			// A missing System object or key returns null, not an empty array.
			var rawNames = (system?[key] as RbArray)?.Value;
			if (rawNames == null)
				return null;

			var names = new string[rawNames.Length];
			for (int i = 0; i < rawNames.Length; i++)
			{
				// Names are raw bytes decoded as UTF-8; empty or non-byte entries stay null.
				if (rawNames[i] is byte[] rawName && rawName.Length != 0)
				{
					names[i] = Encoding.Utf8.GetString(rawName);
				}
			}

			return names;
		}

		private static void GetParty(object[] graph, List<RbIntegerProxy> mappings)
		{
			var grouping = new GameValueGrouping("Party");

			var gameParties = FindAll("Game_Party", graph);
			foreach (var party in gameParties)
			{
				// Every Game_Party found adds a Gold entry when its gold is an integer.
				if (party["@gold"] is RbInteger gold)
				{
					mappings.Add(new RbIntegerProxy("Gold", grouping, gold));
				}
			}
		}

		private static void GetActors(object[] graph, List<RbIntegerProxy> mappings)
		{
			var actorArrays = FindAll("Game_Actors", graph);
			// Actors are first looked for only inside Game_Actors containers; if none are found
			// there, the whole graph is searched.
			var actors = FindAll("Game_Actor", actorArrays.ToArray());
			if (actors.Count == 0)
			{
				actors = FindAll("Game_Actor", graph);
			}

			foreach (var actor in actors)
			{
				// Actors without a string name are skipped, and bonus stats are read only for
				// actors that also have an exp member.
				if (actor.TryGetString("@name", out var name))
				{
					var grouping = new GameValueGrouping(name);

					if (actor.TryGetMember<object>("@exp", out var xp))
					{
						if (xp is RbInteger xpInteger)
						{
							mappings.Add(new RbIntegerProxy("XP", grouping, xpInteger));
						}
						else if (xp is RbHash xpHash)
						{
							// A hash of exp values gives one entry per integer value, labelled
							// with that pair's key.
							foreach (var kvp in xpHash.KeyValuePairs)
							{
								if (kvp.Value is RbInteger kvpInt)
								{
									mappings.Add(new RbIntegerProxy($"Class {kvp.Key} XP", grouping, kvpInt));
								}
							}
						}

						GetBonusStats(mappings, actor, grouping);
					}
				}
			}
		}

		/// <summary>
		/// Separate bonus fields by member name; the mp and sp forms share the Bonus MP label.
		/// </summary>
		private static readonly Dictionary<string, string> VxBonusStatMappings = new Dictionary<string, string>()
		{
			["@maxhp_plus"] = "Bonus HP",
			["@maxmp_plus"] = "Bonus MP",
			["@maxsp_plus"] = "Bonus MP",
			["@atk_plus"] = "Bonus ATK",
			["@def_plus"] = "Bonus DEF",
			["@spi_plus"] = "Bonus SPI",
			["@agi_plus"] = "Bonus AGI",
			["@dex_plus"] = "Bonus DEX",
			["@str_plus"] = "Bonus STR",
			["@int_plus"] = "Bonus INT"
		};

		private static void GetBonusStats(List<RbIntegerProxy> mappings, RbObject character, GameValueGrouping characterGroup)
		{
			// The parameter array is used only when its length equals RpgStats.Names, so each
			// index pairs with a name.
			if (character.TryGetMember("@param_plus", out RbArray stats) && stats.Length == RpgStats.Names.Length)
			{
				for (int i = 0; i < stats.Length; i++)
				{
					if (stats[i] is RbInteger stat)
					{
						var name = RpgStats.Names[i];
						mappings.Add(new RbIntegerProxy("Bonus " + name, characterGroup, stat));
					}
				}
			}

			foreach (var kvp in VxBonusStatMappings)
			{
				// Each of these fields found as an integer adds its own entry, in addition to any
				// from the array.
				if (character.TryGetMember(kvp.Key, out RbInteger stat))
				{
					mappings.Add(new RbIntegerProxy(kvp.Value, characterGroup, stat));
				}
			}
		}

		private static IReadOnlyCollection<RbObject> FindAll(string className, object graph)
		{
			var results = new List<RbObject>();

			// An object is added before its members are searched, so an outer match comes before
			// matches nested inside it; hash keys are not searched.
			void Search(object o)
			{
				if (o is RbObject rbo)
				{
					if (rbo.ClassName == className)
					{
						results.Add(rbo);
					}

					foreach (var item in rbo)
					{
						Search(item);
					}
				}
				else if (o is RbArray rba)
				{
					Search(rba.Value);
				}
				else if (o is RbHash rbh)
				{
					foreach (var item in rbh.KeyValuePairs)
					{
						Search(item.Value);
					}
				}
				else if (o is object[] array)
				{
					foreach (var item in array)
					{
						Search(item);
					}
				}
			}

			Search(graph);

			return results;
		}
	}
}
