/*
 * Small helpers for enum names and cycling, ordinal suffixes, race-time text, in-place sorting of
 * lists and doubles.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

public static class Extensions
{
	public static string GetDisplayName(this Enum value)
	{
		// Falls back to the value's own name when it has no Description attribute or is not a
		// single named field, such as a combined flags value.
		FieldInfo field = value.GetType().GetField(value.ToString());
		DescriptionAttribute description = field == null ? null : (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
		return description != null ? description.Description : value.ToString();
	}

	public static T Next<T>(this T value) where T : struct, IConvertible
	{
		T[] values = (T[])Enum.GetValues(typeof(T));
		// Wraps around, so the last value's next is the first; a value not among the defined ones
		// has index -1 and so maps to the first.
		return values[(Array.IndexOf(values, value) + 1) % values.Length];
	}

	public static T Previous<T>(this T value) where T : struct, IConvertible
	{
		T[] values = (T[])Enum.GetValues(typeof(T));
		// Adds Length before subtracting so the first value wraps to the last instead of indexing
		// -1.
		return values[(Array.IndexOf(values, value) + values.Length - 1) % values.Length];
	}

	public static string ToSuffix(this int number)
	{
		int lastTwo = Math.Abs(number) % 100;
		// 11, 12 and 13 take th (11th, 112th), not st, nd or rd.
		if (lastTwo >= 11 && lastTwo <= 13)
			return "th";
		switch (lastTwo % 10)
		{
		case 1: return "st";
		case 2: return "nd";
		case 3: return "rd";
		default: return "th";
		}
	}

	// minutes:seconds.hundredths, e.g. 1:05.32
	public static string FormatTimeWithDecimals(this float seconds)
	{
		// The 1e-3 nudge keeps a value like 1.15 from truncating to 114 hundredths; 65.32 gives
		// 6532, shown as 1:05.32.
		int hundredths = (int)(Math.Max(0.0, seconds) * 100.0 + 1e-3);
		return (hundredths / 6000) + ":" + (hundredths / 100 % 60).ToString("00") + "." + (hundredths % 100).ToString("00");
	}

	public static void Sort<T, TKey>(this List<T> list, Func<T, TKey> key)
	{
		// OrderBy is stable, so items with equal keys keep their order when written back into the
		// same list.
		WriteBack(list, list.OrderBy(key).ToList());
	}

	public static void SortDescending<T, TKey>(this List<T> list, Func<T, TKey> key)
	{
		WriteBack(list, list.OrderByDescending(key).ToList());
	}

	static void WriteBack<T>(List<T> list, List<T> sorted)
	{
		for (int i = 0; i < sorted.Count; i++)
			list[i] = sorted[i];
	}

	public static double Min(this double value, double other)
	{
		return Math.Min(value, other);
	}
}
