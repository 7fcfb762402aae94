/*
 * List-backed collection with an optional capacity. Add drops the first (oldest) item when full,
 * and items can also be removed by value, from the end, or all at once.
 */
using System.Collections;
using System.Collections.Generic;

public class BufferedList<T>  : IEnumerable<T>
{
	public BufferedList()
	{
		maxCapacity = null;
		items = new List<T>();
	}

	public BufferedList(int capacity)
	{
		maxCapacity = capacity;
		items = new List<T>(maxCapacity.Value);
	}

	//--- Buffer

	int? maxCapacity { get; set; }

	List<T> items;

	public void Add(T newElement)
	{
		// With no capacity, this comparison is always false and the list is unbounded.
		if (Count == maxCapacity)
		{
			// Removing index 0 shifts every remaining item down by one.
			items.RemoveAt(0);
		}
		items.Add(newElement);
	}

	public void Remove(T element)
	{
		items.Remove(element);
	}

	public void RemoveLast()
	{
		if (Count > 0)
		{
			items.RemoveAt(Count-1);
		}
	}

	public void Clear()
	{
		items.Clear();
	}

	public int Count
	{
		get
		{
			return items.Count;
		}
	}

	public IEnumerator<T> GetEnumerator()
	{
		return items.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return items.GetEnumerator();
	}
}
