/*
 * A debug click router for a tower floor. A plain click goes to the first active, enabled
 * TowerItem under the pointer, or else to the top hit's other click handlers. Holding for 1.5
 * seconds raycasts once and, when more than one thing is hit, opens the selector's slot popup.
 * Picking a container enables only the items whose parent slot holds it, so later clicks reach
 * that item.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Jalbelio.Base;
using UnityEngine.UI;
using System.Collections.Generic;


namespace Jalbelio.Tower
{
	public class TowerDebugFloorClickHandler : LanmeLia, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
	{
		bool touchStarted = false;
		const float longPressMinimumDuration = 1.5f;
		bool longPress = false;
		private PointerEventData lastPointerData;
		private float touchStartedTime;

		private bool longPressFired = false;

		void Start()
		{	

		}

		public void OnPointerClick(PointerEventData data)
		{
			// The click that ends a long press is swallowed and both flags reset; this is the only
			// place longPressFired clears.
			if (longPress) {
				longPress = false;
				longPressFired = false;
				return;
			}



			GraphicRaycaster raycaster = GetComponentInParent<GraphicRaycaster>();
			var results = new List<RaycastResult>();
			raycaster.Raycast(data, results);
			//top item must be the one we want
			if (results.Count > 0) {
				foreach(RaycastResult r in results) {
					if (r.gameObject.activeSelf && r.gameObject.GetComponent<TowerItem>() != null && r.gameObject.GetComponent<TowerItem>().enabled) {
						IPointerClickHandler[] scripts1 = r.gameObject.GetComponents<IPointerClickHandler>();
						foreach (IPointerClickHandler script in scripts1) {
							script.OnPointerClick(data);
						}
						return;
					}
				}

				//fallback system
				IPointerClickHandler[] scripts = results[0].gameObject.GetComponents<IPointerClickHandler>();
				foreach (IPointerClickHandler script in scripts) {
					// Skips this handler so the fallback does not call back into itself when this
					// object is the top hit.
					if ((object)script != this)
						script.OnPointerClick(data);
				}
			}



		}

		public void OnPointerDown(PointerEventData data)
		{
			if (!touchStarted) {
				touchStartedTime = Time.time;
				touchStarted = true;
				lastPointerData = data;
			}
		}

		void Update()
		{
			// Checked every frame; longPressFired stops repeats while the same press continues.
			if (touchStarted && Time.time - touchStartedTime >= longPressMinimumDuration && !longPressFired) {
				longPress = true;
				LongPress (lastPointerData);
			}
		}

		public void OnPointerUp(PointerEventData data)
		{
			if (!Debug.isDebugBuild) {
				return;
			}
			touchStarted = false;
			lastPointerData = null;
		}

		private void LongPress(PointerEventData data){
			if (longPressFired) {
				return;
			}
			longPressFired = true;
			GraphicRaycaster raycaster = GetComponentInParent<GraphicRaycaster>();
			var results = new List<RaycastResult>();
			raycaster.Raycast(data, results);
			if(results.Count>1){

				var options = new List<Container>();
				foreach(RaycastResult r in results) {
					if (r.gameObject.activeSelf && r.gameObject.GetComponent<TowerItem>() != null) {
						// Expects each hit TowerItem to sit directly under a TowerContainerSlot;
						// disabled items are listed too, so an item switched off earlier can be
						// chosen again.
						TowerContainerSlot slot = r.gameObject.transform.parent.GetComponent<TowerContainerSlot>();
						options.Add( slot._slot);
					}
				}

				// The selector is found by GameObject name.
				TowerDebugCollectionSelector selector = GameObject.Find("OptionsSelector").GetComponent<TowerDebugCollectionSelector>();

				selector.ShowSlotSelectionPopup(options, delegate(Container selection){
					foreach(RaycastResult r in results) {
						if (r.gameObject.activeSelf && r.gameObject.GetComponent<TowerItem>() != null) {
							TowerContainerSlot slot = r.gameObject.transform.parent.GetComponent<TowerContainerSlot>();
							if (slot._slot != selection) {
								r.gameObject.GetComponent<TowerItem>().enabled  = false;
							} else {
								r.gameObject.GetComponent<TowerItem>().enabled  = true;
							}
						}
					}
				});
			}
		}

	}
}
