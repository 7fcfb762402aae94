/*
 * A debug panel that switches tower item collections and skin overrides. Once the event bus
 * supplies a TowerManagerOffice, it builds one toggle per collection plus the skin toggles, kept
 * in a dictionary keyed by label. The ForceOnly methods set collection weights to 100 or 0 and
 * move the matching toggles to agree, so they need those toggles to exist. ShowSlotSelectionPopup
 * separately lists containers as buttons and reports the one clicked.
 */
using System;
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.Events;
using UnityEngine;
using UnityEngine.UI;

namespace Jalbelio.Tower
{
	public class TowerDebugCollectionSelector : LanmeLia
	{
		public GameObject popupContainer;
		public GameObject togglePrefab;
		public Transform collectionLayout;
		public Transform skinLayout;

		public GameObject slotSelectionButtonPrefab;
		public GameObject slotSelectionContainer;

		protected TowerManagerOffice towerManagerOffice;

		private Dictionary<string, Toggle> toggles = new Dictionary<string, Toggle>();

		void Start()
		{
			// Building waits for the manager office, since the skin toggles read its skinManager;
			// until the event arrives the panel stays empty.
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<TowerManagerOffice>> (this, ev => {
				towerManagerOffice = ev.instance;
				CreateCollectionSelectors ();
				AddSkinOptions ();

			});
		}

		private void CreateCollectionSelectors () {
			foreach (var collection in TowerResources.GetTowerDataFromBuild<TowerCollectionKeeper> ("TowerItemCollections")) {
				// A collection starts ticked when its weight is above zero; ticking sets 100 and
				// unticking sets 0, so a weight of 50 becomes 100 or 0 on the first change.
				AddToggle(collectionLayout.transform, collection.Slug, collection.Weight > 0, delegate(bool isOn) {
					collection.SetWeight(isOn ? 100 : 0);
				});
			}
		}

		private void AddSkinOptions() {
			AddToggle (skinLayout, "Override Skin", towerManagerOffice.skinManager.overrideSkin, delegate(bool isOn) {
				towerManagerOffice.skinManager.overrideSkin = isOn;
			});
			// One toggle per SkinType value, all in the layout's ToggleGroup so only one is on at
			// a time; each callback stores its own skin type as the override.
			foreach (TowerItem.SkinType skinType in Enum.GetValues(typeof(TowerItem.SkinType))) {
				var toggle = AddToggle (skinLayout, "Skin " + skinType.ToString (), towerManagerOffice.skinManager.overrideSkinType == skinType, delegate(bool isOn) {
					towerManagerOffice.skinManager.overrideSkinType = skinType;
				});
				toggle.group = skinLayout.GetComponent<ToggleGroup>();
			}
		}

		private Toggle AddToggle(Transform parent, string label, bool isOn, UnityEngine.Events.UnityAction<bool> callback)
		{
			GameObject toggle = UnityEngine.Object.Instantiate<GameObject>(togglePrefab);
			toggle.SetActive(true);
			toggle.GetComponentInChildren<Text>().text = label;
			toggle.transform.SetParent(parent);
			// Each new toggle becomes the first child, so toggles appear in reverse order of
			// creation.
			toggle.transform.SetAsFirstSibling();
			GameObjectHelper.ResetLocalPositionScaleRotation(toggle);

			var toggleComponent = toggle.GetComponentInChildren<Toggle>();
			toggleComponent.isOn = isOn;
			// Prefab listeners are dropped so only the given callback runs; the label then keys
			// the toggles dictionary, whose Add throws on a repeated label.
			toggleComponent.onValueChanged.RemoveAllListeners();
			toggleComponent.onValueChanged.AddListener(callback);
			toggles.Add (label, toggleComponent);
			return toggleComponent;
		}
	
		/// <summary>
		/// Toggles are looked up by slug; setting isOn also fires the toggle's callback, which
		/// writes the same weight again.
		/// </summary>
		public void ForceOnlyBasement() {
			foreach (var collection in TowerResources.GetTowerDataFromBuild<TowerCollectionKeeper> ("TowerItemCollections")) {
				if (collection.Slug == "BasementCollection") {
					collection.SetWeight(100);
					toggles[collection.Slug].isOn = true;
				} else {
					collection.SetWeight(0);
					toggles[collection.Slug].isOn = false;
				}
			}
			
		}

