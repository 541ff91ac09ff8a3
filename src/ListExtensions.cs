/*
 * List helper: put an item at a given index, padding the list with default values up to it.
 */
using System.Collections.Generic;

public static class ListExtensions
{
	public static void AddAtIndex<T>(this List<T> list, T item, int index)
	{
		while(list.Count <= index)
			list.Add(default(T));
		list[index] = item;
	}
}
