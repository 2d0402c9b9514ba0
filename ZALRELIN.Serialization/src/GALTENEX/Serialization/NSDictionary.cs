using System;
using System.Collections.Generic;

namespace GALTENEX.Serialization
{
	/// <summary>
	/// A property list dictionary: string keys, values as PListHelper reads them
	/// (string, int or long, double, bool, DateTime, byte[], NSArray, NSDictionary).
	/// </summary>
	public class NSDictionary : Dictionary<string, object>
	{
		public T TryGetValue<T>(string key, T defaultValue)
		{
			object value;
			if (TryGetValue(key, out value) && value is T)
			{
				return (T)value;
			}
			return defaultValue;
		}

		public object TryGetValue(string key, object defaultValue)
		{
			object value;
			return TryGetValue(key, out value) ? value : defaultValue;
		}
	}
}
