/*
 * An ordered collection without duplicates: Add keeps the first insertion order and ignores an
 * item already present. Items are read by index or by enumeration.
 */
using System.Collections;
using System.Collections.Generic;

public class Set : IEnumerable
{
	private List<object> items = new List<object>();

	public Set(){}

	public Set(object[] initial)
	{
		if(initial != null)
			foreach(object o in initial)
				Add(o);
	}

	public bool Add(object item)
	{
		if(items.Contains(item))
			return false;
		items.Add(item);
		return true;
	}

	public int Count
	{
		get { return items.Count; }
	}

	public object this[int index]
	{
		get { return items[index]; }
	}

	public IEnumerator GetEnumerator()
	{
		return items.GetEnumerator();
	}
}