		public void ForceOnlyDefault() {
			// The cast yields null for a plain TowerManagerOffice, and then only basement and
			// trick-or-treat are switched off; with TowerManagerOfficeHOFAndEvents its xpromo
			// collection is switched off too.
			TowerManagerOfficeHOFAndEvents hofOfice = towerManagerOffice as TowerManagerOfficeHOFAndEvents;
			foreach (var collection in TowerResources.GetTowerDataFromBuild<TowerCollectionKeeper> ("TowerItemCollections")) {
				if (collection.Slug == "BasementCollection" || collection.Slug == "TrickOrTreatCollection") {
					collection.SetWeight(0);
					toggles[collection.Slug].isOn = false;
				}else if ( hofOfice != null){
					if (collection.Slug == hofOfice.GetXpromoEventCollection ()) {
						collection.SetWeight(0);
						toggles[collection.Slug].isOn = false;
					}else{
						collection.SetWeight(100);
						toggles[collection.Slug].isOn = true;
					}
				} else {
					collection.SetWeight(100);
					toggles[collection.Slug].isOn = true;
				}
				
			}
		}

		//for the xpromo
		public void ForceOnlyXpromo() {
			// Does nothing unless the office is a TowerManagerOfficeHOFAndEvents, the only type
			// here that names the xpromo collection.
			if (!(towerManagerOffice is TowerManagerOfficeHOFAndEvents)) {
				return;
			}
			TowerManagerOfficeHOFAndEvents hofOffice = (TowerManagerOfficeHOFAndEvents)towerManagerOffice;
			foreach (var collection in TowerResources.GetTowerDataFromBuild<TowerCollectionKeeper> ("TowerItemCollections")) {
				if (collection.Slug == hofOffice.GetXpromoEventCollection()) {
					collection.SetWeight(100);
					toggles[collection.Slug].isOn = true;
				} else {
					collection.SetWeight(0);
					toggles[collection.Slug].isOn = false;
				}
				
			}
		}


		public void ForceOnlyTrickOrTreat() {
			if (!(towerManagerOffice is TowerManagerOfficeHOFAndEvents)) {
				return;
			}
			TowerManagerOfficeHOFAndEvents hofOffice = (TowerManagerOfficeHOFAndEvents)towerManagerOffice;

			foreach (var collection in TowerResources.GetTowerDataFromBuild<TowerCollectionKeeper> ("TowerItemCollections")) {
				// The trick-or-treat collection name comes from the office, not a fixed slug; only
				// that one stays on.
				if (collection.Slug == hofOffice.GetCollectionName(TowerType.TrickOrTreat)) {
					collection.SetWeight(100);
					toggles[collection.Slug].isOn = true;
				} else {
					collection.SetWeight(0);
					toggles[collection.Slug].isOn = false;
				}
				
			}
		}

		/// <summary>
		/// Select slot container
		/// </summary>
		/// <param name="options">List of locations.</param>
		public void ShowSlotSelectionPopup(List<Container> options, Action<Container> callback ){
			// Old buttons are removed first; each button's closure keeps its own option, hides the
			// popup and then invokes the callback.
			GameObjectHelper.ClearChildren(slotSelectionContainer.transform);

			foreach(Container option in options){
				GameObject go = GameObject.Instantiate(slotSelectionButtonPrefab) as GameObject;
				go.transform.SetParent(slotSelectionContainer.transform);
				GameObjectHelper.ResetLocalPositionScaleRotation(go);
				go.SetActive(true);
				go.GetComponentInChildren<Text> ().text = option.ToString ();
				go.GetComponent<Button>().onClick.AddListener(()=>{
					slotSelectionContainer.SetActive(false);
					callback.Invoke(option);
				});

			}
			slotSelectionContainer.SetActive (true);
		}
	}

}
