/*
 * Keeps the saved state of tower collectible items: whether each is unavailable, locked, unlocked
 * or new, and which prefab each item id maps to. LoadDefault sets each item's status from the
 * tower level module's locked and unlocked collection strings. It uses a cache of item ids per
 * collection slug, built once from three build resource sets. The listeners added in AddListeners
 * unlock reward items from achievements, reload on split-test or identity changes, and track newly
 * unlocked items in newItems, which ShuffleNewItems draws from with a seed. GetShortId and
 * GetLongId swap substrings of item ids through a fixed table.
 */
using System.Collections.Generic;
using Jalbelio.Achievements;
using Jalbelio.Base;
using Jalbelio.CollectibleItems;
using Jalbelio.Events;
using Jalbelio.SplitTests;
using UnityEngine;

namespace Jalbelio.Tower
{
    public class TowerItemStorage : CollectibleItemStorageWithCIL<TowerCollectibleItem>
    {
        /// <summary>
        /// Snapshot of the level module's locked collection string from the last full load. Null
        /// means no load has run yet or CleanAndLoadDefault cleared it, and either case sends
        /// LoadDefault down its reset branch.
        /// </summary>
        private string lastLockedCollection;
        /// <summary>
        /// Snapshot of the unlocked collection string, compared together with lastLockedCollection
        /// so LoadDefault can skip work when neither string changed.
        /// </summary>
        private string lastUnlockedCollection;

        // Set here, before the base constructor loads the items through LoadDefault.
        private List<TowerCollectibleItem> newItems = new List<TowerCollectibleItem>();

        /// <summary>
        /// Item ids per collection slug. It is null until BuildPrefabCache runs, and
        /// ShuffleNewItems and GetCollectionSlugForItem read it without a null check.
        /// </summary>
        private Dictionary<string, List<string>> cacheItemIdsByCollection;
        /// <summary>
        /// Prefab for each item id; when two prefabs share an id, the one read later wins.
        /// </summary>
        private Dictionary<string, GameObject> cachePrefabByItemId;

        /// <summary>
        /// Lets AtAchievementsFinishedLoading run its unlock pass only once, whichever of its two
        /// triggers fires first.
        /// </summary>
        private bool achievementsFinishedLoading = false;

        private Dictionary<string, string>idStringsToReplace;

