using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reuses instances of prefabs: SpawnObject hands out a released instance of the prefab when
/// there is one, else a new one; ReleaseObject deactivates an instance and keeps it under root for
/// the next spawn. WarmPool makes instances ahead of use.
/// </summary>
public class PoolManager : Singleton<PoolManager>
{
	/// <summary>
	/// Parent of the released instances.
	/// </summary>
	public Transform root
	{
		get { return transform; }
	}

	private readonly Dictionary<GameObject, Stack<GameObject>> freeInstances = new Dictionary<GameObject, Stack<GameObject>>();
	private readonly Dictionary<GameObject, GameObject> prefabOfInstance = new Dictionary<GameObject, GameObject>();
	private readonly HashSet<GameObject> released = new HashSet<GameObject>();

	public static void WarmPool(GameObject prefab, int size)
	{
		Instance.Warm(prefab, size);
	}

	public static GameObject SpawnObject(GameObject prefab)
	{
		return Instance.Spawn(prefab);
	}

	public static void ReleaseObject(GameObject clone)
	{
		Instance.Release(clone);
	}

	private void Warm(GameObject prefab, int size)
	{
		for (int i = 0; i < size; i++)
		{
			Release(CreateInstance(prefab));
		}
	}

	private GameObject Spawn(GameObject prefab)
	{
		if (prefab == null)
		{
			Debug.LogError("PoolManager: spawn of a null prefab");
			return null;
		}
		Stack<GameObject> free;
		GameObject clone = null;
		if (freeInstances.TryGetValue(prefab, out free))
		{
			// Instances destroyed while released are dropped.
			while (free.Count > 0 && clone == null)
			{
				clone = free.Pop();
			}
		}
		if (clone == null)
		{
			clone = CreateInstance(prefab);
		}
		released.Remove(clone);
		clone.SetActive(true);
		return clone;
	}

	private GameObject CreateInstance(GameObject prefab)
	{
		GameObject clone = Instantiate(prefab, root);
		clone.name = prefab.name;
		prefabOfInstance[clone] = prefab;
		return clone;
	}

	private void Release(GameObject clone)
	{
		if (clone == null || released.Contains(clone))
		{
			return;
		}
		clone.SetActive(false);
		GameObject prefab;
		if (!prefabOfInstance.TryGetValue(clone, out prefab))
		{
			Debug.LogWarning("PoolManager: " + clone.name + " was not spawned by a pool");
			return;
		}
		clone.transform.SetParent(root, false);
		released.Add(clone);
		Stack<GameObject> free;
		if (!freeInstances.TryGetValue(prefab, out free))
		{
			freeInstances[prefab] = free = new Stack<GameObject>();
		}
		free.Push(clone);
	}
}
