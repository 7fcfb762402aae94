/*
 * Builds and maintains one tower floor. It picks a layout, an item collection, an architecture
 * collection, a box collection and a colour palette from the office manager using the tower seed
 * and floor number. It then spawns the layout from the pool and fills each slot with a pooled item
 * container holding a chosen prefab. Building runs in a fixed order: FillLayout first, because it
 * recycles the old floor and refreshes slotsInLayout and customSlotAnimations; then item filling,
 * which builds currentItemContainers; then skins, colours and the floor sign, which walk that
 * list. Slots whose type is in ArchitectureReservedSlots draw from the architecture collection and
 * the rest from the item collection, with boxes used when storage rules leave no item. The unlock
 * methods later swap a box for a newly unlocked item, guarded by unlockAnimationRunning and a
 * floor-up flag kept by EventBus listeners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalbelio.Base;
using Jalbelio.Events;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using Jalbelio.TelvoZo;
using Jalbelio.Framework.MHRandom;

namespace Jalbelio.Tower {

	/// <summary>
	/// One per GameObject; the floor state (chosen blueprints, slot array, spawned containers)
	/// lives here and is replaced wholesale by Build, BuildLadder or the debug builders.
	/// </summary>
	[DisallowMultipleComponent]
	public class TowerFloorVM : LanmeLia {

		/// <summary>
		/// Layout prefab chosen for this floor; FillLayout spawns a pooled copy of it, and the
		/// debug pickers read previousFloor's value to choose between ground and upper-floor
		/// layouts.
		/// </summary>
		[HideInInspector]
		public TowerLayout blueprintLayout;

		/// <summary>
		/// Collection for every slot not in ArchitectureReservedSlots; BuildLadder sets it to null,
		/// after which DoNewItemUnlockForSlot returns false and RebuildArchitecture returns at
		/// once.
		/// </summary>
		[HideInInspector]
		public TowerCollectionKeeper blueprintCollection;

		/// <summary>
		/// Collection used for every slot whose type is in ArchitectureReservedSlots, including the
		/// ladder slots BuildLadder fills.
		/// </summary>
		[HideInInspector]
		public TowerCollectionKeeper blueprintArchitectureCollection;

		/// <summary>
		/// Source of the box prefabs GetBoxes returns when a slot ends up with no item; it is
		/// picked with the single seed towerSeed + floorNumber.
		/// </summary>
		[HideInInspector]
		public TowerCollectionKeeper boxesCollection;

		/// <summary>
		/// Palette handed to every item container by FillColor and to the replace and unlock paths.
		/// </summary>
		[HideInInspector]
		public TowerColorPalette blueprintPalette;

		/// <summary>
		/// Parent transform for the spawned layout instance; Start falls back to the first child
		/// when it is unset.
		/// </summary>
		public GameObject layoutParent;

		/// <summary>
		/// Shown as is on the sign for Default and TrickOrTreat towers and negated for Basement; it
		/// is also added into every slot seed.
		/// </summary>
		[HideInInspector]
		public int floorNumber;

		/// <summary>
		/// Pooled instance of blueprintLayout; RecycleLayout releases it and sets it back to null.
		/// </summary>
		protected TowerLayout currentLayout;
		/// <summary>
		/// Read for unlock_items_during_round, which silences the unlock error logs; it may be
		/// null.
		/// </summary>
		protected TowerLevelMHModuleMaster levelModuleMaster;

		/// <summary>
		/// Refilled by FillLayout from all child slots; the array index is added into each slot's
		/// random seed, so the order of slots changes what gets picked. It is null after
		/// RecycleLayout.
		/// </summary>
		public TowerContainerSlot[] slotsInLayout;

		/// <summary>
		/// Prefab insertables already placed on this floor, so FillSlot and FillItemsWithBoxes skip
		/// a non-duplicate prefab the second time; RecycleItems clears it.
		/// </summary>
		protected List<TowerContainerInsertable> prefabsCurrentItems = new List<TowerContainerInsertable>();
		/// <summary>
		/// Containers spawned by FillSingleItem; FillSkins, FillColor and MarkSpecialItemsAsShown
		/// walk this list and RecycleItems releases every entry.
		/// </summary>
		protected List<TowerItemContainer> currentItemContainers = new List<TowerItemContainer>();

		/// <summary>
		/// Set while an unlock runs; DoNewItemUnlockForSlot and DoUnlockanimation refuse to start
		/// another until it clears.
		/// </summary>
		protected bool unlockAnimationRunning = false;
		/// <summary>
		/// Read only by the debug layout pickers to choose between a ground layout and an
		/// upper-floor layout.
		/// </summary>
		public TowerFloorVM previousFloor;
		/// <summary>
		/// ORed in by GetItemsForSlotWithDuplicates whenever a slot keeps special items; Build,
		/// BuildLadder and RecycleLayout reset it.
		/// </summary>
		public bool hasSpecialItem = false;

		/// <summary>
		/// Set when GetItemsForSlotWithDuplicates falls back to boxes and exposed through HasBoxes.
		/// </summary>
		private bool hasBoxes = false;
		/// <summary>
		/// Toggled by the floor-up start and finish listeners registered in Init; DoReplace returns
		/// false while it is true.
		/// </summary>
		private bool floorUpAnimationRunning = false;
		
		/// <summary>
		/// Container types served from blueprintArchitectureCollection rather than
		/// blueprintCollection; IsReservedArchitectureContainer searches this array linearly.
		/// </summary>
		protected Container[] ArchitectureReservedSlots = new[]
		{
			Container.Ladder,
			Container.Wallpaper,
			Container.Walls,
			Container.X,
			Container.D1,
			Container.LadderBack
		};

		/// <summary>
		/// TowerFloorSlotAnimation components found on this GameObject by FillLayout; each is
		/// started on every slot of its container type.
		/// </summary>
		protected TowerFloorSlotAnimation[] customSlotAnimations;
		
		/// <summary>
		/// Arrives through the sticky provider listener registered in GetOfficeManager; Build and
		/// the fill methods use it without a null check.
		/// </summary>
		protected TowerManagerOffice towerManagerOffice;
		/// <summary>
		/// Base of all seeds on this floor: collections take it together with the floor number,
		/// while boxes, palette and slots add the floor number (and slot index) to it.
		/// </summary>
		protected int towerSeed;

		#region Base Methods
		// Use this for initialization
		void Start() {
			// Falls back to the first child, so an unset parent needs the floor to have at least
			// one child.
			if (layoutParent == null) {
				layoutParent = transform.GetChild (0).gameObject;
			}
		}

		/// <summary>
		/// Must run before Build. It registers the office provider listener, caches the level
		/// module, subscribes to the floor-up events and picks the layout blueprint.
		/// </summary>
		public void Init(int newFloorNumber, int towerSeed)
		{
			GetOfficeManager();

			levelModuleMaster = GetMHModule<TowerLevelMHModuleMaster>();
			// Both listeners are keyed by this object and only flip floorUpAnimationRunning, which
			// DoReplace reads.
			EventBus.Instance.AddListener<TowerChannel.TowerFloorUpAnimationStart>(this, (TowerChannel.TowerFloorUpAnimationStart ev) => { floorUpAnimationRunning = true; } );
			EventBus.Instance.AddListener<TowerChannel.TowerFloorUpAnimationFinished>(this, (TowerChannel.TowerFloorUpAnimationFinished ev) => { floorUpAnimationRunning = false; } );

			// Stored before SetBlueprintLayout because the layout pick is seeded with it; that
			// call also reads towerManagerOffice, so the provider must have delivered the instance
			// by then.
			this.towerSeed = towerSeed;

			floorNumber = newFloorNumber;
			SetBlueprintLayout();
		}

		/// <summary>
		/// Returns early once the office instance is known; otherwise it registers a listener on
		/// the sticky provider channel whose callback stores the instance. Most entry points call
		/// it first so they work without Init.
		/// </summary>
		private void GetOfficeManager()
		{
			if (this.towerManagerOffice != null)
				return;

			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<TowerManagerOffice>>(this, (ev) => { this.towerManagerOffice = ev.instance; });
		}
		#endregion

		/// <summary>
		/// Updates only the number and the sign; the layout, items and seeds stay as they were.
		/// </summary>
		public void UpdateTowerFloor (int newFloorNumber)
		{
			floorNumber = newFloorNumber;
			FillFloorNumber ();
		}

	#region Debug
		/// <summary>
		/// Rebuilds the floor with a random floor number and weighted picks, using a ground layout
		/// when there is no previous floor or that floor has no layout.
		/// </summary>
		public void DebugStartBuilder () {

			GetOfficeManager();

			// The integer Range excludes its upper bound, so the floor number is 1 to 149.
			floorNumber = Random.Range(1,150);

			if (previousFloor == null || previousFloor.blueprintLayout == null) {
				// The ground and floor layout pickers take the floor number and seed separately,
				// whereas boxes and palette below take their sum.
				blueprintLayout = towerManagerOffice.GetRandomGroundLayoutPrefabBasedOnWeight (floorNumber, towerSeed);
			} else {
				blueprintLayout = towerManagerOffice.GetRandomFloorLayoutPrefabBasedOnWeight (floorNumber, towerSeed);
			}

			blueprintCollection = towerManagerOffice.GetRandomCollectionBasedOnWeight (floorNumber, towerSeed);
			blueprintArchitectureCollection = towerManagerOffice.GetRandomArchitectureCollectionBasedOnWeight(floorNumber, towerSeed);
			boxesCollection = towerManagerOffice.GetRandomBoxesCollectionBasedOnWeight(towerSeed + floorNumber);
			blueprintPalette = towerManagerOffice.GetRandomColorPaletteBasedOnWeight (towerSeed + floorNumber);
			DebugBuild ();
		}

		/// <summary>
		/// Takes a new tower seed and steps to the layout after the current slug, so
		/// blueprintLayout must already be set. Upper floors also pass the previous floor's
		/// myStairPosition to the picker.
		/// </summary>
		public void DebugTotallyRandomLayout () {

			GetOfficeManager();

			towerSeed = towerManagerOffice.towerStorage.GetNewTowerSeed ();

			if (previousFloor == null || previousFloor.blueprintLayout == null) {
				blueprintLayout = towerManagerOffice.GetNextGroundLayout (blueprintLayout.Slug);
			} else {
				blueprintLayout = towerManagerOffice.GetNextFloorLayout (blueprintLayout.Slug, previousFloor.blueprintLayout.myStairPosition);
			}
				
			// The new floor number (1 to 998) affects only the sign and later seeds; the layout
			// was already chosen above.
			floorNumber = Random.Range(1,999);
			this.Log ("new random : " + blueprintLayout.Slug + " floor number = " + floorNumber);
			FillLayout ();
			FillItemsWithDuplicates (false);
			FillFloorNumber ();
			FillSkins();
			FillColor ();

			// Animations are stopped and restarted after FillLayout so they bind to the new slots.
			StopCustomAnimations();
			StartCustomAnimations();

			DebugAfterSlots ();
			DebugUpdate ();
		}

		/// <summary>
		/// Keeps the layout but re-picks all three collections with a new tower seed, then refills
		/// the items. The picks use the old floor number because floorNumber is randomised only
		/// after them.
		/// </summary>
		public void DebugTotallyRandomCollection () {

			GetOfficeManager();

			towerSeed = towerManagerOffice.towerStorage.GetNewTowerSeed ();
			blueprintCollection = towerManagerOffice.GetRandomCollectionBasedOnWeight (floorNumber, towerSeed);
			blueprintArchitectureCollection = towerManagerOffice.GetRandomArchitectureCollectionBasedOnWeight(floorNumber, towerSeed);
			boxesCollection = towerManagerOffice.GetRandomBoxesCollectionBasedOnWeight(towerSeed + floorNumber);
			this.Log ("new random : " + blueprintCollection.Slug);
			this.Log("new random architecture: " + blueprintArchitectureCollection.Slug);
			// Items must be recycled here because FillItemsWithDuplicates does not clear the
			// previous containers, and FillSingleItem skips occupied slots.
			RecycleItems();
			FillItemsWithDuplicates (false);
			floorNumber = Random.Range(1,999);
			FillFloorNumber ();
			FillSkins();
			FillColor ();

			StopCustomAnimations();
			StartCustomAnimations();

			DebugAfterSlots ();
			DebugUpdate ();
		}

		/// <summary>
		/// Same re-pick as DebugTotallyRandomCollection, but every non-architecture slot is filled
		/// from the box collection alone.
		/// </summary>
		public void DebugBoxesCollection()
		{
			GetOfficeManager();

			towerSeed = towerManagerOffice.towerStorage.GetNewTowerSeed();
			blueprintCollection = towerManagerOffice.GetRandomCollectionBasedOnWeight(floorNumber, towerSeed);
			blueprintArchitectureCollection = towerManagerOffice.GetRandomArchitectureCollectionBasedOnWeight(floorNumber, towerSeed);
			boxesCollection = towerManagerOffice.GetRandomBoxesCollectionBasedOnWeight(towerSeed + floorNumber);
			this.Log("new random : " + blueprintCollection.Slug);
			this.Log("new random architecture: " + blueprintArchitectureCollection.Slug);
			FillItemsWithBoxes();
			floorNumber = Random.Range(1, 999);
			FillFloorNumber();
			FillSkins();
			FillColor();

			StopCustomAnimations();
			StartCustomAnimations();

			DebugAfterSlots();
			DebugUpdate();
		}

		/// <summary>
		/// Steps to the palette after the current one and recolours the existing containers; layout
		/// and items stay.
		/// </summary>
		public void DebugTotallyRandomColors () {

			GetOfficeManager();
			towerSeed = towerManagerOffice.towerStorage.GetNewTowerSeed ();
			blueprintPalette = towerManagerOffice.GetNextColorPallete (blueprintPalette.Slug);
			this.Log ("new random : " + blueprintPalette.Slug);
			FillColor ();
			DebugUpdate ();
		}

		/// <summary>
		/// Full rebuild from the blueprints already set, in the same order Build uses.
		/// </summary>
		public void DebugBuild () {
			GetOfficeManager();
			FillLayout ();
			FillItemsWithDuplicates (false);
			FillSkins();
			FillColor ();
			FillFloorNumber ();

			StopCustomAnimations();
			StartCustomAnimations();

			DebugAfterSlots ();
			DebugUpdate ();
		}

		/// <summary>
		/// In debug builds each slot item with a click handler gets a listener that swaps it for
		/// another item from its collection.
		/// </summary>
		protected void DebugAfterSlots () {
			if (Debug.isDebugBuild) {
				foreach (TowerContainerSlot slot in slotsInLayout) {

					// Local copy captured by the click lambda so each listener targets its own
					// slot.
					TowerContainerSlot slotStrongReference = slot;
					TowerContainerInsertable insertable = slotStrongReference.gameObject.GetComponentInChildren<TowerContainerInsertable> ();
					if (insertable != null) {
						TowerItemClickHandler clickHandler = insertable.gameObject.GetComponent<TowerItemClickHandler> ();
						if (clickHandler != null) {
							clickHandler.OnClick.AddListener(() => { DebugReplaceItem(slotStrongReference, insertable); });
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Returns at once when the level module enables the item info popup. Otherwise it takes
		/// the first prefab the slot's collection returns for a random seed from 1 to 99999 and
		/// swaps it in, instantly or with the unlock animation depending on the static debug flag.
		/// </summary>
		private void DebugReplaceItem(TowerContainerSlot slot, TowerContainerInsertable item)
		{
			TowerLevelMHModuleMaster modW1Module = GetMHModule<TowerLevelMHModuleMaster>();
			var infoPopupEnabled = modW1Module != null && modW1Module.item_info_popup_enabled.AsBool;

			if (infoPopupEnabled)
			{
				return;
			}

			List<GameObject> availableItems = null;

			if (IsReservedArchitectureContainer(slot._slot))
			{
				availableItems = this.blueprintArchitectureCollection.GetAllItemsFor(slot._slot, Random.Range(1, 100000));
			}
			else
			{
				availableItems = this.blueprintCollection.GetAllItemsFor(slot._slot, Random.Range(1, 100000));
			}

			// Indexing assumes the collection returns at least one prefab for this slot type.
			GameObject prefab = availableItems[0];

			if (!TowerManagerOffice.isDebugReplaceAnimationEnabled)
			{
				this.DoReplace(slot, prefab.GetComponent<TowerItem>());
			}
			else
			{
				this.DoUnlockanimation(slot, prefab.GetComponent<TowerItem>());
			}
		}
		#endregion

		#region TowerFloor Methods
		/// <summary>
		/// Normal build path. It resets the floor flags, picks all blueprints from the floor number
		/// and seed, then fills the floor.
		/// </summary>
		public void Build (int newFloorNumber, int newTowerSeed) {

			hasSpecialItem = false;
			hasBoxes = false;
			towerSeed = newTowerSeed;
			floorNumber = newFloorNumber;
			SetBlueprintLayout ();
			blueprintCollection = towerManagerOffice.GetRandomCollectionBasedOnWeight (floorNumber, towerSeed);
			blueprintArchitectureCollection = towerManagerOffice.GetRandomArchitectureCollectionBasedOnWeight(floorNumber, towerSeed);
			boxesCollection = towerManagerOffice.GetRandomBoxesCollectionBasedOnWeight(towerSeed + floorNumber);
			blueprintPalette = towerManagerOffice.GetRandomColorPaletteBasedOnWeight (towerSeed + floorNumber);

			LogFloorBuildSelections ();

			// Storage-based filtering applies once the achievements tutorial step is past 1, and
			// always in a Basement tower.
			bool checkItemStorage = towerManagerOffice.ftueStorage.GetStepFor("achievements") > 1;

			var floorType = towerManagerOffice.currentTowerType;
			switch (floorType) {
			case TowerType.Basement:
				checkItemStorage = true;
				break;
			}

			// The fill order matters: FillLayout creates slotsInLayout, filling creates the
			// containers, and skins, colour and sign act on them.
			FillLayout ();
			FillItemsWithDuplicates (checkItemStorage);
			FillSkins();
			FillColor ();
			FillFloorNumber ();
			DebugAfterSlots ();

		}

		/// <summary>
		/// Builds a floor holding only its Ladder slots, which are architecture slots, so no item
		/// or box collection is picked and both are set to null.
		/// </summary>
		public void BuildLadder(int newFloorNumber, int newTowerSeed)
		{
			hasSpecialItem = false;
			hasBoxes = false;
			towerSeed = newTowerSeed;
			floorNumber = newFloorNumber;
			SetBlueprintLayout();
			blueprintCollection = null;
			blueprintArchitectureCollection = towerManagerOffice.GetRandomArchitectureCollectionBasedOnWeight(floorNumber, towerSeed);
			boxesCollection = null;
			blueprintPalette = towerManagerOffice.GetRandomColorPaletteBasedOnWeight(towerSeed + floorNumber);

			FillLayout();
			FillItemsWithDuplicates(towerManagerOffice.ftueStorage.GetStepFor("achievements") > 1, Container.Ladder);
			FillSkins();
			FillColor();
			DebugAfterSlots();
		}

		/// <summary>
		/// Returns when the floor has no slots or lacks an item or box collection, as after
		/// BuildLadder. Otherwise it re-picks the architecture collection with the current floor
		/// and seed, releases the container of each architecture slot (plus B2 in a Basement tower)
		/// and refills those slots.
		/// </summary>
		public void RebuildArchitecture()
		{
			if (slotsInLayout == null || slotsInLayout.Length == 0 || this.blueprintCollection == null || this.boxesCollection == null)
				return;

			this.blueprintArchitectureCollection = towerManagerOffice.GetRandomArchitectureCollectionBasedOnWeight(this.floorNumber, this.towerSeed);
			
			for (var i = 0; i < slotsInLayout.Length; ++i)
			{
				// Skips every slot that is neither an architecture slot nor, in a Basement tower,
				// a B2 slot.
				if (!IsReservedArchitectureContainer(slotsInLayout[i]._slot) && 
					// basement specific : we want the b2 be a random item
					(towerManagerOffice.currentTowerType != TowerType.Basement || slotsInLayout[i]._slot != Container.B2))
				{
					continue;
				}

				// Finds the tracked container that owns the slot's current item; an item that is
				// not tracked throws instead of being left in place.
				TowerContainerInsertable insert = slotsInLayout[i].GetComponentInChildren<TowerContainerInsertable>();
				
				if (insert != null && insert.gameObject != null)
				{
					bool found = false;
					TowerItemContainer parentContainer = null;
					
					foreach (TowerItemContainer itemContainer in this.currentItemContainers)
					{
						// Check if container contains item
						TowerContainerInsertable insertable = itemContainer.GetTowerContainerInsertable();

						if (insertable == insert)
						{
							found = true;
							parentContainer = itemContainer;
							break;
						}
					}
					
					if (!found)
					{
						throw new UnityException("Item found in tower floor is not part of currentItems");
					}

					// Removed from the list before release so FillSkins and FillColor below do not
					// touch a released container.
					currentItemContainers.Remove(parentContainer);
					RecycleItemContainer(parentContainer);
				}
				
				// Uses the same per-index seed as the initial fill, so each slot draws with the
				// seed it had before.
				List<GameObject> slotElements = GetItemsForSlotWithDuplicates(slotsInLayout[i]._slot, i, towerManagerOffice.ftueStorage.GetStepFor("achievements") > 1);

				if (slotElements.Count == 0)
					continue;

				GameObject prefab = slotElements[0];

				if (prefab != null) {
					try {
						FillSingleItem (prefab, slotsInLayout[i], true);
					} catch ( Exception e ) {
						Debug.LogException (e);
					}
				} else { 
					Debug.LogError ("Did not find any item for slot in collection " + slotsInLayout[i]._slot.ToString () + "-" + blueprintCollection.Slug );
				}
			}

			// Checks the whole floor: it logs only when no container is left after the rebuild.
			if (currentItemContainers.Count == 0) {
				Debug.LogError ("No items were filled " + blueprintLayout.Slug + "-" + blueprintCollection.Slug);
			}

			FillSkins();
			FillColor ();
			FillFloorNumber ();
		}

		/// <summary>
		/// True when any slot fell back to boxes during the last GetItemsForSlotWithDuplicates pass
		/// since the flag was reset.
		/// </summary>
		public bool HasBoxes () {
			return hasBoxes;
		}

		void LogFloorBuildSelections () {
			Logger.Info(floorNumber + " Floor Layout \"" + blueprintLayout.Slug + "\" , collection \"" + blueprintCollection.Slug + "\" palette \"" + blueprintPalette + "\"");
		}
		#endregion

		#region Layout Filling
		/// <summary>
		/// Logs an error and returns when the floor has no floor number text; an unknown tower type
		/// throws.
		/// </summary>
		protected void FillFloorNumber () {
			TowerFloorNumberText postSign = GetComponentInChildren<TowerFloorNumberText> ();

			if (postSign == null) {
				Debug.LogError ("This floor doesn't have a post sign " + gameObject.name);
				return;
			}

			var floorType = towerManagerOffice.currentTowerType;
			switch (floorType) {
				case TowerType.Default:
				case TowerType.TrickOrTreat: {
					postSign.Apply (floorNumber);
					break;
				}
				case TowerType.Basement: {
					// Basement floors count downwards, so floor 3 shows -3; the older sign, when
					// present, is applied as well.
					postSign.Apply (-floorNumber);

					TowerBasementOldFloorNumberText posSignRuineBasement = GetComponentInChildren<TowerBasementOldFloorNumberText> ();
					if (posSignRuineBasement != null) {
						posSignRuineBasement.Apply ();
					}
						break;
				}
				default:
					throw new UnityException (floorType + " tower type not implemented!");
			}

		}

		/// <summary>
		/// Recycles the previous items, animations and layout first, then spawns the layout under
		/// layoutParent with its local transform reset and calls Init. Only after parenting does it
		/// collect every child slot and this object's slot animations, so both reflect the new
		/// layout.
		/// </summary>
		protected void FillLayout() {
			RecycleLayout();
			GameObject obj = PoolManager.SpawnObject(blueprintLayout.gameObject);
			obj.transform.SetParent(layoutParent.transform);
			obj.ResetLocalPositionScaleRotation(false);
			currentLayout = obj.GetComponent<TowerLayout>();
			currentLayout.Init();
			slotsInLayout = GetComponentsInChildren<TowerContainerSlot> ();
			customSlotAnimations = GetComponents<TowerFloorSlotAnimation>();
		}

		/// <summary>
		/// Returns without doing anything when the slot already has a child. It spawns a pooled
		/// ItemContainer sized to the slot and initialises it with the slot labels, the slot type
		/// and every item the matching collection offers. It then asks the slot channel to attach
		/// the prefab, and tracks the container. With checkGroupedItems it also fills the other
		/// slots of the same group and type with the same prefab.
		/// </summary>
		protected void FillSingleItem(GameObject prefab, TowerContainerSlot slot, bool checkGroupedItems = true) {
			if (slot.transform.childCount > 0){
				return;
			}

			GameObject itemContainerObj = PoolManager.SpawnObject(ResourceLoader.LoadPrefab("TowerModal", "ItemContainer"));
			if (itemContainerObj != null) {
				itemContainerObj.transform.SetParent(slot.transform, false);
				itemContainerObj.ResetLocalPositionScaleRotation(false);
				itemContainerObj.name = "item_holder_" + slot.name;

				RectTransform slotRect = slot.GetComponent<RectTransform> ();
				RectTransform itemRect = itemContainerObj.GetComponent<RectTransform> ();
				itemRect.sizeDelta = slotRect.sizeDelta;
			
				TowerItemContainer itemContainer = itemContainerObj.GetComponent<TowerItemContainer> ();

				if (itemContainer != null) {
					List<GameObject> availableItems;

					if (IsReservedArchitectureContainer(slot._slot))
					{
						// Seed 0 here only builds the container's list of alternatives; the item
						// actually shown is the prefab passed in.
						availableItems = this.blueprintArchitectureCollection.GetAllItemsFor(slot._slot, 0);
					}
					else
					{
						availableItems = this.blueprintCollection.GetAllItemsFor(slot._slot, 0);
					}

					itemContainer.Init (slot.labels, slot._slot, availableItems);

					// Uses the first label of the slot, so every slot needs at least one label.
					// The callback names the instance after its itemId and copies the container's
					// rect onto it.
					EventBus.Instance.Publish<SlotChannel.AttachPrefab>(new SlotChannel.AttachPrefab(prefab, slot.labels[0],
						(instance) => {
							TowerItem towerItem = instance.GetComponent<TowerItem>();
							instance.name = towerItem.itemId;

							instance.ResetAnchoredPositionIfStretched();

							itemContainer.gameObject.CopyRectTransform(towerItem.gameObject); 		// copy transform to towerItem
						},
						itemContainer.gameObject
					));

					itemContainer.AddListeners ();		
					currentItemContainers.Add (itemContainer);
				} else {
					Debug.LogError ("Item container not found for: " + itemContainerObj.name);
				}
			} else {
				Debug.LogError ("Could not find any available item containers in pool!");
			}
				
			//handle the same item in several slots
			if (checkGroupedItems) {
				// Group members filled here already have a child when the main fill loop reaches
				// them, so the early return keeps the shared prefab.
				if (slot.IsPartOfGroup ()) {
					foreach (TowerContainerSlot groupedSlot in slotsInLayout) {
						if (groupedSlot == slot)
							continue;

						if (groupedSlot.IsPartOfGroup () && 
							groupedSlot.groupId == slot.groupId &&
							groupedSlot._slot == slot._slot)
							FillSingleItem (prefab, groupedSlot, false); // set checkgrouped false to avoid infinite loop
					}
				}
			}
		}

		/// <summary>
		/// Debug builds only, and never for architecture slots. It first destroys earlier labels
		/// that use the built-in Arial font, then adds a black text showing the item's id.
		/// </summary>
		private void AddDebugTextToItem (TowerContainerSlot slot) {
			if (!Debug.isDebugBuild) {
				return;
			}

			if (IsReservedArchitectureContainer(slot._slot))
				return;

			Font font = (Font)Resources.GetBuiltinResource(typeof(Font), "Arial.ttf");

			Text[] debugTexts = slot.GetComponentsInChildren<Text>();
			foreach (Text debugText in debugTexts)
			{
				if (debugText.font == font)
				{
					Destroy(debugText.gameObject);
				}
			}
			
			TowerContainerInsertable item = slot.GetComponentInChildren<TowerContainerInsertable> ();
			if(item == null) {
				return;
			}

			GameObject textObject = new GameObject ();
			textObject.name = item.GetComponent<TowerItem> ().itemId;

			RectTransform tRect = textObject.AddComponent<RectTransform> ();
			float slotWidth = slot.GetComponent<RectTransform> ().rect.width;
			// The label is at least 100 wide: a 60-wide slot gets a 100-wide label, a 150-wide
			// slot keeps 150.
			tRect.SetWidth (slotWidth < 100 ? 100 : slotWidth);
			tRect.SetHeight (slot.GetComponent<RectTransform> ().rect.height);

			textObject.transform.SetParent (slot.transform);
			textObject.transform.localPosition = Vector3.zero;
			textObject.transform.localScale = Vector3.one;
			textObject.layer = LayerMask.NameToLayer ("UI");
			Text text = textObject.AddComponent<Text> ();
			text.text = textObject.name;
			text.font = font;
			text.fontSize = 80;
			text.resizeTextForBestFit = true;
			text.resizeTextMinSize = 10;
			text.resizeTextMaxSize = 80;
			text.color = Color.black;
			text.alignment = TextAnchor.UpperCenter;
		}

		/// <summary>
		/// Debug builds only; logs when the instance sits under a floor.
		/// </summary>
		void LogFilledItem (GameObject instance, TowerContainerSlot slot) {
			if (!Debug.isDebugBuild) {
				return;
			}

			TowerFloorVM towerFloorVM = instance.GetComponentInParent<TowerFloorVM> ();

			if (towerFloorVM != null) {
				Logger.Info("Filled Floor" + towerFloorVM.name + " with " + instance.name + " in " + slot._slot);
			}
		}

		/// <summary>
		/// Fills slots in array order, so earlier slots claim non-duplicate prefabs first. It logs
		/// without throwing when the layout has no slots or when nothing got filled.
		/// </summary>
		protected void FillItemsWithDuplicates(bool checkItemStorage) {
			if (slotsInLayout.Length == 0) {
				Debug.LogError ("No Slots were found in the layout " + blueprintLayout.Slug + " ABORT");
				return;
			}

			for (int i = 0; i < slotsInLayout.Length; i++) {
				FillSlot (slotsInLayout [i]._slot, i, checkItemStorage);
			}

			if (currentItemContainers.Count == 0) {
				Debug.LogError ("No items were filled " + blueprintLayout.Slug + "-" + blueprintCollection.Slug);
			}
		}

		/// <summary>
		/// Same as the overload above but fills only slots of the given type; BuildLadder uses it
		/// for Ladder.
		/// </summary>
		protected void FillItemsWithDuplicates(bool checkItemStorage, Container slotType)
		{
			if (slotsInLayout.Length == 0)
			{
				Debug.LogError("No Slots were found in the layout " + blueprintLayout.Slug + " ABORT");
				return;
			}

			for (int i = 0; i < slotsInLayout.Length; i++)
			{
				if(slotsInLayout[i]._slot == slotType)
					FillSlot(slotsInLayout[i]._slot, i, checkItemStorage);
			}

			if (currentItemContainers.Count == 0)
			{
				Debug.LogError("No items were filled " + blueprintLayout.Slug + "-" + blueprintCollection.Slug);
			}
		}

		/// <summary>
		/// Takes the slot's candidates and keeps the first one that is marked duplicateItem or not
		/// yet placed on this floor. For example, with candidates [A, B] where A is already placed
		/// and not a duplicate, B is chosen. If none qualifies, it uses the first box for the slot;
		/// if there is no box either, it logs an error.
		/// </summary>
		protected void FillSlot(Container slotType, int index, bool checkItemStorage)
		{
			// The index is both the seed offset and the position in slotsInLayout of the slot to
			// fill.
			List<GameObject> slotElements = GetItemsForSlotWithDuplicates(slotType, index, checkItemStorage);

			if (slotElements.Count == 0)
				return;

			GameObject selectedElement = null;
			//search possible items
			foreach (GameObject slotItem in slotElements)
			{
				TowerContainerInsertable towerContainerInsertable = slotItem.GetComponentInChildren<TowerContainerInsertable>();

				if (towerContainerInsertable.duplicateItem)
				{
					selectedElement = slotItem;
					this.prefabsCurrentItems.Add(towerContainerInsertable);
					break;
				}

				if (!prefabsCurrentItems.Contains(towerContainerInsertable))
				{
					selectedElement = slotItem;
					this.prefabsCurrentItems.Add(towerContainerInsertable);
					break;
				}
			}

			if (selectedElement != null)
			{
				try
				{
					FillSingleItem(selectedElement, slotsInLayout[index], true);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
			else
			{	// try to fill with a box
				// The box seed equals the slot seed used for the candidates.
				slotElements = GetBoxes(slotsInLayout[index]._slot, towerSeed + floorNumber + index);
				if (slotElements != null && slotElements.Count > 0)
				{
					FillSingleItem(slotElements[0], slotsInLayout[index], true);
				}
				else
				{
					Debug.LogError("Did not find any item for slot in collection " + slotsInLayout[index]._slot.ToString() + "-" +
						blueprintCollection.Slug);
				}
			}
		}

		/// <summary>
		/// Keeps the layout but replaces every item. Architecture slots still come from the
		/// architecture collection, while every other slot draws only from the boxes, with the same
		/// duplicate rule as FillSlot.
		/// </summary>
		protected void FillItemsWithBoxes()
		{
			RecycleItems();

			if (slotsInLayout.Length == 0)
			{
				Debug.LogError("No Slots were found in the layout " + blueprintLayout.Slug + " ABORT");
				return;
			}

			for (int i = 0; i < slotsInLayout.Length; i++)
			{
				List<GameObject> slotElements = null;
				Container slotType = slotsInLayout[i]._slot;
				if (IsReservedArchitectureContainer(slotType))
				{
					slotElements = blueprintArchitectureCollection.GetAllItemsFor(slotType, towerSeed + floorNumber + i);
				}
				else
				{
					slotElements = GetBoxes(slotType, towerSeed + floorNumber + i);
				}

				if (slotElements.Count == 0)
					continue;

				GameObject selectedElement = null;
				//search possible items
				foreach (GameObject slotItem in slotElements)
				{
					TowerContainerInsertable towerContainerInsertable = slotItem.GetComponentInChildren<TowerContainerInsertable>();

					if (towerContainerInsertable.duplicateItem)
					{
						selectedElement = slotItem;
						this.prefabsCurrentItems.Add(towerContainerInsertable);
						break;
					}

					if (!prefabsCurrentItems.Contains(towerContainerInsertable))
					{
						selectedElement = slotItem;
						this.prefabsCurrentItems.Add(towerContainerInsertable);
						break;
					}
				}

				if (selectedElement != null)
				{
					try
					{
						FillSingleItem(selectedElement, slotsInLayout[i], true);
					}
					catch (Exception e)
					{
						Debug.LogException(e);
					}
				}
				else
				{
					Debug.LogError("Did not find any item for slot in collection " + slotsInLayout[i]._slot.ToString() + "-" +
						blueprintCollection.Slug);
				}
			}

			if (currentItemContainers.Count == 0)
			{
				Debug.LogError("No items were filled " + blueprintLayout.Slug + "-" + blueprintCollection.Slug);
			}
		}

		/// <summary>
		/// Recolours every tracked container with the current palette; it must run after filling.
		/// </summary>
		protected void FillColor () {

			foreach (TowerItemContainer itemContainer in currentItemContainers) {
				itemContainer.FillColor(blueprintPalette);
			}
		}

		/// <summary>
		/// Seed is towerSeed + floorNumber + slotIndex, for example 1000 + 5 + 2 = 1007. Special
		/// items are filtered first. With checkItemStorage, a slot without special items is either
		/// forced empty when storage has a new item for it, or trimmed by FilterItemsFromStorage. A
		/// slot with special items removes this floor and slot type from the unlock history
		/// instead. An empty result then switches to boxes and sets hasBoxes.
		/// </summary>
		protected List<GameObject> GetItemsForSlotWithDuplicates(Container container, int slotIndex, bool checkItemStorage) {

			List<GameObject> slotItems;
			if (IsReservedArchitectureContainer (container)) {
				slotItems = blueprintArchitectureCollection.GetAllItemsFor (container, towerSeed + floorNumber + slotIndex);
				
			} else {
				slotItems = blueprintCollection.GetAllItemsFor (container, towerSeed + floorNumber + slotIndex);
			}
				

			var hasFilteredSpecialItems = FilterSpecialItems (slotItems);
			// OR keeps the flag true once any slot of the floor had special items.
			this.hasSpecialItem |= hasFilteredSpecialItems;

			if (checkItemStorage) {
				// item is not a special one: this floor not a only special floor
				// we display all slot items of the floor
				if (!hasFilteredSpecialItems) {
					if (StorageHasNewItemForSlot (container)) {
						Logger.Info (this.transform.parent.name + "/" + this.gameObject.name + "Item storage has new item for " + container + " : force show a box!");
						slotItems.Clear (); // leave with no items to fill the slot with a box
					} else {
						FilterItemsFromStorage (container, slotItems, towerSeed + floorNumber + slotIndex);
					}
				} else {
					//self correction of item unlock history to prevent double items showing up
					EventBus.Instance.Publish (new TowerItemUnlockHistoryChannel.RemoveItemFromHistory (floorNumber, container));
				}

				// no possible items so we search a box
				if (slotItems.Count == 0) {
					slotItems = GetBoxes (container, towerSeed + floorNumber + slotIndex);
					this.hasBoxes = true;
				}
			}
			return slotItems;
		}

		/// <summary>
		/// Items with a validator count as special, split into valid and invalid for this floor and
		/// collection. If any are valid, only the valid ones stay (plain items are dropped too) and
		/// it returns true; otherwise only the invalid ones are removed and it returns false.
		/// Example: [plain P, valid S, invalid T] becomes [S]; if S were invalid too, [P] stays.
		/// </summary>
		private bool FilterSpecialItems (List<GameObject> slotItems) {
			// Lists to store Prefabs
			List <GameObject> goodItems = new List<GameObject> ();
			List <GameObject> badItems = new List<GameObject> ();

			// Split Prefabs into good and bad items
			foreach (GameObject slotItem in slotItems)
			{
				ITowerItemValidator towerItemValidator = slotItem.GetComponent<ITowerItemValidator>();
				if (towerItemValidator != null) {
					if (!towerItemValidator.IsValid (floorNumber, (blueprintCollection != null ? blueprintCollection.Slug : string.Empty))) {
						// Special Item, but should not be displayed
						badItems.Add (slotItem);
					} else {
						// Special Item and should be here
						goodItems.Add (slotItem);
					}
				}
			}

			// Valid special items replace everything else in the slot.
			if (goodItems.Count > 0) {
				// Special replacement items! Remove all others
				badItems.Clear();
				foreach (GameObject slotItem in slotItems)
				{
					if (!goodItems.Contains(slotItem)) {
						badItems.Add (slotItem); // Show only the special item(s), because special replacement items are available for this slot
					}
				}

				foreach (GameObject item in badItems) {
					slotItems.Remove (item);
				}

				return true;
			} else {
				// Remove bad elements
				foreach (GameObject item in badItems) {
					slotItems.Remove (item);
				}
				return false;
			}		
		}

		//filter the items of the slot based on the player storage
		private void FilterItemsFromStorage (Container container, List<GameObject> slotItems, int seed) {

			var showBox = false;
			var existingItems = 0f;
			var missingItems = 0f;
			var chance = 0f;
			var threshold = 0f;

			List<GameObject> unlocked = slotItems.Where (item => 
				towerManagerOffice.itemStorage.IsUnlocked(item.GetComponent<TowerItem> ().itemId) == true).ToList ();
			List<GameObject> locked = slotItems.Where (item => 
				towerManagerOffice.itemStorage.IsUnlocked(item.GetComponent<TowerItem> ().itemId) == false).ToList ();

			existingItems = unlocked.Count;
			missingItems = locked.Count;

			// Weight of the items already in the chest compared to the missing items
			float chanceFactor = 3;
			chance = chanceFactor * existingItems + missingItems;

			// Fake Calculation, to check if new items are more or less equal to chance
			threshold = chance == 0f || missingItems == 0f ? 0f : missingItems / chance;

			if (threshold >= 1f)
			{
				showBox = true;
				Logger.Info("c: " + container + " p: 1 showBox " + showBox);
			} else if (threshold == 0f) {
				showBox = false;
				Logger.Info("c: " + container + " p: 0 showBox " + showBox);
			} else {
				// Drawn with the slot seed passed in; a value at or below the threshold shows a
				// box.
				float randomValue = RandomUtils.Range (0f, 1f, seed);

				showBox = randomValue <= threshold;
					
				Logger.Info ("c: " + container + " p: " + threshold + ">= r: " + randomValue + " : showBox " + showBox);
			}

			// Showing a box empties the list so the caller falls back to boxes; otherwise only the
			// unlocked items are kept.
			if (showBox) {
				slotItems.Clear ();
			} else if (locked.Count != 0) {
				foreach (GameObject lockedItem in locked) {
					slotItems.Remove (lockedItem);
				}
			}

			unlocked.Clear ();
			locked.Clear ();
		}

		/// <summary>
		/// True only when the office reports a new item for this floor and slot type, and that
		/// item's prefab lists this slot type among its slots.
		/// </summary>
		private bool StorageHasNewItemForSlot (Container c) {
			string id = null;
			if (towerManagerOffice.HasNewItem (floorNumber, c, out id)) {
				GameObject newItem = towerManagerOffice.itemStorage.GetItemPrefab (id);
				if (newItem != null) {
					TowerContainerInsertable cI = newItem.GetComponent<TowerContainerInsertable> ();
					foreach (Container slot in cI.slots) {
						if (slot == c) {
							return true;
						}
					}
				}
			}			

			return false;
		}

		/// <summary>
		/// Lets the container recycle its item and then returns the container itself to the pool.
		/// </summary>
		protected void RecycleItemContainer(TowerItemContainer itemContainer)
		{
			if (itemContainer == null || itemContainer.gameObject == null)
				return;

			itemContainer.RecycleItem();
			PoolManager.ReleaseObject(itemContainer.gameObject);
		}

		/// <summary>
		/// Releases every tracked container, clears both tracking lists so the next fill may reuse
		/// prefabs, and has the unlocking animation manager recycle its running animations.
		/// </summary>
		protected void RecycleItems() {

			GetOfficeManager();

			foreach (TowerItemContainer itemContainer in currentItemContainers) {
				RecycleItemContainer(itemContainer);
			}

			currentItemContainers.Clear ();
			prefabsCurrentItems.Clear ();
			towerManagerOffice.unlockingAnimationsManager.RecycleRunningAnimations();
		}
		 

		/// <summary>
		/// Resets the box and special flags as well; the layout, its animations and the slot array
		/// are dropped only when a layout exists.
		/// </summary>
		public void RecycleLayout() {
			RecycleItems();
			hasBoxes = false;
			hasSpecialItem = false;

			if (currentLayout != null) {
				if (customSlotAnimations != null) {
					RecycleCustomAnimations();
					customSlotAnimations = null;
				}
				currentLayout.ReleaseObject();
				currentLayout = null;
				slotsInLayout = null;
			}
		}

		#endregion

		#region Common Debug Methods
		/// <summary>
		/// Debug builds only; it expects a child at debug/Text and all three blueprints to be set.
		/// </summary>
		protected void DebugUpdate () {
			if (!Debug.isDebugBuild) {
				return;
			}

			string debugStr = blueprintLayout.Slug + " " + blueprintCollection.Slug + " " + blueprintPalette.Slug;
			transform.Find ("debug/Text").GetComponent<Text> ().text = debugStr; 
		}

		#endregion

		#region Utility

		/// <summary>
		/// Drops the layout, collection and palette references; the architecture and box
		/// collections are not touched.
		/// </summary>
		protected void OnDestroy () {
			blueprintLayout = null;
			blueprintCollection = null;
			blueprintPalette = null;
		}

		/// <summary>
		/// Linear search of ArchitectureReservedSlots.
		/// </summary>
		private bool IsReservedArchitectureContainer(Container container)
		{
			for (int i = 0; i < this.ArchitectureReservedSlots.Length; i++)
			{
				if (this.ArchitectureReservedSlots[i] == container)
					return true;
			}

			return false;
		}
		#endregion

		#region Item Unlock
		/// <summary>
		/// Skips a Default tower before the achievements step passes 1, and any floor without new
		/// items. It then offers the unlock to every slot. A started animation keeps
		/// unlockAnimationRunning set, so later slots are refused until its callback clears it,
		/// while the instant replace clears the flag again and lets every slot replace.
		/// </summary>
		public void DoNewItemUnlock(bool withAnimation = true)
		{
			if(towerManagerOffice.currentTowerType == TowerType.Default && towerManagerOffice.ftueStorage.GetStepFor("achievements") <= 1)
			{
				return;
			}

			if(!towerManagerOffice.HasNewItems(floorNumber))
			{
				return;
			}

			bool hasAnimation = false;
			foreach (var slot in this.slotsInLayout)
			{
				bool animationStarted = DoNewItemUnlockForSlot(slot, withAnimation);
				hasAnimation = hasAnimation || animationStarted;
			}

			if(!hasAnimation)
			{
				// The missing-animation error is logged only when items are not unlocked during a
				// round.
				if (levelModuleMaster == null || !levelModuleMaster.unlock_items_during_round.AsBool)
				{
					Logger.Error("itemUnlockHistory has new items for floor but no animation started!");
				}
			}
		}

		// returns true if animation is started
		protected bool DoNewItemUnlockForSlot(TowerContainerSlot slot, bool withAnimation)
		{
			// Refuses while another unlock runs.
			if (this.unlockAnimationRunning)
			{
				return false;
			}

			string itemId = null;

			if (!towerManagerOffice.HasNewItem(floorNumber, slot._slot, out itemId))
			{
				return false;
			}

			// The new item must belong to this floor's item collection and have a prefab in
			// storage.
			if (blueprintCollection == null || blueprintCollection.GetItem(itemId) == null)
			{
				return false;
			}

			GameObject prefab = towerManagerOffice.itemStorage.GetItemPrefab(itemId);
			if (prefab == null)
			{
				return false;
			}
			
			TowerItem newItem = prefab.GetComponent<TowerItem>();
			TowerContainerInsertable insertable = prefab.GetComponent<TowerContainerInsertable>();

			//search fitting slot for new item
			bool foundSlot = false;
			TowerContainerSlot foundSlotTowerContainerSlot = null;
			TowerItem foundSlotTowerItem = null;

			// Only a slot that the item fits and that currently holds an unboxing container,
			// meaning a box, is replaced.
			if (insertable.Fits(slot) )
			{
				foundSlotTowerItem = slot.GetComponentInChildren<TowerItem>();
				if(foundSlotTowerItem != null && foundSlotTowerItem.isUnboxingContainer)
				{
					foundSlotTowerContainerSlot = slot;
					foundSlot = true;
				}
			}
				
			if (foundSlot && foundSlotTowerItem != null)
			{
				if (withAnimation)
				{
					return DoUnlockanimation(foundSlotTowerContainerSlot, newItem);
				}
				else
				{
					return DoReplace(foundSlotTowerContainerSlot, newItem);
				}
			}

			// Like above, the errors are suppressed when items unlock during a round.
			if (levelModuleMaster == null || !levelModuleMaster.unlock_items_during_round.AsBool)
			{
				if (foundSlotTowerItem != null)
				{
					Logger.Error("Found item to unlock but slot occupied by other item !");
				}
				else
				{
					Logger.Error("Found item to unlock but no slot in floor!");
				}
			}

			return false;
		}

		/// <summary>
		/// Returns the first container under the slot, or null for a null slot.
		/// </summary>
		private TowerItemContainer GetTowerItemContainerFromSlot(TowerContainerSlot slot)
		{
			if (slot != null)
				return slot.GetComponentInChildren<TowerItemContainer>();

			return null;
		}

		/// <summary>
		/// Returns false while the floor-up animation runs. Otherwise the swap happens within the
		/// call, so the flag is set and cleared around it, and the method returns true even when
		/// the slot has no container. Debug builds pass a callback that swaps the copied item again
		/// through DebugReplaceItem.
		/// </summary>
		private bool DoReplace(TowerContainerSlot slot, TowerItem newItemPrefab)
		{
			if (floorUpAnimationRunning)
				return false;

			unlockAnimationRunning = true;

			TowerItemContainer itemContainer = GetTowerItemContainerFromSlot(slot);

			if (itemContainer != null)
			{
				if (Debug.isDebugBuild)
				{
					itemContainer.DoReplace(newItemPrefab, blueprintPalette, towerManagerOffice, (TowerContainerInsertable copyContainerInsertable) => { this.DebugReplaceItem(slot, copyContainerInsertable); });
				}
				else
				{
					itemContainer.DoReplace(newItemPrefab, blueprintPalette, towerManagerOffice, null);
				}
			}

			unlockAnimationRunning = false;

			return true;
		}

		/// <summary>
		/// Returns false while another unlock runs. Otherwise it starts the container's unlock
		/// animation, whose completion callback clears the flag, and returns true.
		/// </summary>
		private bool DoUnlockanimation(TowerContainerSlot slot, TowerItem newItemPrefab)
		{
			if (unlockAnimationRunning)
				return false;

			unlockAnimationRunning = true;

			TowerItemContainer itemContainer = GetTowerItemContainerFromSlot(slot);

			if (itemContainer != null)
			{
				if (Debug.isDebugBuild)
				{
					itemContainer.DoUnlockAnimation(slot, newItemPrefab, blueprintPalette, towerManagerOffice, () =>
					{
						unlockAnimationRunning = false;
					}, (TowerContainerInsertable copyContainerInsertable) => { this.DebugReplaceItem(slot, copyContainerInsertable); }
					);
				}
				else
				{
					itemContainer.DoUnlockAnimation(slot, newItemPrefab, blueprintPalette, towerManagerOffice, () =>
					{
						unlockAnimationRunning = false;
					}, null
					);
				}
			}

			return true;
		}

		#endregion

		#region Special Items
		/// <summary>
		/// Lets each container mark its special item as shown for this tower seed and floor; it
		/// does nothing when no container is tracked.
		/// </summary>
		public void MarkSpecialItemsAsShown()
		{
			if (this.currentItemContainers == null || this.currentItemContainers.Count == 0)
			{
				return;
			}

			foreach (TowerItemContainer container in this.currentItemContainers)
			{
				container.MarkSpecialItemAsShown(this.towerSeed, floorNumber);
			}
		}
		#endregion

		#region Skins
		/// <summary>
		/// Applies the office's skins to every tracked container; it must run after filling.
		/// </summary>
		private void FillSkins()
		{
			foreach (TowerItemContainer itemContainer in currentItemContainers)
			{
				itemContainer.FillSkin(towerManagerOffice);
			}
		}
		#endregion

		#region Stage Cheat

		/// <summary>
		/// Returns the first child of every occupied slot of the given type, or null, not an empty
		/// list, when the floor has no slots.
		/// </summary>
		public List<GameObject> FindTowerItemsInFloor(Container slotType)
		{
			if(slotsInLayout != null && slotsInLayout.Length > 0)
			{
				List<GameObject> towerItems = new List<GameObject>();

				for (int i = 0; i < this.slotsInLayout.Length; i++)
				{
					TowerContainerSlot slot = this.slotsInLayout[i];
					if(slot._slot == slotType && slot.transform.childCount > 0)
					{
						towerItems.Add(slot.transform.GetChild(0).gameObject);
					}
				}

				return towerItems;
			}

			return null;
		}
		#endregion

		#region Floor 1 Specialties
		/// <summary>
		/// Floor 1 always gets a ground layout and every other floor an upper-floor layout, both
		/// seeded with the floor number and towerSeed.
		/// </summary>
		private void SetBlueprintLayout()
		{
			// check of floor unique layout
			if (
				floorNumber == 1)
			{
				blueprintLayout = towerManagerOffice.GetRandomGroundLayoutPrefabBasedOnWeight(floorNumber, towerSeed);
			}
			else
			{
				blueprintLayout = towerManagerOffice.GetRandomFloorLayoutPrefabBasedOnWeight(floorNumber, towerSeed);
			}
		}

		/// <summary>
		/// Keeps boxes without a validator and those valid for this floor and the item collection's
		/// slug; the seed decides which boxes the collection offers.
		/// </summary>
		private List<GameObject> GetBoxes(Container slot, int randomSeed)
		{
			List<GameObject> allBoxes = new List<GameObject>();

			List<GameObject> prefabList = boxesCollection.GetAllItemsFor(slot, randomSeed);
			foreach (var prefab in prefabList)
			{
				ITowerItemValidator itemValidator = prefab.GetComponent<ITowerItemValidator>();

				if (itemValidator == null)
				{
					allBoxes.Add(prefab);
				}
				else if (itemValidator.IsValid(floorNumber, this.blueprintCollection.Slug))
				{
					allBoxes.Add(prefab);
				}
			}

			return allBoxes;
		}
		#endregion

		#region Custom Animation
		/// <summary>
		/// Starts each animation on every slot whose type matches the animation's container, so one
		/// animation may run on several slots.
		/// </summary>
		public void StartCustomAnimations()
		{
			if(customSlotAnimations == null || customSlotAnimations.Length == 0)
			{
				return;
			}

			foreach (TowerFloorSlotAnimation animation in this.customSlotAnimations)
			{
				foreach (TowerContainerSlot slot in this.slotsInLayout)
				{
					if (slot._slot == animation.GetContainer())
						animation.StartAnimation(slot.gameObject);
				}
			}
		}

		/// <summary>
		/// Stops every animation; the debug builders call it before StartCustomAnimations so a
		/// restart does not stack.
		/// </summary>
		public void StopCustomAnimations()
		{
			if (customSlotAnimations == null || customSlotAnimations.Length == 0)
			{
				return;
			}

			foreach (TowerFloorSlotAnimation animation in customSlotAnimations)
			{
				animation.StopAnimation();
			}
		}

		/// <summary>
		/// Hands every animation back for recycling; RecycleLayout then drops the array.
		/// </summary>
		protected void RecycleCustomAnimations()
		{
			if (customSlotAnimations == null || customSlotAnimations.Length == 0)
			{
				return;
			}

			foreach (TowerFloorSlotAnimation animation in customSlotAnimations)
			{
				animation.Recycle();
			}
		}
		#endregion
	}
}
