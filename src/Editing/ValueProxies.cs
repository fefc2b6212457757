/*
 * Adapts slots of object arrays and entries of dictionaries to IGameValue, so a write through
 * Value lands directly in the save data. Each proxy keeps a reference to its array or dictionary
 * plus an index or key, and reads or writes that location on every access. The TryCreate factories
 * build a proxy only when the slot exists and already holds the requested type. RpgSwitches relies
 * on this after it seeds null slots with false.
 */
using System.Collections.Generic;


namespace RpgMakerSaveEdit.Editing
{
    /// <summary>
    /// Represents a value inside an array.
    /// </summary>
    public class ArrayValueProxy<TValue> : IGameValue<TValue>
    {
        public ArrayValueProxy(string name, int index, object[] array)
        {
            this.Name = name;
            this.Index = index;
            this.Array = array;
        }

        public string Name { get; private set; }
        public GameValueGrouping Group { get; set; }
        public TValue Value
        {
            // Casts on every read, so it throws if the slot is later replaced with an object that
            // is not a TValue.
            get { return (TValue)this.Array[this.Index]; }
            set { this.Array[this.Index] = value; }
        }

        private int Index { get; }
        private object[] Array { get; }

        public static bool TryCreate(
            string name,
            int index,
            object[] array,
            out ArrayValueProxy<TValue> proxy)
        {
            // The is test is false for null, so empty slots produce no proxy.
            if (index < array.Length && array[index] is TValue)
            {
                proxy = new ArrayValueProxy<TValue>(name, index, array);
                return true;
            }

            proxy = null;
            return false;
        }
    }

    public static class RpgSwitches
    {
        /// <summary>
        /// Creates a set of switches currently set to true in the array.
        /// If the array is too small for the switch names, it's automatically expanded.
        /// </summary>
        public static IReadOnlyList<IGameValue<bool>> Create(ref object[] switches, int idOffset, params string[] switchNames)
        {
            var result = new List<IGameValue<bool>>();

            // Ensure we have enough switches to go around, adding more if needed.
            if (switches.Length < switchNames.Length)
            {
                // Example: 3 stored switches and 5 names give a new 5-slot array whose slots 3 and
                // 4 are null. The caller's reference is replaced through ref, so the caller must
                // keep using the expanded array.
                var expanded = new object[switchNames.Length];
                System.Array.Copy(switches, expanded, switches.Length);
                switches = expanded;
            }

            // Any switch with a value that's representable as a bool is queued.
            var count = System.Math.Min(switchNames.Length, switches.Length);
            for (var i = 0; i < count; i++)
            {
                var name = switchNames[i];
                // Unnamed switches get no proxy, and their slots are left as found.
                if (string.IsNullOrEmpty(name))
                {
                    continue;
                }

                // A null slot would fail the bool test in TryCreate, so it is seeded with false to
                // make it editable.
                if (switches[i] == null)
                {
                    switches[i] = false;
                }

                ArrayValueProxy<bool> proxy;
                // Label example: idOffset 1 and i 0 give "1: name". A slot holding something other
                // than a bool keeps its value and is left out.
                if (ArrayValueProxy<bool>.TryCreate(
                        $"{i + idOffset}: {name}",
                        i,
                        switches,
                        out proxy))
                {
                    result.Add(proxy);
                }
            }

            return result;
        }
    }

    /// <summary>
    /// Pairs the switch and variable lists built for one save.
    /// </summary>
    public struct GameVariables
    {
        public IReadOnlyList<IGameValue<bool>> Switches;
        public IReadOnlyList<IGameValue<int>> Variables;

        public GameVariables(IReadOnlyList<IGameValue<bool>> switches, IReadOnlyList<IGameValue<int>> variables)
        {
            Switches = switches;
            Variables = variables;
        }
    }

    public abstract class DictionaryValueProxy
    {
        public static bool TryCreate<TKey, TValue, TDictionaryValue>(
            string name,
            TKey key,
            IDictionary<TKey, TDictionaryValue> dict,
            out DictionaryValueProxy<TValue> proxy)
            where TValue : TDictionaryValue
        {
            TDictionaryValue value;
            // A missing key, or a value of another type, returns false without adding an entry.
            // RpgItems pre-fills every named ID with 0 so that its lookups succeed.
            if (dict.TryGetValue(key, out value) && value is TValue)
            {
                proxy = new DictionaryValueProxy<TKey, TValue, TDictionaryValue>(name, key, dict);
                return true;
            }

            proxy = null;
            return false;
        }
    }

    /// <summary>
    /// Lets callers hold a proxy without knowing the key or dictionary value types.
    /// </summary>
    public abstract class DictionaryValueProxy<TValue> : IGameValue<TValue>
    {
        protected DictionaryValueProxy(string name)
        {
            this.Name = name;
        }

        public string Name { get; private set; }
        public GameValueGrouping Group { get; set; }

        public abstract TValue Value { get; set; }
    }

    public class DictionaryValueProxy<TKey, TValue, TDictionaryValue> : DictionaryValueProxy<TValue>
        where TValue : TDictionaryValue
    {
        public DictionaryValueProxy(string name, TKey key, IDictionary<TKey, TDictionaryValue> dict)
            : base(name)
        {
            this.Key = key;
            this.Dict = dict;
        }

        /// <summary>
        /// The TValue : TDictionaryValue constraint lets the setter store a TValue directly. The
        /// getter's indexer throws if the key was removed after creation.
        /// </summary>
        public override TValue Value
        {
            get { return (TValue)this.Dict[this.Key]; }
            set { this.Dict[this.Key] = value; }
        }

        private TKey Key { get; }
        private IDictionary<TKey, TDictionaryValue> Dict { get; }
    }

    public static class RpgStats
    {
        /// <summary>
        /// Stat labels by position, from 0 for HP to 7 for LUK.
        /// </summary>
        public static string[] Names = { "HP", "MP", "ATK", "DEF", "MAT", "MDF", "AGI", "LUK" };
    }
}
