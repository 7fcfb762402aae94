/*
 * Keeps, for each floor, a list of new item ids, tied to the seed of the tower they were placed
 * in, and persists it as JSON. Items arrive through AddItemToHistory events. They leave through
 * RemoveItemFromHistory (by container fit), ItemViewed (by id) or a reset, and these handlers save
 * right after changing the lists. Container matching uses the TowerContainerInsertable slots on
 * each item's prefab. So HasNewItem and RemoveItemFromHistory find nothing until
 * TowerLevelMHModuleMaster and its item storage are available.
 */
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.CollectibleItems;
using Jalbelio.Events;
using SimpleJSON;

namespace Jalbelio.Tower
{
	/// <summary>
	/// Remembers on which floor of which tower each newly unlocked item is shown (as a box, then
	/// unboxed), so a rebuilt floor shows the same new item. An item leaves the history once it is
	/// viewed; the items shown during a round are viewed when the round stops. Kept in
	/// MHPlayerPrefs. Created by TowerLevelMHModuleMaster.
	/// </summary>
	public class TowerItemUnlockHistoryManager : BelriLin
	{
		private const string historyPPKey = "towerItemUnlockHistoryPPKey";

		/// <summary>
		/// Maps a floor number to its item ids in insertion order. AtAddItemToHistory skips an id
		/// that is already on any floor.
		/// </summary>
		private Dictionary<int, List<string>> newItemsByFloor = new Dictionary<int, List<string>>();
		/// <summary>
		/// Holds -1 until a saved history or a reset sets it. CurrentTowerSeed falls back to this
		/// value while no tower storage has been provided.
		/// </summary>
		private int towerSeed = -1;
		private PlayerStorageTowerBase towerStorage;

		public TowerItemUnlockHistoryManager()
		{
			// Load runs before the listeners are added, so the saved floors are in place before
			// any event is handled.
			Load();

			// Until the tower storage arrives, seed comparisons treat the loaded history as
			// belonging to the current tower.
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<PlayerStorageTowerBase>>(this, e => towerStorage = e.instance);
			EventBus.Instance.AddListener<TowerItemUnlockHistoryChannel.AddItemToHistory>(this, AtAddItemToHistory);
			EventBus.Instance.AddListener<TowerItemUnlockHistoryChannel.RemoveItemFromHistory>(this, AtRemoveItemFromHistory);
			EventBus.Instance.AddListener<TowerItemUnlockHistoryChannel.ResetHistory>(this, e => ResetUnlockHistory(true));
			EventBus.Instance.AddListener<TowerItemUnlockHistoryChannel.SaveItemUnlockHistory>(this, e => Save());
			EventBus.Instance.AddListener<CollectibleItemChannel.ItemViewed>(this, e => RemoveItem(e.itemId));
			EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, AtBeforeStopGame);

			EventBus.Instance.Publish(new StickyChannel.ProviderRequestAsync<TowerItemUnlockHistoryManager>(this));
		}

		public bool HasNewItems(int floor)
		{
			return newItemsByFloor.ContainsKey(floor) && newItemsByFloor[floor].Count > 0;
		}

		/// <summary>
		/// The first new item of the floor that fits the container.
		/// </summary>
		public bool HasNewItem(int floor, Container c, out string itemId)
		{
			itemId = null;
			if (!HasNewItems(floor))
			{
				return false;
			}

			// Scans in insertion order, so the oldest fitting item on the floor wins.
			foreach (string id in newItemsByFloor[floor])
			{
				if (ItemFits(id, c))
				{
					itemId = id;
					return true;
				}
			}
			return false;
		}

		public string[] GetNewItemsIds(int floor)
		{
			// ToArray returns a copy, so callers cannot change the history through the result.
			return HasNewItems(floor) ? newItemsByFloor[floor].ToArray() : new string[0];
		}

		public int GetTowerSeed()
		{
			return towerSeed;
		}

		public void ResetUnlockHistory(bool save)
		{
			newItemsByFloor.Clear();
			// Takes the current tower's seed, or keeps the old seed while no tower storage is
			// known.
			towerSeed = CurrentTowerSeed();
			if (save)
			{
				Save();
			}
		}

