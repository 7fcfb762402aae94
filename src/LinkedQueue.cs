using System.Collections.Generic;

/// <summary>
/// A first-in first-out queue from which any element can also be removed.
/// </summary>
public class LinkedQueue<T>
{
	private readonly LinkedList<T> items = new LinkedList<T>();

	public int Count
	{
		get { return items.Count; }
	}

	public void Enqueue(T item)
	{
		items.AddLast(item);
	}

	/// <summary>
	/// Throws when the queue is empty, as Queue does.
	/// </summary>
	public T Dequeue()
	{
		if (items.Count == 0)
		{
			throw new System.InvalidOperationException("LinkedQueue is empty");
		}
		T item = items.First.Value;
		items.RemoveFirst();
		return item;
	}

	public bool Remove(T item)
	{
		return items.Remove(item);
	}

	public void Clear()
	{
		items.Clear();
	}
}
