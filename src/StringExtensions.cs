/*
 * A culture-aware substring test that ignores case, kana type and width; an empty value matches
 * any string, because IndexOf returns 0.
 */
using System.Globalization;

namespace RpgMakerSaveEdit
{
	public static class StringExtensions
	{
		public static bool ContainsCaseInsensitive(this string str, string value)
		{
			var comparison = CompareOptions.IgnoreCase | CompareOptions.IgnoreKanaType | CompareOptions.IgnoreWidth;
			// ReSharper disable once StringIndexOfIsCultureSpecific.1
			return CultureInfo.CurrentCulture.CompareInfo.IndexOf(str, value, comparison) > -1;
		}
	}
}