        public TowerItemStorage()
        {
            // The base constructor has already loaded the stored new items through LoadItems.
            if (newItems == null)
            {
                // Makes sure later Add and Contains calls have a list even if the field is still
                // null at this point.
                newItems = new List<TowerCollectibleItem>();
            }

            // Pairs of long substring and short token. GetShortId replaces key with value and
            // GetLongId replaces value with key, so with the literal pair below "xpromo_abc"
            // shortens to "#x#abc" and expands back.
            idStringsToReplace = new Dictionary<string, string>(){
            { TowerCollectionCategories.FLOOR_NUMBER_KEY, TowerCollectionCategories.FLOOR_NUMBER },
            { TowerCollectionCategories.LADDERS_KEY, TowerCollectionCategories.LADDERS },
            {TowerCollectionCategories.TOWER_BACKGROUND_KEY, TowerCollectionCategories.TOWER_BACKGROUND },
            { TowerCollectionCategories.boxes, TowerCollectionCategories.BOXES },
            { TowerCollectionCategories.bistro, TowerCollectionCategories.BISTRO },
            { "xpromo_", "#x#" },
            { TowerCollectionCategories.TINY_HOUSES_SMALL_BANNER_KEY, TowerCollectionCategories.TINY_HOUSES_SMALL_BANNER },
            {TowerCollectionCategories.TINY_HOUSES_BIG_BANNER_KEY, TowerCollectionCategories.TINY_HOUSES_BIG_BANNER },
            {TowerCollectionCategories.TINY_HOUSES_DOORS_KEY, TowerCollectionCategories.TINY_HOUSES_DOORS_KEY_2 },
            {TowerCollectionCategories.TINY_HOUSES_GARAGE_KEY, TowerCollectionCategories.TINY_HOUSES_GARAGE },
            {TowerCollectionCategories.TINY_HOUSES_HORN_KEY, TowerCollectionCategories.TINY_HOUSES_HORN },
            {TowerCollectionCategories.TINY_HOUSES_LARGE_WINDOWS_KEY, TowerCollectionCategories.TINY_HOUSES_LARGE_WINDOWS },
            {TowerCollectionCategories.TINY_HOUSES_MEDIUM_WINDOWS_KEY, TowerCollectionCategories.TINY_HOUSES_MEDIUM_WINDOWS },
            {TowerCollectionCategories.TINY_HOUSES_ROOF_SQUARE_KEY, TowerCollectionCategories.TINY_HOUSES_ROOF_SQUARE },
            {TowerCollectionCategories.TINY_HOUSES_ROOF_TRIANGLE_KEY, TowerCollectionCategories.TINY_HOUSES_ROOF_TRIANGLE },
            {TowerCollectionCategories.TINY_HOUSES_ROOF_WINDOWS_KEY, TowerCollectionCategories.TINY_HOUSES_ROOF_WINDOWS },
            {TowerCollectionCategories.TINY_HOUSES_SLIM_WINDOWS_KEY, TowerCollectionCategories.TINY_HOUSES_SLIM_WINDOWS },
            {TowerCollectionCategories.TINY_HOUSES_SMALL_ROOF_KEY, TowerCollectionCategories.TINY_HOUSES_SMALL_ROOF },
            {TowerCollectionCategories.TINY_HOUSES_WALLS_SQUARE_KEY, TowerCollectionCategories.TINY_HOUSES_WALLS_SQUARE },
            {TowerCollectionCategories.TINY_HOUSES_WALLS_TRIANGLE_KEY, TowerCollectionCategories.TINY_HOUSES_WALLS_TRIANGLE },
            {TowerCollectionCategories.TINY_HOUSES_WINDOW_TOPS_KEY, TowerCollectionCategories.TINY_HOUSES_WINDOW_TOPS },
            {TowerCollectionCategories.KIDS_KEY, TowerCollectionCategories.KIDS },
            {TowerCollectionCategories.FLOATERS_KEY, TowerCollectionCategories.FLOATERS },
            { TowerCollectionCategories.medium_deco, TowerCollectionCategories.MEDIUM_DECO },
            { TowerCollectionCategories.small_deco, TowerCollectionCategories.SMALL_DECO },
            { TowerCollectionCategories.tall_deco, TowerCollectionCategories.TALL_DECO },
            {TowerCollectionCategories.TINY_HOUSES_BACKYARD_ITEMS_KEY, TowerCollectionCategories.TINY_HOUSES_BACKYARD_ITEMS },
            {TowerCollectionCategories.TINY_HOUSES_BACKYARD_TREES_KEY, TowerCollectionCategories.TINY_HOUSES_BACKYARD_TREES }
            };
        }

        /// <summary>
        /// Items the base creates by id start as Unavailable until LoadDefault or an unlock gives
        /// them another status.
        /// </summary>
        protected override TowerCollectibleItem GetBlankItem(string itemId)
        {
            return new TowerCollectibleItem(itemId, CollectibleItem.Status.Unavailable);
        }

        /// <summary>
        /// Clearing the snapshot forces LoadDefault's first branch, which reloads the base defaults
        /// and empties newItems; the NewIdentity listener uses this.
        /// </summary>
        protected void CleanAndLoadDefault()
        {
            lastLockedCollection = null;
            LoadDefault();
        }

