/*
 * Chooses the item collections, architecture collections, color palettes, box collections and
 * floor layouts a tower is built from, either by a seeded weighted draw or by stepping through the
 * valid entries in build order. Each weighted picker loads its candidates from TowerResources,
 * lets split-test data replace each candidate's weight, filters by validity rules, and hands the
 * survivors to WeightUtils, usually seeded with tower seed plus floor number. Stair positions come
 * from a fixed six-step cycle indexed by that same sum, and per-floor layouts must match the
 * positions of their own floor and the floor below. Item storage, unlock history, FTUE storage and
 * tower storage arrive through EventBus provider events registered in the constructor, and the
 * seeded collection and per-floor layout pickers dereference them. Subclasses override the
 * protected rules: the HOF variant narrows architecture collections by leaderboard type, and the
 * Bistro variant makes every stair rule pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalbelio.Base;
using Jalbelio.CollectibleItems;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.Framework.FTUE;
using Jalbelio.Leaderboard;
using Jalbelio.SplitTests;
using Jalbelio.Tower;
using Jalbelio.Tower.Basement;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Jalbelio.Tower
{
public class TowerManagerOffice : BelriLin
{

	/// <summary>
	/// Set only by the split-test update listener; while it is null, every picker keeps the
	/// authored weights.
	/// </summary>
	protected SplitTestServerData lastSplitTestsData;
	protected AchievementMHModule achievementModule;
	protected TowerLevelMHModuleMaster levelModuleMaster;

	public TowerItemStorage itemStorage = null;
	public TowerItemUnlockHistoryManager itemUnlockHistory;
	public TowerUnlockingAnimationsManager unlockingAnimationsManager;

	public IFtueStorage ftueStorage;
	public PlayerStorageTowerBase towerStorage;
	public TowerItemSkinManager skinManager;
	public static bool isDebugReplaceAnimationEnabled = false;

	/// <summary>
	/// Cycle of stair positions indexed by (towerSeed + floorNumber) % 6. With seed 10 and floor 3,
	/// the sum is 13, the index is 1 and the position is C; floor 2 gives 12, index 0, position B.
	/// </summary>
	protected FloorStairPosition[] fixedStairPositionOrder = new FloorStairPosition[]
	{
		FloorStairPosition.B, FloorStairPosition.C, FloorStairPosition.A,
		FloorStairPosition.C, FloorStairPosition.B, FloorStairPosition.A
	};

	public enum TowerPositionOnScreen
	{
		Top,
		Bottom
	}

	public TowerPositionOnScreen towerPositionOnScreen = TowerPositionOnScreen.Bottom;
	/// <summary>
	/// Read by the layout and palette validity checks and by the single-argument palette methods;
	/// GetTowerType does not read it.
	/// </summary>
	public TowerType currentTowerType;

	/// <summary>
	/// Each listener only stores the instance carried by its provider event, so these fields stay
	/// at their initial values until the matching provider is published. Publishing this object
	/// last lets other components pick up this manager the same way.
	/// </summary>
	public TowerManagerOffice()
	{
		achievementModule = BelriLin.GetMHModule<AchievementMHModule>();
		levelModuleMaster = BelriLin.GetMHModule<TowerLevelMHModuleMaster>();

		EventBus.Instance.AddListener<SplitTestChannel.SplitTestDataUpdate>(this, delegate (SplitTestChannel.SplitTestDataUpdate ev) {
			lastSplitTestsData = ev.data;
			// The achievement module is fetched again on each split-test update, not only once at
			// construction.
			achievementModule = BelriLin.GetMHModule<AchievementMHModule>();
		});
		EventBus.Instance.AddListener<ProviderRequestAsync<PlayerStorageTowerBase>>( this, delegate(ProviderRequestAsync<PlayerStorageTowerBase> e ) 
		{
			towerStorage = e.instance;
		});
		EventBus.Instance.AddListener<ProviderRequestAsync<CollectibleItemStorage<TowerCollectibleItem>>>( this, delegate(ProviderRequestAsync<CollectibleItemStorage<TowerCollectibleItem>> e ) 
		{
			itemStorage = (TowerItemStorage)e.instance;
		});
		EventBus.Instance.AddListener<ProviderRequestAsync<TowerItemUnlockHistoryManager>>( this, delegate(ProviderRequestAsync<TowerItemUnlockHistoryManager> e ) 
		{
			itemUnlockHistory = e.instance;
		});
		EventBus.Instance.AddListener<ProviderRequestAsync<TowerUnlockingAnimationsManager>>( this, delegate(ProviderRequestAsync<TowerUnlockingAnimationsManager> e ) 
		{
			unlockingAnimationsManager = e.instance;
		});
		EventBus.Instance.AddListener<ProviderRequestAsync<IFtueStorage>>(this, delegate (ProviderRequestAsync<IFtueStorage> ev)
		{
			ftueStorage = ev.instance;
		});
		skinManager = new TowerItemSkinManager();
		
		EventBus.Instance.Publish(new ProviderRequestAsync<TowerManagerOffice>( this ));
	}

	public virtual TowerType GetTowerType() 
	{
		return TowerType.Default;
	}

	/// <summary>
	/// Returns the item collection for a floor, drawn by weight among the collections that pass
	/// IsCollectionValid.
	/// </summary>
	public TowerCollectionKeeper GetRandomCollectionBasedOnWeight(int floorNumber, int towerSeed)
	{
		List<IWeight> validCollections = new List<IWeight>();
		var allCollections = TowerResources.GetTowerDataFromBuild<TowerCollectionKeeper>("TowerItemCollections");

		foreach (var coll in allCollections)
		{
			IWeight iweight = coll;

			if (lastSplitTestsData != null && lastSplitTestsData.HasResource(coll.GetSplitTestResourceNameWeight()))
			{
				// The current weight, converted to text, is the fallback value when the split test
				// has no usable value for this resource.
				iweight.SetWeight(lastSplitTestsData.GetValueFor(coll.GetSplitTestResourceNameWeight(), coll.GetWeight().ToString()).AsInt);
				this.Log("Override WEIGHT from split test" + coll.Slug);
			}

			if (!IsCollectionValid(coll, floorNumber)) continue;
			validCollections.Add(iweight);
		}

		//If we didn't find valid collection we only found new items collection, this means a 'location' has them all and we need to refresh 
		if (validCollections.Count == 0 && itemUnlockHistory.HasNewItems(floorNumber)) 
		{
			// A history recorded under a different tower seed is treated as stale: it is reset and
			// the draw is repeated.
			if (itemUnlockHistory.GetTowerSeed() != towerSeed) {
				Logger.Error("Found corrupted unlock history , resetting it now!");
				itemUnlockHistory.ResetUnlockHistory(true);
				// The retry passes the same tower seed, so the retried roll uses the same seed.
				return this.GetRandomCollectionBasedOnWeight(floorNumber, towerSeed);
			} else {
				Logger.Error("New unlocked item is not part of a valid collection. Setting it as unlocked!");
				// Otherwise the first pending item is marked viewed in item storage, which takes
				// it out of the new-item check on the next attempt.
				var newItems = itemUnlockHistory.GetNewItemsIds(floorNumber);
				var newItem = newItems[0];
				itemStorage.ItemViewed(newItem);
				return this.GetRandomCollectionBasedOnWeight(floorNumber, towerSeed);
			}
		}

		// Each floor gets its own seed. With tower seed 100, floor 4 draws with seed 104.
		TowerCollectionKeeper result = (TowerCollectionKeeper)WeightUtils.GetRandomBasedOnWeight(validCollections, towerSeed + floorNumber);
		return result;
	}

	/// <summary>
	/// Same flow as the item collection picker, but the candidates come from
	/// TowerArchitectureCollections and it has no recovery step for pending new items.
	/// </summary>
	public TowerCollectionKeeper GetRandomArchitectureCollectionBasedOnWeight(int floorNumber, int towerSeed)
	{
		List<IWeight> validCollections = new List<IWeight>();
		var allCollections = TowerResources.GetTowerDataFromBuild<TowerCollectionKeeper>("TowerArchitectureCollections");

		foreach (var coll in allCollections)
		{
			IWeight iweight = coll;

			if (lastSplitTestsData != null && lastSplitTestsData.HasResource(coll.GetSplitTestResourceNameWeight()))
			{
				iweight.SetWeight(lastSplitTestsData.GetValueFor(coll.GetSplitTestResourceNameWeight(), coll.GetWeight().ToString()).AsInt);
				this.Log("Override WEIGHT from split test" + coll.Slug);
			}

			if (!IsArchitectureCollectionValid(coll, floorNumber)) continue;
			validCollections.Add(iweight);
		}
		TowerCollectionKeeper result = (TowerCollectionKeeper)WeightUtils.GetRandomBasedOnWeight(validCollections, towerSeed + floorNumber);
		return result;
	}

	/// <summary>
	/// Uses the manager's current tower type.
	/// </summary>
	public TowerColorPalette GetRandomColorPaletteBasedOnWeight(int seed)
	{
		return GetRandomColorPaletteBasedOnWeight(seed, currentTowerType);
	}

	/// <summary>
	/// The seed is passed to WeightUtils unchanged, without adding a floor number.
	/// </summary>
	public TowerColorPalette GetRandomColorPaletteBasedOnWeight(int seed, TowerType towerType)
	{
		List<IWeight> validColorPallets = new List<IWeight>();

		List<TowerColorPalette> allColorPallets =
			TowerResources.GetTowerDataFromBuild<TowerColorPalette>("TowerColorPalettes");

		foreach (var coll in allColorPallets)
		{
			IWeight iweight = coll;

			if (lastSplitTestsData != null && lastSplitTestsData.HasResource(coll.GetSplitTestResourceNameWeight()))
			{
				iweight.SetWeight(lastSplitTestsData.GetValueFor(coll.GetSplitTestResourceNameWeight(), coll.GetWeight().ToString()).AsInt);
				this.Log("Override WEIGHT from split test" + coll.Slug);
			}

			if (!IsColorPalleteValid(coll, towerType)) continue;
			validColorPallets.Add(iweight);
		}

		TowerColorPalette result = (TowerColorPalette)WeightUtils.GetRandomBasedOnWeight(validColorPallets, seed);
		return result;
	}

	/// <summary>
	/// Only layouts flagged mayBeGroundFloor whose stair position matches this floor's slot in the
	/// stair cycle are candidates.
	/// </summary>
	public virtual TowerLayout GetRandomGroundLayoutPrefabBasedOnWeight(int floorNumber, int towerSeed)
	{
		List<IWeight> validLayouts = new List<IWeight>();

		List<GameObject> allLayoutList = TowerResources.GetTowerDataFromBuild<GameObject>("TowerLayouts");

		foreach (GameObject layout in allLayoutList)
		{
			TowerLayout layoutKeeper = layout.GetComponent<TowerLayout>();

			if (!layoutKeeper.mayBeGroundFloor)
			{
				continue;
			}

			// This depends only on the arguments, so it gives the same result on every pass of the
			// loop.
			FloorStairPosition pos = GetStairPositionForFloor(towerSeed, floorNumber);
			if (!CheckGroundLayoutFloorPositionRule(layoutKeeper, pos))
			{
				continue;
			}

			IWeight iweight = layoutKeeper;

			if (lastSplitTestsData != null && lastSplitTestsData.HasResource(layoutKeeper.GetSplitTestResourceNameWeight()))
			{
				iweight.SetWeight(lastSplitTestsData.GetValueFor(layoutKeeper.GetSplitTestResourceNameWeight(), layoutKeeper.GetWeight().ToString()).AsInt);
				this.Log("Override WEIGHT from split test" + layoutKeeper.Slug);
			}

			if (!IsLayoutValid(layoutKeeper, floorNumber)) continue;
			validLayouts.Add(iweight);
		}

		TowerLayout result = (TowerLayout)WeightUtils.GetRandomBasedOnWeight(validLayouts, towerSeed + floorNumber );
		return result;
	}


	/// <summary>
	/// Candidates are layouts not flagged mayBeGroundFloor that connect this floor's stair slot to
	/// the slot of the floor below.
	/// </summary>
	public virtual TowerLayout GetRandomFloorLayoutPrefabBasedOnWeight(int floorNumber, int towerSeed)
	{
		List<IWeight> validLayouts = new List<IWeight>();

		List<GameObject> allLayoutList = TowerResources.GetTowerDataFromBuild<GameObject>("TowerLayouts");

		foreach (GameObject layout in allLayoutList)
		{
			TowerLayout layoutKeeper = layout.GetComponent<TowerLayout>();

			if (layoutKeeper.mayBeGroundFloor)
			{
				continue;
			}
			
			// Here the stair rule is checked before the split test override is applied. Validity
			// is checked after it, so the weight check in IsLayoutValid sees the override.
			if (!CheckLayoutFloorPositionRule(layoutKeeper, floorNumber, towerSeed))
			{
				continue;
			}

			IWeight iweight = layoutKeeper;

			if (lastSplitTestsData != null && lastSplitTestsData.HasResource(layoutKeeper.GetSplitTestResourceNameWeight()))
			{
				iweight.SetWeight(lastSplitTestsData.GetValueFor(layoutKeeper.GetSplitTestResourceNameWeight(), layoutKeeper.GetWeight().ToString()).AsInt);
				this.Log("Override WEIGHT from split test" + layoutKeeper.Slug);
			}

			if (!IsLayoutValid(layoutKeeper, floorNumber))continue;

			validLayouts.Add(iweight);

		}

		TowerLayout result = (TowerLayout)WeightUtils.GetRandomBasedOnWeight(validLayouts, towerSeed + floorNumber);
		return result;
	}

	/// <summary>
	/// Steps to the layout after the current one among the valid non-ground layouts that connect to
	/// the given stair position. For valid layouts [X, Y, Z], current Y returns Z, current Z wraps
	/// to X, and an unknown slug returns X.
	/// </summary>
	public virtual TowerLayout GetNextFloorLayout(string currentTowerLayoutSlug, FloorStairPosition previousStairPosition)
	{
		List<GameObject> allLayoutList = TowerResources.GetTowerDataFromBuild<GameObject>("TowerLayouts");
		List<TowerLayout> validLayouts = new List<TowerLayout>();
		int currentLayoutIndex = -1;

		foreach (GameObject layout in allLayoutList)
		{
			TowerLayout layoutKeeper = layout.GetComponent<TowerLayout>();

			if (layoutKeeper.mayBeGroundFloor)
			{
				continue;
			}
			
			if (!CheckNextLayoutFloorPositionRule(layoutKeeper, previousStairPosition))
			{
				continue;
			}

			// Passing -1 skips the new-item fit check in IsLayoutValid, so pending items do not
			// affect the cycle.
			if (!IsLayoutValid(layoutKeeper, -1)) continue;
			
			validLayouts.Add(layoutKeeper);
		}

		for (int i = 0; i < validLayouts.Count; i++)
		{
			if (validLayouts[i].Slug == currentTowerLayoutSlug)
			{
				currentLayoutIndex = i + 1;
				break;
			}
		}

		if (currentLayoutIndex < 0)
		{
			return validLayouts[0];
		}
		else if (currentLayoutIndex >= validLayouts.Count)
		{
			return validLayouts[0];
		}
		else
		{
			return validLayouts[currentLayoutIndex];
		}
	}

	/// <summary>
	/// Same stepping and wrap-around as GetNextFloorLayout, over the ground layouts, with no stair
	/// filter.
	/// </summary>
	public virtual TowerLayout GetNextGroundLayout(string currentTowerLayoutSlug)
	{
		List<GameObject> allLayoutList = TowerResources.GetTowerDataFromBuild<GameObject>("TowerLayouts");
		List<TowerLayout> validLayouts = new List<TowerLayout>();
		int currentLayoutIndex = -1;

		foreach (GameObject layout in allLayoutList)
		{
			TowerLayout layoutKeeper = layout.GetComponent<TowerLayout>();

			if (!layoutKeeper.mayBeGroundFloor)
			{
				continue;
			}
			
			if (!IsLayoutValid(layoutKeeper, -1)) continue;
			
			validLayouts.Add(layoutKeeper);
		}

		for (int i = 0; i < validLayouts.Count; i++)
		{
			if (validLayouts[i].Slug == currentTowerLayoutSlug)
			{
				currentLayoutIndex = i + 1;
				break;
			}
		}

		if (currentLayoutIndex < 0)
		{
			return validLayouts[0];
		}
		else if (currentLayoutIndex >= validLayouts.Count)
		{
			return validLayouts[0];
		}
		else
		{
			return validLayouts[currentLayoutIndex];
		}
	}

	/// <summary>
	/// Steps through the valid palettes for the current tower type in build order and wraps from
	/// the last palette back to the first.
	/// </summary>
	public TowerColorPalette GetNextColorPallete(string currentColorPalette)
	{
		List<TowerColorPalette> allColorPalletteList = TowerResources.GetTowerDataFromBuild<TowerColorPalette>("TowerColorPalettes");
		List<TowerColorPalette> validColorPalletes = new List<TowerColorPalette>();
		int currentColorPalleteIndex = -1;

		foreach (TowerColorPalette colorPallete in allColorPalletteList)
		{
			if (!IsColorPalleteValid(colorPallete)) continue;

			validColorPalletes.Add(colorPallete);
		}

		for (int i = 0; i < validColorPalletes.Count; i++)
		{
			if (validColorPalletes[i].Slug == currentColorPalette)
			{
				currentColorPalleteIndex = i + 1;
				break;
			}
		}

		if (currentColorPalleteIndex < 0)
		{
			return validColorPalletes[0];
		}
		else if (currentColorPalleteIndex >= validColorPalletes.Count)
		{
			return validColorPalletes[0];
		}
		else
		{
			return validColorPalletes[currentColorPalleteIndex];
		}
	}

	/// <summary>
	/// Every boxes collection is a candidate. Split-test weights still apply, but there is no
	/// validity filter.
	/// </summary>
	public TowerCollectionKeeper GetRandomBoxesCollectionBasedOnWeight(int seed = 0, TowerLayout layout = null)
	{
		List<IWeight> mixedBoxesList = new List<IWeight>();
		var boxesList = TowerResources.GetTowerDataFromBuild<TowerCollectionKeeper>("TowerBoxesCollections");
		foreach (var boxes in boxesList)
		{
			IWeight iweight = boxes;

			if (lastSplitTestsData != null && lastSplitTestsData.HasResource(boxes.GetSplitTestResourceNameWeight()))
			{
				iweight.SetWeight(lastSplitTestsData.GetValueFor(boxes.GetSplitTestResourceNameWeight(), boxes.GetWeight().ToString()).AsInt);
				this.Log("Override WEIGHT from split test" + boxes.Slug);
			}
			
			mixedBoxesList.Add(iweight);
		}


		TowerCollectionKeeper result = (TowerCollectionKeeper)WeightUtils.GetRandomBasedOnWeight(mixedBoxesList, seed);
		return result;
	}

	/// <summary>
	/// Negative sums are logged and clamped to 0, so they fall back to the first entry of the
	/// cycle, B.
	/// </summary>
	public virtual FloorStairPosition GetStairPositionForFloor(int towerSeed, int floorNumber)
	{
		int seed = towerSeed + floorNumber;

		if (seed < 0)
		{
			Logger.Error("Received corrupted tower seed and floor number (" + towerSeed + "," + floorNumber + "). Using default value!");
			seed = 0;
		}

		int index = seed % fixedStairPositionOrder.Length;
		return fixedStairPositionOrder[index];
	}

	protected virtual bool CheckGroundLayoutFloorPositionRule(TowerLayout layout, FloorStairPosition stairPosition)
	{
		return layout.myStairPosition == stairPosition;
	}

	/// <summary>
	/// For tower seed 10 and floor 3, the floor below uses sum 12 (B) and this floor uses sum 13
	/// (C), so only layouts with previous B and own C pass.
	/// </summary>
	protected virtual bool CheckLayoutFloorPositionRule(TowerLayout layout , int floorNumber, int towerSeed)
	{
		FloorStairPosition previousFloorPosition = GetStairPositionForFloor(towerSeed, floorNumber - 1);
		FloorStairPosition myPosition = GetStairPositionForFloor(towerSeed, floorNumber);

		return layout.previousStairPosition == previousFloorPosition &&
		       layout.myStairPosition == myPosition;
	}

	protected virtual bool CheckNextLayoutFloorPositionRule(TowerLayout layout, FloorStairPosition previousStairPosition)
	{
		// The layout must start where the previous floor's stairs end, and its own stair position
		// must differ from that one.
		return layout.previousStairPosition == previousStairPosition && layout.myStairPosition != previousStairPosition;
	}

	/// <summary>
	/// Requires a weight of at least 1 and support for the current tower type. When a real floor is
	/// given and items are pending, the layout must also be able to hold the first pending item's
	/// prefab.
	/// </summary>
	protected virtual bool IsLayoutValid(TowerLayout towerLayout, int floorNumber)
	{
		bool valid = towerLayout.weight >= 1;
		valid = valid && towerLayout.IsValidForTowerType(this.currentTowerType);

		if (valid && floorNumber != -1 && HasNewItems(floorNumber))
		{
			var newItems = itemUnlockHistory.GetNewItemsIds(floorNumber);
			if (newItems != null && newItems.Length > 0)
			{
				string newItem = newItems[0];
				GameObject prefab = itemStorage.GetItemPrefab(newItem);
				// With no prefab for the item id, the fit check is skipped and the layout stays
				// valid.
				if (prefab != null) valid = valid && towerLayout.CanFitItem(prefab.GetComponent<TowerContainerInsertable>());
			}
		}

		return valid;
	}

	protected virtual bool IsCollectionValid(TowerCollectionKeeper collectionKeeper, int floorNumber)
	{
		bool valid = collectionKeeper.Weight >= 1;

		// In the floor generator scene, any collection with a weight of at least 1 passes,
		// skipping unlock, new-item and default-collection checks.
		if (valid && levelModuleMaster != null && levelModuleMaster.IsInFloorGeneratorScene())
			return valid;

		valid = valid && CollectionHasUnlockedItems(collectionKeeper, floorNumber);

		//Check new items because they need to match location, by default tutorial shows all ok
		int achievementFtueStep = ftueStorage.GetStepFor("achievements");
		// The new-item match applies only after the achievements FTUE has passed step 1; only the
		// first pending item has to be contained in the collection.
		if (valid && achievementFtueStep > 1 && HasNewItems(floorNumber))
		{
			var newItems = itemUnlockHistory.GetNewItemsIds(floorNumber);
			if (newItems != null && newItems.Length > 0)
			{
				string newItem = newItems[0];
				valid = valid && collectionKeeper.cachePrefabByItemId.ContainsKey(newItem);
			}
		}

		//Check default collection
		if (valid && ShouldForceDefaultCollectionOnFirstFloor(floorNumber))
		{
			// While the default is forced, only the collection whose slug matches the default
			// passes.
			valid = (collectionKeeper.Slug == GetDefaultCollectionSlug());
		}

		return valid;
	}

	protected virtual bool IsArchitectureCollectionValid(TowerCollectionKeeper collectionKeeper, int floorNumber)
	{
		bool valid = collectionKeeper.Weight >= 1;

		valid = valid && CollectionHasUnlockedItems(collectionKeeper, floorNumber);

		return valid;
	}

	/// <summary>
	/// True as soon as one available item either has no ITowerItemValidator or passes its validator
	/// for this floor. An empty collection, or one with no available item, gives false.
	/// </summary>
	protected bool CollectionHasUnlockedItems(TowerCollectionKeeper collectionKeeper, int floorNumber)
	{
		bool anyItemUnlocked = false;
		foreach (var itemId in collectionKeeper.cachePrefabByItemId.Keys)
		{	 
			if (itemStorage.IsAvailable(itemId))
			{
				var itemPrefab = collectionKeeper.cachePrefabByItemId[itemId];
				ITowerItemValidator towerItemValidator = itemPrefab.GetComponent<ITowerItemValidator>(); 
		 
				if (towerItemValidator == null) //no validation
				{
					anyItemUnlocked = true;
					break;
				}

				if (towerItemValidator.IsValid(floorNumber, null)) // with validation
				{
					anyItemUnlocked = true;
					break;
				}
			}
		}
		return anyItemUnlocked;
	}

	protected bool IsColorPalleteValid(TowerColorPalette colorPalette)
	{
		return IsColorPalleteValid(colorPalette, this.currentTowerType);
	}

	protected bool IsColorPalleteValid(TowerColorPalette colorPalette, TowerType towerType)
	{
		bool towerTypeValid = colorPalette.IsValidForTowerType(towerType);
		return (colorPalette.Weight > 0 && towerTypeValid);
	}

	/// <summary>
	/// Linear search by slug over the item collections; returns null when no slug matches.
	/// </summary>
	protected TowerCollectionKeeper GetCollection(string collectionSlug)
	{
		var collectionList = TowerResources.GetTowerDataFromBuild<TowerCollectionKeeper>("TowerItemCollections");

		foreach (var collection in collectionList)
		{
			if (collection.Slug == collectionSlug )
			{
				return collection;
			}
		}
		return null;
	}

	/// <summary>
	/// While the default collection is forced, no new item is shuffled. Otherwise a non-empty item
	/// id from storage is recorded in the unlock history through an event.
	/// </summary>
	public virtual void ShuffleNewItems(int currentRound , int towerSeed)
	{
		if (!ShouldForceDefaultCollectionOnFirstFloor(currentRound))
		{
			string itemId = itemStorage.ShuffleNewItems(currentRound, towerSeed);
			if ( !string.IsNullOrEmpty(itemId) )
			{
				EventBus.Instance.Publish(new TowerItemUnlockHistoryChannel.AddItemToHistory(currentRound, itemId));
			}
		}
	}

	/// <summary>
	/// True during achievements FTUE step 1, or on floor 1 for a player whose TotalGaveUp is 0.
	/// </summary>
	protected virtual bool ShouldForceDefaultCollectionOnFirstFloor(int floorNumber)
	{
		return ( ftueStorage.GetStepFor("achievements") == 1 
				|| (floorNumber == 1 && towerStorage.TotalGaveUp == 0 ) );
	}

	protected virtual string GetDefaultCollectionSlug()
	{
		return "ModernCollection";
	}

	public virtual bool HasNewItem(int floorNumber, Container c, out string itemId)
	{
		return itemUnlockHistory.HasNewItem(floorNumber, c, out itemId);
	}

	public virtual bool HasNewItems(int floorNumber)
	{
		return itemUnlockHistory.HasNewItems(floorNumber);
	}
}

public class TowerManagerOfficeBistro : TowerManagerOfficeHOFAndEvents
{
	public TowerManagerOfficeBistro() : base()
	{
	}

	/// <summary>
	/// Any layout passes the stair position checks in this variant, so layouts are chosen by weight
	/// and validity alone.
	/// </summary>
	protected override bool CheckGroundLayoutFloorPositionRule(TowerLayout layout, FloorStairPosition stairPosition)
	{
		return true;
	}

	protected override bool CheckLayoutFloorPositionRule(TowerLayout layout, int floorNumber, int towerSeed)
	{
		return true;
	}

	protected override bool CheckNextLayoutFloorPositionRule(TowerLayout layout, FloorStairPosition previousStairPosition)
	{
		return true;
	}

	protected override BasementPlayerStorage GetBasementStorage()
	{
		return null;
	}

	protected override string GetDefaultCollectionSlug()
	{
		return "DefaultCollection";
	}


	/// <summary>
	/// This just helps us select right HOF coll and normal coll
	/// Idealy this shouldn't be used and just pay atention to weights in the game
	/// If HOF and normal costs weight 1 we will have 50/50 alwaus on both cases
	/// </summary>
	/// <returns></returns>
	public override string GetXpromoEventArchitectureCollection()
	{
		// IsInHOF is consulted only to pick which message is logged; it throws if no leaderboard
		// manager has arrived and the debug override is off.
		if (!IsInHOF())
		{
			Debug.LogError("Architecture Collection not set for XPROMO_BIS_TOW event! - using default!");
			Debug.LogError("Also make sure layouts to, from and default are set in TowerLayouts");
			return "DefaultCollection"; //default
		}
		else
		{
			Debug.LogError("Architecture HOF Collection not set for XPROMO_BIS_TOW event! - using default!");
			Debug.LogError("Also make sure layouts to, from and default are set in TowerLayouts");
			return "DefaultCollection"; //default
		}
	}
}

public class TowerManagerOfficeHOF : TowerManagerOffice
{
	protected ILeaderboardTypes ldbTypesManager;

	/// <summary>
	/// Static, so these flags are shared by every instance; isDebugHOF is returned only while
	/// overrideHOF is set.
	/// </summary>
	public static bool isDebugHOF = false;
	public static bool overrideHOF = false;

	public TowerManagerOfficeHOF() : base()
	{
		EventBus.Instance.AddListener<ProviderRequestAsync<ILeaderboardTypes>>( this, delegate(ProviderRequestAsync<ILeaderboardTypes> e ) 
		{
			ldbTypesManager = e.instance;
		});

		// Outside debug builds the override is cleared whenever an instance is constructed.
		if (!Debug.isDebugBuild) overrideHOF = false;
	}

	/// <summary>
	/// Throws when no leaderboard type manager has arrived or when the current leaderboard type is
	/// not a tower type. Otherwise it reports whether that type is a HOF type.
	/// </summary>
	public bool IsInHOF()
	{
		if (overrideHOF) return isDebugHOF; //To test in editor with no ldb
		if (ldbTypesManager == null) throw new UnityException("No leaderboard type manager!");
		if (!LeaderboardTypes.IsTOWType(ldbTypesManager.GetCurrentLeaderboardType())) throw new UnityException("Unknown leaderboard type!");
		return (LeaderboardTypes.IsHOFType(ldbTypesManager.GetCurrentLeaderboardType()));
	}

	/// <summary>
	/// Only one slug can pass in each mode, ArchitectureCollection outside HOF and
	/// HOFArchitectureCollection inside it, before the base weight and unlock checks run. The
	/// IsInHOF exceptions propagate to the architecture picker.
	/// </summary>
	protected override bool IsArchitectureCollectionValid(TowerCollectionKeeper collection, int floorNumber)
	{
		bool valid = true;
		if (!IsInHOF())
		{
			if (collection.Slug != "ArchitectureCollection") valid = false; //Normal collection
		} 
		else
		{
			if (collection.Slug != "HOFArchitectureCollection") valid = false; //HOF Collection
		}
		valid = valid && base.IsArchitectureCollectionValid(collection, floorNumber);
		return valid;
	}
}
}
