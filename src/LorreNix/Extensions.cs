/*
 * Adds ForEach to any sequence, calling the action on each item in turn.
 */
using System;
using System.Collections.Generic;

namespace LorreNix
{
	public static class Extensions
	{
		public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
		{
			foreach (T item in source)
				action(item);
		}
	}
}
