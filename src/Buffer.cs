/*
 * Queue that drops its oldest element on Add once it is full, and can print its contents newest
 * first.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Linq;

public class Buffer<T> : Queue<T>
{
	public Buffer()
	{
		maxCapacity = null;
	}

	public Buffer(int capacity)
	{
		maxCapacity = capacity;
	}

	//--- Buffer

	int? maxCapacity { get; set; }

	public void Add(T newElement)
	{
		// With no capacity, the nullable comparison is always false, so the queue grows without
		// limit.
		if (Count == maxCapacity)
		{
			Dequeue();
		}
		Enqueue(newElement);
	}

	public string GetAllAsString()
	{
		StringBuilder sb = new StringBuilder();
		// Example: after adding 1, 2 and 3, the result is "|3|2|1".
		foreach(T item in this.Reverse())
		{
			sb.Append("|");
			sb.Append(item.ToString());
		}

		return sb.ToString();
	}
}
