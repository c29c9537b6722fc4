/*
 * Looks a key up and gives null when it is absent instead of throwing, so an absent key and a
 * stored null look the same.
 */
using System.Collections.Generic;

namespace Jalbeno.Framework.Extensions
{
	public static class DictionaryExtensions
	{
		public static object GetOrDefault(this IDictionary<string, object> dictionary, string key)
		{
			object value;
			return dictionary.TryGetValue(key, out value) ? value : null;
		}
	}
}