        protected override void LoadDefault()
        {
            TowerLevelMHModuleMaster levelModule = BelriLin.GetMHModule<TowerLevelMHModuleMaster>();
            string newLockedCollections = levelModule.locked_item_collections.AsString;
            string newUnlockedCollections = levelModule.unlocked_item_collections.AsString;
            // First load or forced reload: reset to the base defaults, forget new items and record
            // both strings, then apply collection statuses below.
            if (lastLockedCollection == null)
            {
                base.LoadDefault();
                newItems.Clear();
                lastLockedCollection = newLockedCollections;
                lastUnlockedCollection = newUnlockedCollections;
            }
            else if (newLockedCollections == lastLockedCollection && newUnlockedCollections == lastUnlockedCollection)
            {
                // The level module's strings are unchanged, so only the current state is saved and
                // no statuses are touched.
                Save();
                return;
            }

            // The cache is built only once, so later calls reuse the slugs and ids read on the
            // first call.
            BuildPrefabCache();
            string collectionSlug = string.Empty;
            foreach (KeyValuePair<string, List<string>> pair in cacheItemIdsByCollection)
            {
                collectionSlug = pair.Key;
                CollectibleItem.Status newStatus = CollectibleItem.Status.Unavailable;
                // Contains is a substring test on the whole string, so a slug also matches when it
                // appears inside a longer slug in the list.
                if (newLockedCollections.Contains(collectionSlug))
                {
                    newStatus = CollectibleItem.Status.Locked;
                }
                // This test comes after the locked one, so a slug found in both strings ends up
                // Unlocked, and a slug in neither stays Unavailable. Example: locked
                // "boxes,bistro" with unlocked "bistro" gives boxes Locked and bistro Unlocked.
                if (newUnlockedCollections.Contains(collectionSlug))
                {
                    newStatus = CollectibleItem.Status.Unlocked;
                }
                foreach (string itemId in pair.Value)
                {
                    // Each item id of the collection gets the collection's status through
                    // AddOrUpdateItem.
                    AddOrUpdateItem(new TowerCollectibleItem(itemId, newStatus));
                }
            }
        }

        protected override void AddListeners()
        {
            base.AddListeners();

            // Publishes this storage as the provider for requests of
            // CollectibleItemStorage<TowerCollectibleItem>.
            EventBus.Instance.Publish(new StickyChannel.ProviderRequestAsync<CollectibleItemStorage<TowerCollectibleItem>>(this));
            EventBus.Instance.AddListener<AchievementChannel.AchievementsUnlocked>(this, (e) =>
            {
                // Records whether any reward actually unlocked, so Save runs at most once per
                // event rather than once per achievement.
                bool shouldSave = false;
                foreach (Achievement a in e.achivements)
                {
                    if (!string.IsNullOrEmpty(a.itemRewardId))
                    {
                        // Only rewards for which UnlockItem returns true are queued in newItems
                        // and announced with ItemUnlocked.
                        bool unlocked = UnlockItem(a.itemRewardId);
                        if (unlocked)
                        {
                            TowerCollectibleItem item = GetItem(a.itemRewardId);
                            newItems.Add(item);
                            EventBus.Instance.Publish(new CollectibleItemChannel.ItemUnlocked(item));
                        }
                        shouldSave = shouldSave || unlocked;
                    }
                }
                if (shouldSave)
                {
                    Save();
                }
            });
            EventBus.Instance.AddListener<SplitTestChannel.SplitTestDataUpdate>(this, (e) =>
            {
                // LoadDefault itself skips the rebuild when the collection strings have not
                // changed.
                LoadDefault();
            });
            EventBus.Instance.AddListener<CIL.CilEventChannel.NewIdentity>(this, (ev) =>
             {
                 // A new identity forces a full reset instead of the change check.
                 CleanAndLoadDefault();
             });
            EventBus.Instance.AddListener<AchievementChannel.AchievementsFinishedLoading>(this, AtAchievementsFinishedLoading);

            // When the achievement manager is provided, its current achievements go through the
            // same handler. The flag in AtAchievementsFinishedLoading stops that handler from
            // running twice.
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<AchievementManager>>(this, (e) =>
            {
                AtAchievementsFinishedLoading(new AchievementChannel.AchievementsFinishedLoading(e.instance.GetAchievements()));
            });
        }

        protected override void LoadItems()
        {
            base.LoadItems();
            // Rebuilds newItems from the stored statuses right after the base has loaded them.
            LoadNewItems();
        }

        protected override void AfterCILSync()
        {
            // Statuses can change during a CIL sync, so newItems is brought back in line with
            // them.
            LoadNewItems();
        }

