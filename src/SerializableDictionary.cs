using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A dictionary that survives Unity serialization (JsonUtility): its pairs are stored as two
/// parallel lists. Subclass it with fixed types, as Unity serializes no open generic.
/// </summary>
[Serializable]
public class SerializableDictionary<K, V> : ISerializationCallbackReceiver
{
	[SerializeField]
	List<K> keys = new List<K>();

	[SerializeField]
	List<V> values = new List<V>();

	Dictionary<K, V> cache = new Dictionary<K, V>();

	public void OnBeforeSerialize()
	{
		keys.Clear();
		values.Clear();
		foreach (var kvp in cache)
		{
			keys.Add(kvp.Key);
			values.Add(kvp.Value);
		}
	}

	/// <summary>
	/// Lists of different lengths cannot be paired, so nothing is restored from them.
	/// </summary>
	public void OnAfterDeserialize()
	{
		cache = new Dictionary<K, V>();
		if (keys.Count != values.Count)
		{
			return;
		}
		for (int i = 0; i < keys.Count; i++)
		{
			cache[keys[i]] = values[i];
		}
	}

	/// <summary>
	/// Overwrites the value of a key already present.
	/// </summary>
	public void Add(K key, V value)
	{
		cache[key] = value;
	}

	public V this[K key]
	{
		get { return cache[key]; }
		set { cache[key] = value; }
	}

	public bool ContainsKey(K key)
	{
		return cache.ContainsKey(key);
	}

	public void Remove(K key)
	{
		cache.Remove(key);
	}

	public void Clear()
	{
		cache.Clear();
	}

	public int Count()
	{
		return cache.Count;
	}

	/// <summary>
	/// A copy, so the dictionary may change while it is walked.
	/// </summary>
	public List<K> Keys()
	{
		return new List<K>(cache.Keys);
	}
}
