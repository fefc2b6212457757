using System;
using System.Collections.Generic;
using System.Linq;


namespace RpgMakerSaveEdit.Editing
{
    public class RpgItems
    {
        private RpgItems(IDictionary<int, int> dictionary, GameValueGrouping group, string[] names)
        {
            Dictionary = dictionary;
            Group = group;
            Names = names;
        }

        private IDictionary<int, int> Dictionary { get; }
        private GameValueGrouping Group { get; }
        private string[] Names { get; }

        /// <summary>
        /// Yields one proxy per named id and skips unnamed slots. idOffset only shifts the label:
        /// with offset 1, index 0 is shown as "1: name" but still edits key 0.
        /// </summary>
        public IEnumerable<IGameValue<int>> GetModel(int idOffset)
        {
            for (var i = 0; i < Names.Length; i++)
            {
                var name = Names[i];

                DictionaryValueProxy<int> proxy;
                if (!string.IsNullOrEmpty(name)
                    && DictionaryValueProxy.TryCreate<int, int, int>(idOffset + i + ": " + name, i, Dictionary, out proxy))
                {
                    proxy.Group = Group;
                    yield return proxy;
                }
            }
        }

        /// <summary>
        /// Exports the current set of values as a mapping between ID and value.
        /// </summary>
        /// <remarks>
        /// Zero-valued items are dropped.
        /// </remarks>
        public IEnumerable<KeyValuePair<int, int>> Export()
        {
            // This also drops negative counts entered through a proxy.
            return Dictionary.Where(kv => kv.Value > 0);
        }

        public static RpgItems Create(
            IEnumerable<KeyValuePair<object, object>> countById, 
            GameValueGrouping group,
            string[] names)
        {
            // Build a set of all items we currently possess.
            var owned = new Dictionary<int, int>();
            foreach (var pair in countById)
            {
                // Convert.ToInt32 throws on values outside the int range. A repeated key keeps its
                // last count.
                var key = Convert.ToInt32(pair.Key);
                var value = Convert.ToInt32(pair.Value);
                owned[key] = value;
            }

            // Fill the set so that we get all items in the list.
            for (var id = 0; id < names.Length; id++)
            {
                // Padding gives every named id a key, so the TryCreate lookup in GetModel succeeds
                // for each name. Ids past names.Length are kept but never shown.
                if (!owned.ContainsKey(id))
                {
                    owned[id] = 0;
                }
            }

            return new RpgItems(owned, group, names);
        }
    }
}