		/// <summary>
		/// The new items shown in the tower are viewed once the round stops.
		/// </summary>
		public void AtBeforeStopGame(GameChannel.BeforeStopGame e)
		{
			TowerLevelMHModuleMaster levelModule = GetMHModule<TowerLevelMHModuleMaster>();
			if (levelModule == null || levelModule.towerItemStorage == null)
			{
				return;
			}

			// Ids are collected into a separate list before ItemViewed is called. That way the
			// loop does not walk the stored lists if a handler such as RemoveItem changes them.
			List<string> shown = new List<string>();
			foreach (List<string> ids in newItemsByFloor.Values)
			{
				shown.AddRange(ids);
			}
			foreach (string id in shown)
			{
				levelModule.towerItemStorage.ItemViewed(id);
			}
		}

		private void AtAddItemToHistory(TowerItemUnlockHistoryChannel.AddItemToHistory e)
		{
			if (string.IsNullOrEmpty(e.itemId))
			{
				return;
			}

			// The history belongs to one tower: another tower starts it over.
			if (towerSeed != CurrentTowerSeed())
			{
				ResetUnlockHistory(false);
			}

			// An id already on any floor is not added again, not even to a different floor.
			foreach (List<string> ids in newItemsByFloor.Values)
			{
				if (ids.Contains(e.itemId))
				{
					return;
				}
			}

			if (!newItemsByFloor.ContainsKey(e.floor))
			{
				newItemsByFloor[e.floor] = new List<string>();
			}
			newItemsByFloor[e.floor].Add(e.itemId);
			Save();
		}

		private void AtRemoveItemFromHistory(TowerItemUnlockHistoryChannel.RemoveItemFromHistory e)
		{
			if (!HasNewItems(e.floor))
			{
				return;
			}

			// Removes every id on the floor whose prefab fits the container, not only the first
			// one. It saves only if something was removed.
			if (newItemsByFloor[e.floor].RemoveAll(id => ItemFits(id, e.container)) > 0)
			{
				Save();
			}
		}

		private void RemoveItem(string itemId)
		{
			bool removed = false;
			foreach (List<string> ids in newItemsByFloor.Values)
			{
				// The |= keeps going through every floor instead of stopping at the first removal.
				removed |= ids.Remove(itemId);
			}
			if (removed)
			{
				Save();
			}
		}

		private bool ItemFits(string itemId, Container c)
		{
			TowerLevelMHModuleMaster levelModule = GetMHModule<TowerLevelMHModuleMaster>();
			if (levelModule == null || levelModule.towerItemStorage == null)
			{
				return false;
			}

			UnityEngine.GameObject prefab = levelModule.towerItemStorage.GetItemPrefab(itemId);
			TowerContainerInsertable insertable = prefab != null ? prefab.GetComponent<TowerContainerInsertable>() : null;
			// An item with no prefab, no insertable component or no slot list never fits any
			// container.
			if (insertable == null || insertable.slots == null)
			{
				return false;
			}
			return System.Array.IndexOf(insertable.slots, c) >= 0;
		}

		private int CurrentTowerSeed()
		{
			return towerStorage != null ? towerStorage.TowerSeed : towerSeed;
		}

		private void Load()
		{
			// A missing pref defaults to "{}". When no floors are stored the method returns early,
			// so towerSeed stays -1.
			JSONNode data = JSON.Parse(MHPlayerPrefs.GetPref(historyPPKey, "{}"));
			if (data == null || data["floors"] == null)
			{
				return;
			}

			towerSeed = data["tower_seed"].AsInt;
			foreach (KeyValuePair<string, JSONNode> floor in data["floors"].AsObject)
			{
				List<string> ids = new List<string>();
				foreach (JSONNode id in floor.Value.Childs)
				{
					ids.Add(id.Value);
				}
				// Floor keys are stored as strings and parsed back to ints; a non-numeric key
				// makes int.Parse throw.
				newItemsByFloor[int.Parse(floor.Key)] = ids;
			}
		}

		private void Save()
		{
			JSONClass data = new JSONClass();
			data["tower_seed"].AsInt = towerSeed;
			JSONClass floors = new JSONClass();
			foreach (KeyValuePair<int, List<string>> floor in newItemsByFloor)
			{
				JSONArray ids = new JSONArray();
				foreach (string id in floor.Value)
				{
					ids.Add(id);
				}
				// Example: floor 3 holding ids a and b is saved as "floors": {"3": ["a","b"]} next
				// to tower_seed.
				floors.Add(floor.Key.ToString(), ids);
			}
			data.Add("floors", floors);
			// Each save rewrites the whole history under the single key.
			MHPlayerPrefs.SetPref(historyPPKey, data.ToString());
		}
	}
}