        /// <summary>
        /// Makes newItems follow item statuses: New items are added once and Unlocked items are
        /// dropped. Items with any other status leave the list as it is.
        /// </summary>
        private void LoadNewItems()
        {
            if (newItems == null)
            {
                newItems = new List<TowerCollectibleItem>();
            }
            List<TowerCollectibleItem> items = GetAvailableItems();

            foreach (TowerCollectibleItem item in items)
            {
                if (item.currentStatus == CollectibleItem.Status.New && !newItems.Contains(item))
                {
                    newItems.Add(item);
                }
                if (item.currentStatus == CollectibleItem.Status.Unlocked && newItems.Contains(item))
                {
                    newItems.Remove(item);
                }
            }
        }

        private void BuildPrefabCache()
        {
            // Returns at once when both maps exist, so the resource sets are read only on the
            // first call.
            if (cachePrefabByItemId != null && cacheItemIdsByCollection != null)
            {
                return;
            }

            cachePrefabByItemId = new Dictionary<string, GameObject>();
            cacheItemIdsByCollection = new Dictionary<string, List<string>>();

            List<TowerCollectionKeeper> collections = new List<TowerCollectionKeeper>();
            // Collections from the three resource sets are merged, so a slug found in more than
            // one set gets a single list holding all their ids.
            collections.AddRange(TowerResources.GetTowerDataFromBuild<TowerCollectionKeeper>("TowerItemCollections"));
            collections.AddRange(TowerResources.GetTowerDataFromBuild<TowerCollectionKeeper>("TowerArchitectureCollections"));
            collections.AddRange(TowerResources.GetTowerDataFromBuild<TowerCollectionKeeper>("TowerBoxesCollections"));

            foreach (TowerCollectionKeeper collection in collections)
            {
                foreach (FeatureSkinInventory skin in collection.Skins)
                {
                    foreach (FeatureSkinInventoryElement element in skin.Resources)
                    {
                        GameObject prefab = element.resource as GameObject;
                        // A non-GameObject resource, a prefab without a TowerItem, or an empty id
                        // stops the build with a UnityException. The maps are then left partly
                        // filled but not null, so later calls return early.
                        if (prefab == null) throw new UnityException("Found something other that GameObject in collection " + collection.Slug);

                        TowerItem towerItem = prefab.GetComponent<TowerItem>();
                        if (towerItem == null) throw new UnityException("Did not find TowerItem component on " + prefab.name);

                        if (string.IsNullOrEmpty(towerItem.itemId)) throw new UnityException("Found item without id " + prefab.name);
                        if (cacheItemIdsByCollection.ContainsKey(collection.Slug))
                        {
                            cacheItemIdsByCollection[collection.Slug].Add(towerItem.itemId);
                        }
                        else
                        {
                            List<string> items = new List<string>();
                            items.Add(towerItem.itemId);
                            cacheItemIdsByCollection.Add(collection.Slug, items);
                        }
                        cachePrefabByItemId[towerItem.itemId] = prefab;
                    }
                }
            }
        }

        public void ItemViewed(string itemId)
        {
            ItemViewed(GetItem(itemId));
        }

        /// <summary>
        /// A null item is logged and ignored. Otherwise the item leaves newItems, is marked viewed,
        /// ItemViewed is published and the storage is saved, so ShuffleNewItems no longer offers
        /// it.
        /// </summary>
        private void ItemViewed(TowerCollectibleItem item)
        {
            if (item == null)
            {
                Logger.Error("Trying to set viewed on null item!");
                return;
            }

            if (newItems.Contains(item))
            {
                newItems.Remove(item);
            }
            SetItemViewed(item);
            EventBus.Instance.Publish(new CollectibleItemChannel.ItemViewed(item));
            Save();
        }

        /// <summary>
        /// Returns null for ids not in the cache. LoadDefault must have built the cache first, or
        /// the lookup hits a null map.
        /// </summary>
        public GameObject GetItemPrefab(string itemId)
        {
            if (cachePrefabByItemId.ContainsKey(itemId))
            {
                return cachePrefabByItemId[itemId];
            }

            return null;
        }

