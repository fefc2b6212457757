/*
 * Looks up a key and succeeds only when the stored value is a T; a missing key, a null value or
 * another type gives false and default(T).
 */
using System.Collections.Generic;

namespace RpgMakerSaveEdit
{
	internal static class CollectionExtensions
	{
		public static bool TryGetValueOfType<T>(this IReadOnlyDictionary<string, object> dict, string key, out T value)
		{
			if (dict.TryGetValue(key, out var objValue) && objValue is T tValue)
			{
				value = tValue;
				return true;
			}
			else
			{
				value = default(T);
				return false;
			}
		}
	}
}
