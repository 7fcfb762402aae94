/*
 * Holds one tower item collection and indexes its prefabs for lookup. OnEnable walks every skin's
 * resources and fills two caches, prefabs by container and prefab by item id, which the lookup
 * methods then read; these stay null until OnEnable has run. Weight and the split-test name let
 * the collection take part in weighted selection through IWeight.
 */
using System.Collections.Generic;
using UnityEngine;
using Jalbelio.Tower;
using UnityEngine.Purchasing;
using System;

[System.Serializable]
public class TowerCollectionKeeper : FeatureInventory, IWeight
{
	protected Shuffler<GameObject> shufflerer;
	[SerializeField]
	protected int weight = 100;
	public int Weight { get { return weight; } set { weight = value; } }

	public Dictionary<Container, List<GameObject>> cachePrefabBySlot
	{
		get; private set;
	}
	public Dictionary<string, GameObject> cachePrefabByItemId { get; private set; }

	protected void OnEnable()
	{
		cachePrefabBySlot = new Dictionary<Container, List<GameObject>>();
		cachePrefabByItemId = new Dictionary<string, GameObject>();
		foreach(FeatureSkinInventory skin in Skins)
		{
			foreach(FeatureSkinInventoryElement item in skin.Resources)
			{
				GameObject prefab = item.resource as GameObject;
				// A prefab listing A1 and A2 is added to both lists, at most once per list.
				foreach (Container slot in prefab.GetComponent<TowerContainerInsertable>().slots)
				{
					if (!cachePrefabBySlot.ContainsKey(slot))
					{
						cachePrefabBySlot[slot] = new List<GameObject>();
					}
					if (!cachePrefabBySlot[slot].Contains(prefab))
					{
						cachePrefabBySlot[slot].Add(prefab);
					}
				}
				TowerItem stackItem = prefab.GetComponent<TowerItem>();
				// Item ids must be unique across all skins; a repeat stops the build with a
				// UnityException naming both prefabs.
				if(cachePrefabByItemId.ContainsKey(stackItem.itemId))
				{
					throw new UnityException("Found 2 items with same id : "+cachePrefabByItemId[stackItem.itemId].name+" and "+stackItem.name);
				}
				cachePrefabByItemId[stackItem.itemId] = prefab;
			}
		}
	}

	public int GetTotalNumberOfItems()
	{
		int count = 0;
		// Counts per-container entries, so a prefab fitting two containers is counted twice.
		foreach(List<GameObject> arr in cachePrefabBySlot.Values)
		{
			count += arr.Count;
		}
		return count;
	}

	public List<GameObject> GetAllItemsFor(Container slot, int randomSeed)
	{

		if (cachePrefabBySlot.ContainsKey(slot))
		{
			// Only the copy is shuffled, so the cache keeps its order and the same seed gives the
			// same order each time.
			List<GameObject> rez = new List<GameObject>(cachePrefabBySlot[slot]);

			if (rez[0].GetInstanceID() != cachePrefabBySlot[slot][0].GetInstanceID())
			{
				Debug.LogError("C# messes with the list order, so our seeds will not work!");
			}

			shufflerer = new Shuffler<GameObject>(randomSeed);
			shufflerer.ShuffleList(rez);

			return rez;
		}

		return new List<GameObject>();
	}

	public int GetWeight(){
		return Weight;
	}
	public void SetWeight(int newValue){
		Weight = newValue;
	}

	public string GetSplitTestResourceNameWeight(){
		return "tower_"+Slug.ToLower().Trim();
	}

	public bool HasSlot(Container slot){
		return cachePrefabBySlot.ContainsKey(slot);
	}

	public bool HasItem(String itemId){
		return cachePrefabByItemId.ContainsKey(itemId);
	}

	public GameObject GetItem(String itemId){
		if(HasItem(itemId)){
			return cachePrefabByItemId[itemId];
		}
		return null;
	}

}