        /// <summary>
        /// Picks one new item id from a shuffle seeded with towerSeed + currentFloor, or returns
        /// null when there are no new items. Because the seeds are added, towerSeed 100 on floor 3
        /// and towerSeed 101 on floor 2 both give seed 103.
        /// </summary>
        public string ShuffleNewItems(int currentFloor, int towerSeed)
        {
            if (newItems != null && newItems.Count > 0)
            {
                Shuffler<TowerCollectibleItem> shuffler = new Shuffler<TowerCollectibleItem>(towerSeed + currentFloor);
                // Shuffles a copy so newItems keeps its order.
                List<TowerCollectibleItem> prev = new List<TowerCollectibleItem>(newItems);
                shuffler.ShuffleList(prev);

                return prev[0].itemId;
            }
            return null;
        }

        /// <summary>
        /// Works like the overload above but only over new items in the given collection. A null
        /// collection falls back to all new items, and the method returns null when none of the new
        /// items is in the collection.
        /// </summary>
        public string ShuffleNewItems(int currentFloor, int towerSeed, TowerCollectionKeeper collection)
        {
            if (newItems != null && newItems.Count > 0)
            {
                if (collection == null)
                {
                    return ShuffleNewItems(currentFloor, towerSeed);
                }
                List<TowerCollectibleItem> itemsInCollection = new List<TowerCollectibleItem>();
                foreach (TowerCollectibleItem item in newItems)
                {
                    // The slug must be a key of the cache, or the indexer throws
                    // KeyNotFoundException.
                    if (cacheItemIdsByCollection[collection.Slug].Contains(item.itemId))
                    {
                        itemsInCollection.Add(item);
                    }
                }

                if (itemsInCollection.Count > 0)
                {
                    Shuffler<TowerCollectibleItem> shuffler = new Shuffler<TowerCollectibleItem>(towerSeed + currentFloor);
                    List<TowerCollectibleItem> prev = new List<TowerCollectibleItem>(itemsInCollection);
                    shuffler.ShuffleList(prev);
                    // Logs every candidate and the pick, to show which item a floor received.
                    string info = "Choosing new item from: ";
                    foreach (TowerCollectibleItem item in prev)
                    {
                        info += item.itemId + ",";
                    }
                    info += " picked " + prev[0].itemId;
                    Logger.Info(info);
                    return prev[0].itemId;
                }
            }
            return null;
        }

        /// <summary>
        /// Unlocks the reward item of each achievement that is New or Unlocked while its item is
        /// still locked. Unlike the AchievementsUnlocked listener, it does not add to newItems,
        /// publish events or save.
        /// </summary>
        private void AtAchievementsFinishedLoading(AchievementChannel.AchievementsFinishedLoading e)
        {
            if (achievementsFinishedLoading)
            {
                return;
            }
            foreach (Achievement achievement in e.achievementsList)
            {
                bool achievementUnlocked = achievement.status == AchievementStatus.New || achievement.status == AchievementStatus.Unlocked;
                bool achievementRewardsItem = !string.IsNullOrEmpty(achievement.itemRewardId);
                if (achievementUnlocked && achievementRewardsItem && IsLocked(achievement.itemRewardId))
                {
                    UnlockItem(achievement.itemRewardId);
                }
            }
            achievementsFinishedLoading = true;
        }

        /// <summary>
        /// Applies the pairs in turn, so each later pair works on the output of the earlier ones.
        /// </summary>
        protected override string GetShortId(string id)
        {
            foreach (KeyValuePair<string, string> pair in idStringsToReplace)
            {
                id = id.Replace(pair.Key, pair.Value);
            }
            return id;
        }

        /// <summary>
        /// Reverses GetShortId by replacing each short token with its long key.
        /// </summary>
        protected override string GetLongId(string id)
        {
            foreach (KeyValuePair<string, string> pair in idStringsToReplace)
            {
                id = id.Replace(pair.Value, pair.Key);
            }
            return id;
        }

        /// <summary>
        /// Returns the first slug whose list holds the id, or null if none does. When an id is in
        /// several collections, the dictionary's enumeration order decides which slug is returned.
        /// </summary>
        public string GetCollectionSlugForItem(string itemId)
        {
            foreach (KeyValuePair<string, List<string>> pair in cacheItemIdsByCollection)
            {
                if (pair.Value.Contains(itemId))
                {
                    return pair.Key;
                }
            }
            return null;
        }
    }
}
