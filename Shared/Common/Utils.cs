using System;
using System.Collections.Generic;

namespace Solvario.Fivem.Common
{
	/// <summary>
	/// Extension and range helpers shared across the module.
	/// </summary>
	public static class Utils
	{
		/// <summary>
		/// Returns the stored value only when the key exists and the value's runtime type matches
		/// T. Otherwise it returns defaultVal. A boxed int does not match T = long, and a
		/// JSON-deserialized number is often long or double, so a mismatched numeric type falls
		/// back to the default instead of converting. A stored null also fails the "is" test and
		/// gives the default.
		/// </summary>
		public static T GetValue<T>(this IDictionary<string, object> dict, string key, T defaultVal)
		{
			if (dict.ContainsKey(key) && dict[key] is T)
			{
				return (T)dict[key];
			}
			else
			{
				return defaultVal;
			}
		}

		/// <summary>
		/// Restrict a value to a certain interval.
		/// </summary>
		/// <typeparam name="T">Any type that implements <see cref="IComparable{T}"/>.</typeparam>
		/// <param name="In">The value to clamp.</param>
		/// <param name="Min">The minimu allowed value.</param>
		/// <param name="Max">The maximum allowed value.</param>
		/// <returns>
		/// Returns the value of <paramref name="In"/> if it is between <paramref name="Min"/> and <paramref name="Max"/>.
		/// <para><paramref name="Min"/> if <paramref name="In"/> is less than <paramref name="Min"/>.</para>
		/// <para><paramref name="Max"/> if <paramref name="In"/> is greater than <paramref name="Max"/>.</para>
		/// </returns>
		public static T Clamp<T>(T In, T Min, T Max) where T : IComparable<T>
		{
			// Min is checked first, so when Min is greater than Max, any input below Min returns
			// Min.
			if (In.CompareTo(Min) < 0)
				return Min;
			if (In.CompareTo(Max) > 0)
				return Max;
			return In;
		}
	}
}
