/*
 * A decoded hash kept as an ordered array of key-value pairs, so entries are reached by index
 * rather than by key.
 */
using System.Collections.Generic;

namespace RpgMakerSaveEdit.Vx
{
    public class RbHash
    {
		public RbHash(params KeyValuePair<object, object>[] keyValuePairs)
        {
            KeyValuePairs = keyValuePairs;
        }

        public KeyValuePair<object, object>[] KeyValuePairs { get; }

        public KeyValuePair<object, object> this[int index] => KeyValuePairs[index];
    }
}
